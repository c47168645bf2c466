/*
 * Holds one unit instance: owner, experience, rank, quantity and a link to its UnitData template
 * through IdUnitData. The getters look up that template in the current roleplay's
 * UnitDataDictionnary on each call, so an unknown IdUnitData throws KeyNotFoundException.
 */
using Godot;
using SimpleJSON;
using System;
using System.Collections.Generic;

public partial class Unit : IDatabase, ISerializable
{
    [Column("id", DatabaseContextEnum.Save)]
    public string Id { get; set; }

    [Column("idOwner", DatabaseContextEnum.Save)]
    public int IdOwner { get; set; }

    [Column("name", DatabaseContextEnum.Save)]
    public string Name { get; set; }

    [Column("idUnitData", DatabaseContextEnum.Save)]
    public string IdUnitData { get; set; }

    [Column("power", DatabaseContextEnum.Save)]
    public float Power { get; set; }

    [Column("life", DatabaseContextEnum.Save)]
    public float Life { get; set; }

    [Column("exp", DatabaseContextEnum.Save)]
    public int Exp { get; set; }

    [Column("rank", DatabaseContextEnum.Save)]
    public string Rank { get; set; }

    [Column("specificInfo", DatabaseContextEnum.SaveJsonObject)]
    public JSONObject SpecificInfo { get; set; }

    [Column("quantity", DatabaseContextEnum.Save)]
    public int Quantity { get; set; }

    public List<string> SerializableAttributes
    {
        get =>
            new List<string>
            {
            "Id", "IdOwner", "Name", "IdUnitData","Power","Life","Exp","Rank","SpecificInfo","Quantity"
            };
    }
    public UnitData GetUnitData()
    {

        return RolePlayManager.currentRolePlay.UnitDataDictionnary[IdUnitData];

    }

    /// <summary>
    /// Uses only the template's BaseLife, floored, and ignores Quantity, so 12.7 gives 12.
    /// </summary>
    public int GetMaxLife()
    {
        var val = 0;

        val += (int)Math.Floor(RolePlayManager.currentRolePlay.UnitDataDictionnary[IdUnitData].BaseLife);

        return val;

    }
    /// <summary>
    /// Quantity scales attack by a tenth per unit: BasePower 5 with Quantity 20 gives 5 * 3 = 15,
    /// and with Quantity 5 gives 7.5. Quantity 0 returns 0, though the template lookup has already
    /// run.
    /// </summary>
    public float GetAttaque()
    {
        var unitData = RolePlayManager.currentRolePlay.UnitDataDictionnary[IdUnitData];
        var val = 0f;
        if(Quantity == 0)
            return val;
        val += unitData.BasePower;

        val = val * (1 + (Quantity / 10f));


        return val;

    }

}
