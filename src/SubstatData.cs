/*
 * Describes a sub stat kind for a roleplay, with SB-prefixed ids that RolePlayData.FindStat routes
 * to SubStatDictionnary. It carries the same display fields and effect JSON as the other stat
 * definitions.
 */
using Godot;
using SimpleJSON;
using System;
using System.Collections.Generic;

public partial class SubStatData : IStat, ISerializable, IDatabase
{
    // IDatabase
    [Column("id", DatabaseContextEnum.Save, Prefix = "SB")]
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
        get { return StatType.SubStat; }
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
