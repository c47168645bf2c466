/*
 * Defines a unit template that Unit instances point to by id. It holds the base power and life
 * that Unit's getters read, plus type, element list, how the unit is obtained, picture and
 * free-form info. UnitElements is saved with the SaveArray context and GeneralInfo with
 * SaveJsonObject, unlike the plain Save columns.
 */
using Godot;
using SimpleJSON;
using System.Collections.Generic;

public partial class UnitData : IDatabase, ISerializable
{
    [Column("id", DatabaseContextEnum.Save)]
    public string Id { get; set; }

    [Column("name", DatabaseContextEnum.Save)]
    public string Name { get; set; }

    [Column("basePower", DatabaseContextEnum.Save)]
    public float BasePower { get; set; }

    [Column("baseLife", DatabaseContextEnum.Save)]
    public float BaseLife { get; set; }

    [Column("unitType", DatabaseContextEnum.Save)]
    public string UnitType { get; set; }

    [Column("unitElements", DatabaseContextEnum.SaveArray)]
    public List<string> UnitElements { get; set; }

    [Column("IdHowToObtain", DatabaseContextEnum.Save)]
    public string IdHowToObtain { get; set; }

    [Column("generalInfo", DatabaseContextEnum.SaveJsonObject)]
    public JSONObject GeneralInfo { get; set; }

    [Column("picture", DatabaseContextEnum.Save)]
    public string Picture { get; set; }

    public List<string> SerializableAttributes
    {
        get =>
            new List<string>
            {
            "Id", "Name", "BasePower","BaseLife","UnitType","UnitElements","IdHowToObtain","GeneralInfo", "Picture",
            };
    }
}
