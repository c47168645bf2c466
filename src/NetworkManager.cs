/*
 * Carries requests between client peers and the server (peer 1) over Godot's high-level
 * multiplayer RPCs. Each public sender calls RpcId to run a matching [Rpc] method: "Command"
 * methods go to peer 1 and hand work to ServerUDP, DataConnector or WarFieldBattleManager, while
 * "Target" methods go to one peer and update ClientUDP, RolePlayManager and HUD singletons.
 * Payloads travel as strings made by ISerializable, or as a JSON dictionary of such strings.
 * Delivering a character first fetches the role-play data and polls RolePlayDataLoaded until the
 * reply sets it.
 */
using Godot;
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

public partial class NetworkManager : Node
{


    [Export] public bool isServer = false;
    public bool isClient = false;
    [Export] public Node mainNode;
    [Export] string ip;
    const int PORT = 3560;

    public delegate void StartService(string adress, int port);
    public StartService startService;

    /// <summary>
    /// Static handle that other objects use to reach this node; it is set in _Ready, so the node
    /// that ran _Ready last is the one they get.
    /// </summary>
    public static NetworkManager instance;
    [Export] public Node nodeClient;
    [Export] public Node nodeServer;

    public string tempName = "";
    public override void _Ready()
    {
        instance = this;
        // The path is relative to the process working directory, and ReadAllText throws if the
        // file is missing. The file must hold JSON with an "ip" key.
        string json = System.IO.File.ReadAllText(@"config.txt");
        var result = JSON.Parse(json);
        ip = result["ip"];

        GD.Print("IP Address: " + ip);
    }

    public void authentificationCheck(string login, string password)
    {

        // Peer id 1 is always the server in Godot's multiplayer API, so login data is checked
        // there.
        RpcId(1, nameof(CommandAuthenticate), login, password);
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable)]
    public void CommandAuthenticate(string login, string password)
    {
        // The sender's peer id travels with the request so ServerUDP can answer that peer through
        // AuthentificationSuccessfull.
        ServerUDP.instance.Authenticate(login, password, Multiplayer.GetRemoteSenderId());
    }





    public void AskForCharacter(int IdInDB)
    {

        RpcId(1, nameof(CommandaskForCharacter), IdInDB);
    }
    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable)]
    public void CommandaskForCharacter(int IdInDB)
    {
        ServerUDP.instance.AskForCharacter(IdInDB, Multiplayer.GetRemoteSenderId());
    }


    public void AuthentificationSuccessfull(int idInDB, int id)
    {
        // Runs on the server: id is the client's peer id and idInDB is that user's database id.
        RpcId(id, nameof(TargetConnectionSuccessfull), idInDB);
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable)]
    public void TargetConnectionSuccessfull(int idInDB)
    {
        // The database id is stored before ConnectionSuccessfull runs, so code reached from there
        // can already read it.
        ClientUDP.instance.userIdInDB = idInDB;
        ClientUDP.instance.ConnectionSuccessfull();
    }

    public void SendCharacterList(int id, string serializedListGameCharactersData)
    {
        // The target peer id is also sent as data, so the client can hand its own id back in
        // CommandAskRolePlayData and the server knows where to reply.
        RpcId(id, nameof(TargetRpcSendGameCharacterData), serializedListGameCharactersData, id);
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable)]
    public async void TargetRpcSendGameCharacterData(string serializedListGameCharactersData, int id)
    {
        // This resets RolePlayDataLoaded and asks the server for the role play. The loop below can
        // only exit once TargetAskRolePlayData sets the flag, checking every 100 ms with no other
        // exit. Because the method is async void, the RPC dispatch returns at the first await.
        CommandAskRolePlayData(id);
        while (RolePlayManager.instance.RolePlayDataLoaded == false)
        {
            await Task.Delay(100);
        }

        // Deserialization, listing and stat wiring happen only after the role-play data is in
        // place.
        GameCharacterData gamecharacter = (GameCharacterData)ISerializable.Deserialize(serializedListGameCharactersData);
        ClientUDP.instance.listGameCharactersData.Add(gamecharacter);
        CharacterScrollView.instance.AddCharacterList(gamecharacter);
        UpdateStatsModifiers(gamecharacter);
    }

    /// <summary>
    /// Gives every stat, bar, sub-stat and special stat a back-reference to its owning character
    /// and enables modifiers. It runs after deserialization on both the client (character delivery)
    /// and the server (character save).
    /// </summary>
    public void UpdateStatsModifiers(GameCharacterData gameCharacterData)
    {
        GD.Print("update stat modifier de : " + gameCharacterData.Name);
        foreach (var stat in gameCharacterData.StatDictionnary.Values)
        {
            stat.gameCharacterData = gameCharacterData;
            stat.CanApplyModifiers = true;
        }
        foreach (var bar in gameCharacterData.BarDictionnary.Values)
        {
            bar.gameCharacterData = gameCharacterData;
            bar.CanApplyModifiers = true;
        }
        foreach (var baseStat in gameCharacterData.SubStatDictionnary.Values)
        {
            baseStat.gameCharacterData = gameCharacterData;
            baseStat.CanApplyModifiers = true;
        }
        foreach (var specialStat in gameCharacterData.SpecialStatDictionnary.Values)
        {
            specialStat.gameCharacterData = gameCharacterData;
            specialStat.CanApplyModifiers = true;
        }
    }

    public void WriteSQL(string sql)
    {
        // On a client this request reaches the server and is dropped by the sender check in
        // CommandWriteSQL. It has effect only when called on the server itself, where CallLocal
        // runs it locally.
        RpcId(1, nameof(CommandWriteSQL), sql);
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable)]
    public void CommandWriteSQL(string sql)
    {
        // Only the server's own SQL runs: a peer's text is never executed.
        if (Multiplayer.GetRemoteSenderId() != Multiplayer.GetUniqueId()) return;
        DataConnector.dataConnector.ReadSQL(sql);
    }

    // Runs the statements one after the other, each with its values as parameters.
    public async Task WriteSQL(List<(string, object[])> statements)
    {
        foreach (var (sql, parameters) in statements)
        {
            // Each statement is awaited before the next starts, so they run in list order. An
            // empty list completes at once.
            await DataConnector.dataConnector.ReadSQL(sql, null, parameters);
        }
    }

    public void CreateNewCharacter(string name, string[] statIds, string[] statNumbers)
    {
        // Only the character's name and stat arrays are sent. The server works out the owner from
        // the sender id.
        RpcId(1, nameof(CommandCreateNewCharacter), name, statIds, statNumbers);
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable)]
    void CommandCreateNewCharacter(string name, string[] statIds, string[] statNumbers)
    {
        // The server writes the SQL, for the logged-in user who asks.
        if (ServerUDP.instance.UserDictionnary.TryGetValue(Multiplayer.GetRemoteSenderId(), out User user))
        {
            // Senders missing from UserDictionnary are ignored silently. int.Parse throws if the
            // stored IdInDB is not numeric.
            WriteSQL(ClientUDP.instance.SQLNewCharacter(name, int.Parse(user.IdInDB), statIds, statNumbers));
        }
    }

    public void CommandAskRolePlayData(int id)
    {
        // The flag is cleared before the request so a waiter cannot see a true value left over
        // from an earlier load.
        RolePlayManager.instance.RolePlayDataLoaded = false;
        RpcId(1, nameof(CommandServeurAskRolePlayData), id);
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable)]
    public void CommandServeurAskRolePlayData(int id)
    {
        // The reply goes to the peer named in the argument, not to the sender, and carries the
        // server's current role play serialized in full.
        RpcId(id, nameof(TargetAskRolePlayData), ((ISerializable)RolePlayManager.currentRolePlay).Serialize());
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable)]
    void TargetAskRolePlayData(string serializedRolePlayData)
    {
        // The whole currentRolePlay object is replaced. The flag is set only after the new object
        // is in place, so the polling loop resumes on fresh data.
        RolePlayManager.currentRolePlay = (RolePlayData)ISerializable.Deserialize(serializedRolePlayData);
        RolePlayManager.instance.RolePlayDataLoaded = true;
    }

    public void WarfieldBattleStart(string warfieldId)
    {
        RpcId(1, nameof(CommandBattleStart), warfieldId);
    }
    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable)]
    void CommandBattleStart(string warfieldId)
    {
        // The indexer throws KeyNotFoundException for an unknown warfield id.
        WarField warfield = ServerUDP.instance.WarFieldDictionnary[warfieldId];
        WarFieldBattleManager.instance.StartBattle(warfield);
    }

    public void SaveYourGameCharacter(string serializedGameCharacterData)
    {
        RpcId(1, nameof(CommandSaveYourGameCharacter), serializedGameCharacterData);
    }


    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable)]
    async void CommandSaveYourGameCharacter(string serializedGameCharacterData)
    {
        GameCharacterData gameCharacterData = (GameCharacterData)ISerializable.Deserialize(serializedGameCharacterData);
        // Only a logged-in user's own character is saved.
        string owned = "[]";
        if (ServerUDP.instance.UserDictionnary.TryGetValue(Multiplayer.GetRemoteSenderId(), out User user))
        {
            // The database id is the character id without its two-character prefix, so "0G12"
            // queries 12. The callback replaces owned with the rows text. If the sender is not
            // logged in, owned stays "[]".
            await DataConnector.dataConnector.ReadSQL("SELECT id FROM GameCharacters WHERE id = ? AND userId = ?;", rows => owned = rows, gameCharacterData.Id.Substring(2), user.IdInDB);
        }
        // Zero rows means the character is not owned by this user, or the sender is not logged in,
        // so nothing is stored.
        if (JSON.Parse(owned).Count == 0) return;
        // The server copy is keyed by the full prefixed id and replaces any earlier copy.
        ServerUDP.instance.GameCharacterDataDictionnary[gameCharacterData.Id] = gameCharacterData;
        GD.Print(gameCharacterData.Name);
        foreach (var stat in gameCharacterData.StatDictionnary.Values)
        {
            GD.Print("star equal to : " + stat.Base);
        }
        // Base values are printed before the modifiers are wired, and Total with modifier counts
        // after.
        UpdateStatsModifiers(gameCharacterData);
        foreach (var stat in gameCharacterData.StatDictionnary.Values)
        {
            GD.Print("star equal total to : " + stat.Total);
            GD.Print("star modifiar count : " + stat.StatModifierDictionnary.Count);
        }
        // The stat insert runs after the in-memory update.
        WriteSQL(CharacterStatManager.WriteSQLInsertCharacterStat(gameCharacterData));
    }

    public void SendUnitInfo(int id, string serializedUnitData)
    {
        RpcId(id, nameof(TargetRpcSendUnitInfo), serializedUnitData);
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable)]
    void TargetRpcSendUnitInfo(string serializedUnitData)
    {

        // The payload is a JSON object mapping unit ids to each unit's own serialized string.
        // System.Text.Json decodes the outer level and ISerializable decodes each unit.
        Dictionary<string, string> serializedUnitDictionnary = JsonSerializer.Deserialize<Dictionary<string, string>>(serializedUnitData);
        foreach (KeyValuePair<string, string> pair in serializedUnitDictionnary)
        {
            Unit unit = (Unit)ISerializable.Deserialize(pair.Value);
            // Listed units are added or overwritten by key. Units not in the payload stay as they
            // were.
            RolePlayManager.currentRolePlay.UnitDictionnary[pair.Key] = unit;
        }
        WarInformationHUD.instance.Refresh();
    }




    public void CommandWarCharacterPositionning(string idWarCharacter, string currentAction, string currentWarField, string position)
    {
        // The server applies the change and then rebroadcasts it to every logged-in user.
        RpcId(1, nameof(CommandServerWarCharacterPositionning), idWarCharacter, currentAction, currentWarField, position);

    }

    /// <summary>
    /// Only ids whose first two characters are "0G" yield a war character. Any other id returns
    /// null, and both callers dereference the result. An existing entry is reused. A new one takes
    /// RpId from the role-play id after its two-character prefix.
    /// </summary>
    public WarCharacter CreateWarCharacter(string idWarCharacter, string warCharacterName)
    {
        string characterClass = idWarCharacter.Substring(0, 2);
        WarCharacter warCharacter = null;
        if (characterClass == "0G")
        {
            if (RolePlayManager.currentRolePlay.WarCharacterDictionnary.ContainsKey(idWarCharacter))
            {
                warCharacter = RolePlayManager.currentRolePlay.WarCharacterDictionnary[idWarCharacter];
            }
            else
            {
                warCharacter = new WarCharacter { Id = idWarCharacter, Name = warCharacterName, RpId = Int32.Parse(RolePlayManager.currentRolePlay.Id.Substring(2)), ListOfPowerPerName = new List<string> { "default" }, CurrentAction = null };
                RolePlayManager.currentRolePlay.WarCharacterDictionnary.Add(warCharacter.Id, warCharacter);
            }
        }
        return warCharacter;
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable)]
    void CommandServerWarCharacterPositionning(string idWarCharacter, string currentAction, string currentWarField, string position)
    {
        GD.Print(idWarCharacter);
        // The id must already be in the server's GameCharacterDataDictionnary, for example after
        // CommandSaveYourGameCharacter. An unknown id throws before anything is broadcast.
        string warCharacterName = ServerUDP.instance.GameCharacterDataDictionnary[idWarCharacter].Name;
        WarCharacter warCharacter = CreateWarCharacter(idWarCharacter, warCharacterName);
        RolePlayManager.currentRolePlay.WarCharacterDictionnary[warCharacter.Id].CurrentAction = currentAction;
        foreach (var user in ServerUDP.instance.UserDictionnary.Values)
        {
            // The server updates its own state first, then sends the same arguments plus the
            // resolved name to every logged-in user by peer id.
            RpcId(user.Id, nameof(TargetRpcWarCharacterPositionning), idWarCharacter, currentAction, currentWarField, position, warCharacterName);
        }


        WarField warField = ServerUDP.instance.WarFieldDictionnary[currentWarField];
        // Only "right" and "left" assign a general. Any other position leaves both armies
        // unchanged.
        if (position == "right")
        {

            RolePlayManager.currentRolePlay.ArmyDictionnary[warField.IdRightArmy].IdGeneral = idWarCharacter;
            GD.Print(SQLGeneralAction(warCharacter, RolePlayManager.currentRolePlay.ArmyDictionnary[warField.IdRightArmy]));
        }
        if (position == "left")
        {
            RolePlayManager.currentRolePlay.ArmyDictionnary[warField.IdLeftArmy].IdGeneral = idWarCharacter;
            GD.Print(SQLGeneralAction(warCharacter, RolePlayManager.currentRolePlay.ArmyDictionnary[warField.IdLeftArmy]));
        }
    }

    /// <summary>
    /// Concatenates up to three statements. The first, marking the character as a war character, is
    /// added only for "0G" ids. The second sets the army's general to the quoted full id. The third
    /// upserts the WarCharacter row with the current action.
    /// </summary>
    public string SQLGeneralAction(WarCharacter warCharacter, Army army)
    {
        string finalSqlString = "";
        if (warCharacter.Id.Substring(0, 2) == "0G")
        {
            System.Text.StringBuilder sbIsWarCharacter = new System.Text.StringBuilder();
            // Both ids lose their two-character prefix here, so character "0G15" is written as 15.
            sbIsWarCharacter.AppendFormat(@"Update GameCharacters SET isWarCharacter=1 where id = {0} and rpId={1};", warCharacter.Id.Substring(2), RolePlayManager.currentRolePlay.Id.Substring(2));
            finalSqlString += sbIsWarCharacter.ToString();
        }
        System.Text.StringBuilder sbArmyGeneral = new System.Text.StringBuilder();
        sbArmyGeneral.AppendFormat(@"Update Army SET idGeneral={0} where id = {1} and rpId={2};", "\"" + warCharacter.Id + "\"", army.Id, RolePlayManager.currentRolePlay.Id.Substring(2));
        finalSqlString += sbArmyGeneral.ToString();
        System.Text.StringBuilder sbCurrentAction = new System.Text.StringBuilder();
        // {0} is the quoted current action, {1} is the quoted full character id and {2} is the
        // role-play number. A null action becomes an empty quoted string.
        sbCurrentAction.AppendFormat(@"Insert into WarCharacter (idCharacter, rpId,listOfPowerPerName, currentAction) Values ({1},{2},'[""default""]',{0}) ON DUPLICATE KEY UPDATE currentAction={0} ;", "\"" + warCharacter.CurrentAction + "\"", "\"" + warCharacter.Id + "\"", RolePlayManager.currentRolePlay.Id.Substring(2));
        finalSqlString += sbCurrentAction.ToString();

        return finalSqlString;
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable)]
    void TargetRpcWarCharacterPositionning(string idWarCharacter, string currentAction, string currentWarField, string position, string warCharacterName)
    {
        WarCharacter warCharacter = CreateWarCharacter(idWarCharacter, warCharacterName);
        RolePlayManager.currentRolePlay.WarCharacterDictionnary[warCharacter.Id].CurrentAction = currentAction;
        // The army's general is updated only when the warfield belongs to this client's current
        // character. The war character's action is updated either way.
        if (ClientUDP.instance.currentGameCharacter.WarFieldDictionnary.ContainsKey(currentWarField))
        {

            WarField warField = ClientUDP.instance.currentGameCharacter.WarFieldDictionnary[currentWarField];
            if (position == "right")
            {
                RolePlayManager.currentRolePlay.ArmyDictionnary[warField.IdRightArmy].IdGeneral = idWarCharacter;
            }
            if (position == "left")
            {
                RolePlayManager.currentRolePlay.ArmyDictionnary[warField.IdLeftArmy].IdGeneral = idWarCharacter;
            }
        }
        // The HUD is refreshed only while it is open.
        if (WarInformationHUD.instance.WarInformationOpen)
        {
            WarInformationHUD.instance.Refresh();
        }


    }

}
