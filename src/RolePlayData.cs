/*
 * Holds one roleplay: its name, its rule JSON and one dictionary for each kind of content (stat
 * definitions, estates, armies, battalions, units, war characters), which other classes reach
 * through RolePlayManager.currentRolePlay. Assigning Rule parses it into the custom-rule fields.
 * FindStat picks the dictionary from the first two characters of a stat id.
 */
using Godot;
using SimpleJSON;
using System;
using System.Collections.Generic;

public partial class RolePlayData : ISerializable, IDatabase
{
    #region Database

    public JSONObject rule;

    [Column("id", DatabaseContextEnum.Save, Prefix = "RP")]
    public string Id { get; set; }

    [Column("name", DatabaseContextEnum.Save)]
    public string Name { get; set; }

    [Column("rule", DatabaseContextEnum.Save)]
    public JSONObject Rule
    {
        get => rule;
        set
        {
            rule = value;
            // Rule parsing runs on every assignment and starts from the defaults each time.
            RuleCreation(rule);
        }
    }

    /// <summary>
    /// The four stat dictionaries are declared over the same StatsData table and differ only in the
    /// statType value of their Where filter.
    /// </summary>
    [Table("StatsData", Where = "{'idRolePlay': '[id]', 'statType': 'Stat'}")]
    public Dictionary<string, StatData> StatDictionnary { get; set; }

    [Table("StatsData", Where = "{'idRolePlay': '[id]', 'statType': 'Bar'}")]
    public Dictionary<string, BarData> BarDictionnary { get; set; }

    [Table("StatsData", Where = "{'idRolePlay': '[id]', 'statType': 'SubStat'}")]
    public Dictionary<string, SubStatData> SubStatDictionnary { get; set; }

    [Table("StatsData", Where = "{'idRolePlay': '[id]', 'statType': 'SpecialStat'}")]
    public Dictionary<string, SpecialStatData> SpecialStatDictionnary { get; set; }

    [Table("EstateData", Where = "{'idRolePlay': '[id]'}")]
    public Dictionary<string, EstateData> EstateDictionnary { get; set; }

    [Table("Army", Where = "{'idRolePlay': '[id]'}")]
    public Dictionary<string, Army> ArmyDictionnary { get; set; }
    [Table("Battalion", Where = "{'idRolePlay': '[id]'}")]

    public Dictionary<string, Battalion> BattalionDictionnary { get; set; }

    [Table("UnitData", Where = "{'idRolePlay': '[id]'}")]
    public Dictionary<string, UnitData> UnitDataDictionnary { get; set; }

    [Table("Unit", Where = "{'idRolePlay': '[id]'}")]
    public Dictionary<string, Unit> UnitDictionnary { get; set; }

    [Table("WarCharacter", Where = "{'idRolePlay': '[id]'}")]
    public Dictionary<string, WarCharacter> WarCharacterDictionnary { get; set; }

    public List<string> SerializableAttributes
    {
        get =>
            new List<string> { "Id", "Name", "Rule", "StatDictionnary", "BarDictionnary", "SubStatDictionnary", "SpecialStatDictionnary",
                                "EstateDictionnary", "ArmyDictionnary", "BattalionDictionnary", "UnitDataDictionnary","UnitDictionnary", "WarCharacterDictionnary"};
    }
    #endregion
    public IStat FindStat(string statId)
    {
        // Ids shorter than two characters make Substring throw ArgumentOutOfRangeException. A
        // known prefix with an unknown id yields null from GetValueOrDefault, and any prefix other
        // than 0S, 0B or SB throws ArgumentException.
        string statType = statId.Substring(0, 2);

        return statType switch
        {
            "0S" => StatDictionnary.GetValueOrDefault(statId),
            "0B" => BarDictionnary.GetValueOrDefault(statId),
            "SB" => SubStatDictionnary.GetValueOrDefault(statId),
            _ => throw new ArgumentException("Invalid Stat ID"),
        };
    }

    #region custom rule
    public bool checkLevelAccuracy = false;
    public bool criticalRule = false;
    public Dictionary<string, int> checkLevelDictionnary = new Dictionary<string, int>();
    public string diceFace;
    public int diceNumber = 1;
    public string criticalRuleName = "criticalHigh";

    /// <summary>
    /// Only the accuracy key is read. diceFace and diceNumber are not reset here, so they keep what
    /// an earlier rule set, and a null rule throws on HasKey.
    /// </summary>
    public void RuleCreation(JSONObject rule)
    {
        checkLevelAccuracy = false;
        criticalRule = false;
        // Clearing is needed because AccuracyRuleCreation adds entries with Add, which would throw
        // on keys left over from a previous rule.
        checkLevelDictionnary.Clear();

        if (rule.HasKey("accuracy"))
        {
            AccuracyRuleCreation(rule["accuracy"].AsObject);
        }

    }

    public void AccuracyRuleCreation(JSONObject rule)
    {
        // Only the checkLevel rule is recognised; any other value returns before dice and critical
        // are read, which leaves accuracy and critical off.
        switch (rule["rule"].Value)
        {
            case "checkLevel":
                checkLevelAccuracy = true;
                foreach (KeyValuePair<string, JSONNode> subrule in rule["levelCheck"])
                {
                    // Each levelCheck value is parsed as an int, so a non-numeric value throws
                    // FormatException partway through, after the earlier levels have already been
                    // added.
                    checkLevelDictionnary.Add(subrule.Key, int.Parse(subrule.Value));
                }
                break;
            default:
                return;
        }

        diceFace = rule["dice"].Value;//Used for non d2 rule
        // Only a critical value of exactly 1 turns the rule on. Any other integer leaves it off,
        // and a non-numeric value throws FormatException.
        if (int.Parse(rule["critical"].Value) == 1)
            criticalRule = true;
    }

    #endregion
}
