/*
 * Holds one battalion record with its lieutenant and the ids of its units, and computes its
 * strength from the current roleplay's unit dictionary. Summing BattalionPower over an army's
 * battalions gives the same total as Army.ArmyPowerCalculator.
 */
using Godot;
using SimpleJSON;
using System.Collections.Generic;

public partial class Battalion : IDatabase, ISerializable
{
    [Column("id", DatabaseContextEnum.Save)]
    public string Id { get; set; }

    [Column("name", DatabaseContextEnum.Save)]
    public string Name { get; set; }

    [Column("rpId", DatabaseContextEnum.Save)]
    public int RPId { get; set; }

    [Column("idOwner", DatabaseContextEnum.Save)]
    public string IdOwner { get; set; }

    [Column("idLieutenant", DatabaseContextEnum.Save)]
    public string IdLieutenant { get; set; }

    [Column("listOfUnitsPerId", DatabaseContextEnum.Save)]
    public List<string> ListOfUnitsPerId { get; set; }
    public Dictionary<string, Battalion> DictionnaryOfUnits = new Dictionary<string, Battalion>();
    public JSONObject GeneralInfo { get; set; }

    public List<string> SerializableAttributes
    {
        get =>
            new List<string>
            {
            "Id", "Name", "RPId","IdOwner","IdLieutenant","ListOfUnitsPerId"
            };
    }
    /// <summary>
    /// Adds up Quantity for each listed unit id, so units of 4 and 6 give 10. An empty list gives
    /// 0, and an unknown id throws KeyNotFoundException.
    /// </summary>
    public int BattalionPower()
    {

        var power = 0;
        foreach (var unitId in ListOfUnitsPerId)
        {
            power += RolePlayManager.currentRolePlay.UnitDictionnary[unitId].Quantity;

        }

        return power;

    }
}
