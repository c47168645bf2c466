/*
 * Tracks one sub stat with the same four-part total as PlayerStats: each part setter pushes its
 * delta through Total, and Total changes only while CanApplyModifiers is true. Its
 * ApplyStatsModifiers only makes sure the modifier dictionary is not null and carries nothing to
 * other stats. Rules on other stats change it through Base and record their bonus in
 * SubStatModifierDictionnary.
 */
using Godot;
using System.Collections.Generic;

public partial class PlayerSubStat : IPlayerStat, ISerializable, IDatabase
{
    // Variables
    private int _base = 0;
    private int _mj = 0;
    private int _stuff = 0;
    private int _bonus = 0;
    private int _total = 0;
    /// <summary>
    /// While false, part setters change only their own field and _total stays as it was. Setting it
    /// true rebuilds Total as the sum of the four parts.
    /// </summary>
    private bool _canApplyModifiers = false;

    // Tools Variables for editor
    public GameCharacterData gameCharacterData; // GameCharacterData

    public Dictionary<string, SubStatModifier> _SubStatModifierDictionnary = new Dictionary<string, SubStatModifier>();

    // IDatabase
    [Column("statId", DatabaseContextEnum.Save, Prefix = "SB")]
    public string Id { get; set; }

    [Column("base", DatabaseContextEnum.Save | DatabaseContextEnum.Nerf)]
    public int Base
    {
        get => _base;
        set
        {
            // Base changes made by RuleStat on another stat arrive here. An undone and reapplied
            // rule bonus therefore moves Total in two updates, so a bonus of 6 replaced by 10
            // raises it by 4 overall.
            Total += value - _base;
            _base = value;
        }
    }

    [Column("mj", DatabaseContextEnum.Save | DatabaseContextEnum.Nerf)]
    public int Mj
    {
        get => _mj;
        set
        {
            Total += value - _mj;
            _mj = value;
        }
    }

    [Column("stuff", DatabaseContextEnum.Save | DatabaseContextEnum.Nerf)]
    public int Stuff
    {
        get => _stuff;
        set
        {
            Total += value - _stuff;
            _stuff = value;
        }
    }

    [Column("bonus", DatabaseContextEnum.Save | DatabaseContextEnum.Nerf)]
    public int Bonus
    {
        get => _bonus;
        set
        {
            Total += value - _bonus;
            _bonus = value;
        }
    }

    public int Total
    {
        get => _total;
        set
        {
            if (!CanApplyModifiers) return;

            // Called with the new value before _total is stored, the same order PlayerStats uses.
            ApplyStatsModifiers(value);
            _total = value;
        }
    }

    // Get StatType
    public StatType StatType
    {
        get { return StatType.SubStat; }
    }

    public bool CanApplyModifiers
    {
        get => _canApplyModifiers;
        set
        {
            _canApplyModifiers = value;
            if (value) Total = Base + Mj + Stuff + Bonus;
        }
    }

    public int StatValue { get { return Total; } }

    public List<string> SerializableAttributes
    {
        get =>
            new List<string>
            {
                "Id", "Base", "Mj", "Stuff", "Bonus", "SubStatModifierDictionnary"
            };
    }

    public Dictionary<string, SubStatModifier> SubStatModifierDictionnary
    {
        get
        {
            return _SubStatModifierDictionnary;
        }
        set
        {
            _SubStatModifierDictionnary = value;
        }
    }


    public void ApplyStatsModifiers(int newValue)
    {

        if (SubStatModifierDictionnary is null)
        {
            SubStatModifierDictionnary = new Dictionary<string, SubStatModifier>();
        }
    }

}
