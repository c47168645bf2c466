/*
 * Has the same record shape as StatModifier and is stored in a sub stat's
 * SubStatModifierDictionnary. RuleStat subtracts ModifierNumber from the sub stat's Base before
 * adding the replacement bonus under the same Id.
 */
using Godot;
using System.Collections.Generic;

public partial class SubStatModifier : ISerializable, IDatabase
{
    public string Id { get; set; }

    public string SourceId { get; set; }

    // Attributes

    public int ModifierNumber { get; set; }

    // Methods

    public SubStatModifier(string _statModifierName, string _statId, int _modifierNumber)
    {
        Id = _statModifierName;
        SourceId = _statId;
        ModifierNumber = _modifierNumber;
    }

    public SubStatModifier()
    {
    }

    public List<string> SerializableAttributes { get { return new List<string> { "Id", "SourceId", "ModifierNumber" }; } }
}
