/*
 * Describes a special stat kind for a roleplay: display name, order, color, short name and a
 * free-form effect JSON stored in OtherInfo. Its ids carry the ST prefix, and it is kept in the
 * roleplay's SpecialStatDictionnary.
 */
using Godot;
using SimpleJSON;
using System;
using System.Collections.Generic;

public partial class SpecialStatData : IStat, ISerializable, IDatabase
{
    // Tools Variables for editor

    public GameCharacterData gameCharacterData; // GameCharacterData

    // IDatabase
    [Column("id", DatabaseContextEnum.Save, Prefix = "ST")]
    public string Id { get; set; }

    [Column("name", DatabaseContextEnum.Save)]
    public string Name { get; set; }

    /// <summary>
    /// Index maps to the order column of the stored record.
    /// </summary>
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
        get { return StatType.SpecialStat; }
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
