/*
 * Holds one army record, its persisted columns and the ids of the battalions it contains. Power is
 * not read from the DictionnaryOfBattalion field; it is computed on demand by walking those ids
 * through the current roleplay's battalion and unit dictionaries.
 */
using Godot;
using SimpleJSON;
using System.Collections.Generic;

public partial class Army : IDatabase, ISerializable
{
    [Column("id", DatabaseContextEnum.Save)]
    public string Id { get; set; }

    [Column("name", DatabaseContextEnum.Save)]
    public string Name { get; set; }

    [Column("rpId", DatabaseContextEnum.Save)]
    public int RPId { get; set; }

    [Column("idOwner", DatabaseContextEnum.Save)]
    public string IdOwner { get; set; }

    [Column("idGeneral", DatabaseContextEnum.Save)]
    public string IdGeneral { get; set; }

    [Column("listOfBattalionPerId", DatabaseContextEnum.Save)]
    public List<string> ListOfBattalionPerId { get; set; }
    public Dictionary<string, Battalion> DictionnaryOfBattalion = new Dictionary<string, Battalion>();
    public int ArmyPower { get; set; }

    public JSONObject GeneralInfo { get; set; }

    public List<string> SerializableAttributes
    {
        get =>
            new List<string>
            {
            "Id", "Name", "RPId","IdOwner","IdGeneral","ListOfBattalionPerId", "ArmyPower"
            };
    }
    /// <summary>
    /// Sums Quantity over every unit of every listed battalion, so battalions holding units of 10
    /// and 5, and of 3, give 18. An unknown battalion or unit id throws KeyNotFoundException, and
    /// the result is returned without being stored in ArmyPower.
    /// </summary>
    public int ArmyPowerCalculator()
    {

        var power = 0;

        foreach (var battalionId in ListOfBattalionPerId)
        {
            var battalion = RolePlayManager.currentRolePlay.BattalionDictionnary[battalionId];
            foreach (var unitId in battalion.ListOfUnitsPerId)
            {
                power += RolePlayManager.currentRolePlay.UnitDictionnary[unitId].Quantity;
            }
        }

        return power;

    }

}
