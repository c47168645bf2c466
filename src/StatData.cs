/*
 * Describes a stat kind for a roleplay, with 0S-prefixed ids. PlayerStats.ApplyStatsModifiers
 * looks up this definition by id and reads OtherInfo, stored in the effect column, for the
 * statModifiers, substatLink and statRule keys that drive changes on other stats.
 */
using Godot;
using SimpleJSON;
using System;
using System.Collections.Generic;

public partial class StatData : IStat, ISerializable, IDatabase
{
    // IDatabase
    [Column("id", DatabaseContextEnum.Save, Prefix = "0S")]
    public string Id { get; set; }

    [Column("name", DatabaseContextEnum.Save)]
    public string Name { get; set; }

    [Column("order", DatabaseContextEnum.Save)]
    public int Index { get; set; }

    [Column("color", DatabaseContextEnum.Save)]
    public string Color { get; set; }

    //couleur

    [Column("shortName", DatabaseContextEnum.Save)]
    public string Abr { get; set; }

    //nom abregé

    [Column("effect", DatabaseContextEnum.Save)]
    public JSONObject OtherInfo { get; set; }

    // Get StatType
    public StatType StatType
    {
        get { return StatType.Stat; }
    }

    public List<string> SerializableAttributes
    {
        get =>
            new List<string>
            {
                "Id", "Name", "Index", "Color", "Abr", "OtherInfo"
            };
    }
}
