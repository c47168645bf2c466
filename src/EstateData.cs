/*
 * Describes an estate owned by a player in a roleplay region, persisted with a free-form
 * GeneralInfo JSON object. LoadTileInfoPerPosition turns the entries under GeneralInfo's Content
 * key into a lookup from grid position to tile JSON.
 */
using Godot;
using SimpleJSON;
using System.Collections.Generic;

public partial class EstateData : ISerializable, IDatabase
{
    /// <summary>
    /// Filled only by LoadTileInfoPerPosition, which adds to it and does not clear it first.
    /// </summary>
    public Dictionary<Vector2I, JSONObject> tileInfoPerPosition = new Dictionary<Vector2I, JSONObject>();

    #region Database
    [Column("id", DatabaseContextEnum.Save)]
    public string Id { get; set; }

    [Column("playerOwnerId", DatabaseContextEnum.Save)]
    public string PlayerOwnerId { get; set; }

    [Column("rolePlayId", DatabaseContextEnum.Save)]
    public string RolePlayId { get; set; }

    [Column("regionId", DatabaseContextEnum.Save)]
    public int RegionId { get; set; }

    [Column("estateTypeId", DatabaseContextEnum.Save)]
    public string EstateTypeId { get; set; }

    [Column("generalInfo", DatabaseContextEnum.Save)]
    public JSONObject GeneralInfo { get; set; }

    public List<string> SerializableAttributes
    {
        get =>
            new List<string>
            {
                "Id", "PlayerOwnerId", "RolePlayId", "RegionId", "EstateTypeId", "GeneralInfo"
            };
    }
    #endregion
    public void loadEstateTiles()
    {
    }

    public void LoadTileInfoPerPosition()
    {
        GD.Print("call");

        // Each entry's value is cast to JSONObject and keyed by its Coords X and Y, so
        // {"Coords":{"X":3,"Y":-1}} lands at (3, -1). Two tiles with the same coordinates, or a
        // repeated call over the same content, make Add throw ArgumentException.
        foreach (KeyValuePair<string, JSONNode> kvp in GeneralInfo["Content"])
        {
            JSONObject tileInfo = (JSONObject)kvp;
            var tilePosition = new Vector2I((int)tileInfo["Coords"]["X"], (int)tileInfo["Coords"]["Y"]);
            tileInfoPerPosition.Add(tilePosition, tileInfo);
        }

    }
}
