/*
 * Data classes that the reflection loader fills from API rows, together with the shared loading
 * registry. Column-mapped properties come straight from row columns or id patterns. Table-mapped
 * dictionaries are loaded from other endpoints, keyed by the row's id. Each class also lists the
 * property names it exposes for serialization. PlayerSpecialStat keeps a running Total from its
 * four parts, gated by CanApplyModifiers.
 */
using System.Collections.Generic;
using SimpleJSON;
using Godot;

public interface IDatabase
{
    /// <summary>
    /// Shared by every IDatabase type. It maps a filled object to the names of its Table properties
    /// still loading, and an empty list means that object is complete.
    /// </summary>
    static Dictionary<object,List<string>> PropertiesLoading = new Dictionary<object, List<string>>();

    /// <summary>
    /// FillDictionaryFromApi stores each loaded item under this value.
    /// </summary>
    string Id { get; set; }
}

#region CharacterData
public class GameCharacterData : IDatabase, ISerializable
{
    public bool RessourceInJobInsertionFinish = false;
    public bool statModifierFinish = false;
    public string idLife;
    public string idMana;
    public Slider healthBar;
    public int level;
    public JSONObject otherInfo;
    public Dictionary<string, WarField> _WarFieldDictionnary = new Dictionary<string, WarField>();

    #region Data
    /// <summary>
    /// The literal prefix is kept and [id] is replaced from the row, so id 12 gives "0G12". The
    /// Table parameters below read the raw id column, here 12.
    /// </summary>
    [Column(howToParse: "0G[id]")]
    public string Id { get; set; }
    [Column(columnName:"name")]
    public string Name { get; set; }
    [Column(columnName: "money")]
    public int Money { get; set; }
    [Table("PlayerStats", parameters:"{'gameCharacterId': '[id]'}")]
    public Dictionary<string, PlayerStats> StatDictionnary { get; set; }
    [Table("PlayerBar", parameters: "{'gameCharacterId': '[id]'}")]
    public Dictionary<string, PlayerBar> BarDictionnary { get; set; }
    [Table("PlayerSubStat", parameters: "{'gameCharacterId': '[id]'}")]
    public Dictionary<string, PlayerSubStat> SubStatDictionnary { get; set; }
    [Table("PlayerSpecialStat", parameters: "{'gameCharacterId': '[id]'}")]
    public Dictionary<string, PlayerSpecialStat> SpecialStatDictionnary { get; set; }
    [Table("EstateData", parameters: "{'gameCharacterId': '[id]'}")]
    public Dictionary<string, EstateData> PropertyDictionnary { get; set; }
    [Column(columnName:"level")]
    public int Level { get; set; }
    [Column(columnName:"exp")]
    public int Exp { get; set; }
    [Column(columnName:"isWarCharacter")]
    public bool IsWarCharacter { get; set; }

    /// <summary>
    /// Has no attribute, so loading leaves the initial empty dictionary in place, yet it is listed
    /// for serialization.
    /// </summary>
    public Dictionary<string, WarField> WarFieldDictionnary { get => _WarFieldDictionnary; set => _WarFieldDictionnary = value; }

    #endregion

    /// <summary>
    /// The first two characters choose the dictionary, so statId needs at least two. An unknown id
    /// in a known dictionary returns null. Any other prefix, including the "ST" of special stats,
    /// throws ArgumentException.
    /// </summary>
    public IPlayerStat FindPlayerStat(string statId)
    {
        return statId.Substring(0,2) switch
        {
            "0S" => StatDictionnary.GetValueOrDefault(statId,null),
            "0B" => BarDictionnary.GetValueOrDefault(statId,null),
            "SB" => SubStatDictionnary.GetValueOrDefault(statId,null),
            _ => throw new System.ArgumentException("Invalid Stat ID"),
        };
    }
    /// <summary>
    /// Builds a new list on each read.
    /// </summary>
    public List<string> SerializableAttributes => new List<string> { "Id", "Name", "Money", "StatDictionnary", "BarDictionnary", "SubStatDictionnary", "SpecialStatDictionnary", "PropertyDictionnary", "Level", "Exp", "WarFieldDictionnary", "IsWarCharacter" };
}
#endregion

#region GameCharacterModifier

public class GameCharacterModifier : ISerializable, IDatabase
{
    [Column(columnName:"targetStatIdWithPrefix")]
    public string TargetStatIdWithPrefix { get; set; }
    /// <summary>
    /// Id comes from the statModifierName column, so these are stored by modifier name.
    /// </summary>
    [Column(columnName:"statModifierName")]
    public string Id { get; set; }
    [Column(columnName:"sourceId")]
    public string SourceId { get; set; }
    [Column(columnName:"modifierNumber")]
    public int ModifierNumber { get; set; }
    public List<string> SerializableAttributes => new List<string> { "TargetStatIdWithPrefix", "Id", "SourceId", "ModifierNumber" };
}
#endregion

#region Bar

public class BarData : IStat, ISerializable, IDatabase
{
    [Column(howToParse:"0B[id]")]
    public string Id { get; set; }
    [Column(columnName: "name")]
    public string Name { get; set; }
    [Column(columnName: "order")]
    public int Index { get; set; }
    [Column(columnName: "color")]
    public string Color { get; set; }
    [Column(columnName:"shortName")]
    public string Abr { get; set; }
    /// <summary>
    /// Filled from the effect column as a JSON object. The three flags below read it with defaults
    /// when a key is missing, and they need it to be non-null.
    /// </summary>
    [Column(columnName:"effect")]
    public JSONObject OtherInfo { get; set; }

    public bool EntrainDeath => OtherInfo.GetValueOrDefault("entrainDeath", false).AsBool;
    public bool IsVisible => OtherInfo.GetValueOrDefault("isVisible",false).AsBool;
    public string Icone => OtherInfo.GetValueOrDefault("icone","");
    public StatType StatType => StatType.Bar;
    public List<string> SerializableAttributes => new List<string> { "Id", "Name", "Index", "Color", "Abr", "OtherInfo" };
}
    

public class PlayerBar : IPlayerStat, ISerializable, IDatabase
{
    public GameCharacterData gameCharacterData;

    public bool CanApplyModifiers { get; set; } = false;
    public Dictionary<string, BarModifier> _BarModifierDictionnary = new Dictionary<string, BarModifier>();

    #region Data
    [Column(howToParse:"0B[statId]")]
    public string Id { get; set; }
    [Column(columnName:"currentValue")]
    public int CurrentValue { get; set; }
    [Column(columnName:"baseMax")]
    public int MaxBase { get; set; }
    [Column(columnName:"mjMax")]
    public int MaxMj { get; set; }
    [Column(columnName:"stuffMax")]
    public int MaxStuff { get; set; }
    [Column(columnName:"bonusMax")]
    public int MaxBonus { get; set; }
    public int MaxModifiers { get; set; }
    /// <summary>
    /// MaxModifiers has no column, so after loading it is 0 unless set later: base 10, mj 2, stuff
    /// 3 and bonus 0 give 15.
    /// </summary>
    public int MaxTotal => MaxBase + MaxMj + MaxStuff + MaxBonus + MaxModifiers;
    public StatType StatType => StatType.Bar;
    public int StatValue => MaxTotal;
    public Dictionary<string, BarModifier> BarModifierDictionnary { get => _BarModifierDictionnary; set => _BarModifierDictionnary = value; }
    #endregion

    public void ApplyStatsModifiers(int newValue)
    {
    }
    /// <summary>
    /// MaxModifiers and the modifier dictionary are not listed.
    /// </summary>
    public List<string> SerializableAttributes => new List<string> { "Id", "CurrentValue", "MaxBase", "MaxMj", "MaxStuff", "MaxBonus" };
}

public class BarModifier : ISerializable, IDatabase
{
    public string Id { get; set; }
    public string SourceId { get; set; }
    public int ModifierNumber { get; set; }
    
    /// <summary>
    /// The parameterless constructor meets the new() constraint used when CallApi creates
    /// modifiers. With no Column attributes, loading sets none of these properties.
    /// </summary>
    public BarModifier()
    {
    }
    public BarModifier(string _statModifierName, string _statId, int _modifierNumber)
    {
        Id = _statModifierName;
        SourceId = _statId;
        ModifierNumber = _modifierNumber;
    }

    public List<string> SerializableAttributes => new List<string> { "Id", "SourceId", "ModifierNumber"};
    }
#endregion

#region SpecialStat
public class PlayerSpecialStat : IPlayerStat, ISerializable, IDatabase
{
    public GameCharacterData gameCharacterData;
    private int _base = 0;
    private int _mj = 0;
    private int _stuff = 0;
    private int _bonus = 0;
    private int _total = 0;

    #region Data
    [Column(howToParse:"ST[statId]")]
    public string Id { get; set; }
    [Column(columnName:"base")]
    public int Base { get { return _base; } set { Total += (value - _base); _base = value; } }
    [Column(columnName:"mj")]
    public int Mj { get { return _mj; } set { Total += (value - _mj); _mj = value; } }
    [Column(columnName:"stuff")]
    public int Stuff { get { return _stuff; } set { Total += (value - _stuff); _stuff = value; } }
    [Column(columnName:"bonus")]
    public int Bonus { get { return _bonus; } set { Total += (value - _bonus); _bonus = value; } }
    public int Total
    {
        get { return _total; }
        set
        {
            // While modifiers are off, the write is dropped, so parts loaded before enabling leave
            // Total at 0; enabling then recomputes it.
            if(!CanApplyModifiers)
                return;
            // Runs before the new total is stored; here it only makes sure the modifier dictionary
            // exists.
            ApplyStatsModifiers(value);
            _total = value;
        }
    }
    private bool _canApplyModifiers = false;
    public StatType StatType => StatType.SpecialStat;
    public bool CanApplyModifiers
    {
        get { return _canApplyModifiers; }
        set
        {
            _canApplyModifiers = value;
            // Recomputes from the parts, so base 5, mj 2, stuff 0 and bonus 3 give 10, and later
            // part changes keep it in step. Turning it off keeps the last Total.
            if (value == true)
            { Total = Base + Mj + Stuff + Bonus; }
        }
    }
    public int StatValue => Total;
    public List<string> SerializableAttributes => new List<string> { "Id", "Base", "Mj", "Stuff", "Bonus", "SpecialStatModifierDictionnary" };
    #endregion

    public Dictionary<string, SpecialStatModifier> _SpecialStatModifierDictionnary = new Dictionary<string, SpecialStatModifier>();
    public Dictionary<string, SpecialStatModifier> SpecialStatModifierDictionnary { get => _SpecialStatModifierDictionnary; set => _SpecialStatModifierDictionnary = value; }


    public void ApplyStatsModifiers(int newValue)
    {
        if (this.SpecialStatModifierDictionnary is null)
            this.SpecialStatModifierDictionnary = new Dictionary<string, SpecialStatModifier>();
    }
}
public class SpecialStatModifier : ISerializable, IDatabase
{
    public string Id { get; set; }
    public string SourceId { get; set; }
    public int ModifierNumber { get; set; }

    public SpecialStatModifier(string _statModifierName, string _statId, int _modifierNumber)
    {
        Id = _statModifierName;
        SourceId = _statId;
        ModifierNumber = _modifierNumber;
    }

    /// <summary>
    /// A parameterless constructor for the new() constraint and Activator creation; nothing is
    /// mapped from columns.
    /// </summary>
    public SpecialStatModifier() { }

    public List<string> SerializableAttributes => new() { "Id", "SourceId", "ModifierNumber" };
}
#endregion
