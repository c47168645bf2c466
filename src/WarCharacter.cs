/*
 * Holds a character taking part in war: its id stored under the idCharacter column, name, roleplay
 * id, the names of its powers and its current action, all listed for serialization.
 */
using Godot;
using System.Collections.Generic;

public partial class WarCharacter : IDatabase, ISerializable
{
    [Column("idCharacter", DatabaseContextEnum.Save)]
    public string Id { get; set; }

    [Column("name", DatabaseContextEnum.Save)]
    public string Name { get; set; }

    [Column("rpId", DatabaseContextEnum.Save)]
    public int RpId { get; set; }


    [Column("listOfPowerPerName", DatabaseContextEnum.Save)]
    public List<string> ListOfPowerPerName { get; set; }

    [Column("currentAction", DatabaseContextEnum.Save)]
    public string CurrentAction { get; set; }

    public List<string> SerializableAttributes
    {
        get =>
            new List<string>
            {
                "Id", "Name", "RpId","ListOfPowerPerName","CurrentAction"
            };
    }
}
