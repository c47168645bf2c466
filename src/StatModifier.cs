/*
 * Records one bonus that a rule places on a stat. Id is the rule key, SourceId is the stat id
 * named by the rule, and ModifierNumber is the amount, which RuleStat subtracts again before
 * applying a new one.
 */
using Godot;
using System.Collections.Generic;

public partial class StatModifier : ISerializable, IDatabase
{
    public string Id { get; set; }

    public string SourceId { get; set; }

    // Attributes

    public int ModifierNumber { get; set; }

    // Methods

    public StatModifier(string _statModifierName, string _statId, int _modifierNumber)
    {
        Id = _statModifierName;
        SourceId = _statId;
        ModifierNumber = _modifierNumber;
    }

    public StatModifier()
    {
    }

    public List<string> SerializableAttributes { get { return new List<string> { "Id", "SourceId", "ModifierNumber" }; } }
}
