/*
 * Describes a battlefield on one tile between a right army and a left army referenced by id, with
 * free-form extra info. The two army power fields have no Column and are not in
 * SerializableAttributes, so they exist only in memory.
 */
using Godot;
using SimpleJSON;

public partial class WarField : IDatabase, ISerializable
{
    [Column("id", DatabaseContextEnum.Save)]
    public string Id { get; set; }

    [Column("warFieldName", DatabaseContextEnum.Save)]
    public string Name { get; set; }

    [Column("rightArmyId", DatabaseContextEnum.Save)]
    public string IdRightArmy { get; set; }

    [Column("leftArmyId", DatabaseContextEnum.Save)]
    public string IdLeftArmy { get; set; }

    [Column("tileId", DatabaseContextEnum.Save)]
    public int TileID { get; set; }

    [Column("otherInfo", DatabaseContextEnum.Save)]
    public JSONObject OtherInfo { get; set; }
    public int rightArmyPower;
    public int leftArmyPower;
    public System.Collections.Generic.List<string> SerializableAttributes
    {
        get => new System.Collections.Generic.List<string>
        {
            "Id", "Name", "IdRightArmy", "IdLeftArmy", "TileID", "OtherInfo"
        };
    }
}
