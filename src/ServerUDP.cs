/*
 * Hosts the game over ENet and keeps the server-side state: authenticated users keyed by peer id,
 * plus war fields and game characters loaded through DataConnector. Startup with --server, or the
 * button handler, creates the host. ServerLoadGame then waits for DataConnector and
 * RolePlayManager, loads war fields before characters, and attaches each character's modifiers and
 * visible war fields. It sets ServerDataLoaded once both load flags are true. When a peer passes
 * Authenticate, its characters are fetched, given their modifiers, and sent to that peer once
 * their modifier callback has marked them finished.
 */
using Godot;
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

public partial class ServerUDP : Node
{
    /// <summary>
    /// Assigned in _Ready, so it holds the most recently readied instance.
    /// </summary>
    public static ServerUDP instance;
    private ENetMultiplayerPeer peer;
    public bool ServerDataLoaded = false;
    /// <summary>
    /// Keyed by the multiplayer peer id cast to int; Authenticate adds entries and PeerDisconnected
    /// removes them.
    /// </summary>
    public Dictionary<int, User> UserDictionnary = new Dictionary<int, User>();

    /// <summary>
    /// Keys here and in WarFieldDictionnary are the full prefixed ids from the API, and Add throws
    /// on a repeated id.
    /// </summary>
    public Dictionary<string, GameCharacterData> GameCharacterDataDictionnary = new Dictionary<string, GameCharacterData>();
    public Dictionary<string, WarField> WarFieldDictionnary = new Dictionary<string, WarField>();
    /// <summary>
    /// WaitForServerDataLoaded polls these two flags, and both must be true before ServerDataLoaded
    /// is set.
    /// </summary>
    private bool serveurWarfieldLoaded = false;
    private bool serveurGameCharacterDataLoaded = false;
    // Called when the node enters the scene tree for the first time.
    public override void _Ready()
    {

        instance = this;
        Multiplayer.PeerDisconnected += PeerDisconnected; // event for when peers disconnect


        // Only a process launched with --server hosts automatically. config.txt is read from the
        // working directory and parsed as JSON; its "ip" entry is passed with the fixed port 8910,
        // and a missing file throws out of _Ready.
        if (OS.GetCmdlineArgs().Contains("--server"))
        {
            string text = File.ReadAllText("config.txt");
            JSONNode config = JSON.Parse(text);
            GD.Print(config.ToString());
            GD.Print(config["ip"]);

            CreateServer(config["ip"], 8910);
        }
    }

    private void ConnectedToServer()
    {
        GD.Print("coucou nouveau client sur le serveur");
    }
    private void PeerConnected(long id)
    {
        GD.Print("coucou client, je suis moi aussi un client");
        
    }
    private void PeerDisconnected(long id)
    {
        GD.Print("Un client c'est déconnecté du serveur : " + id);
        // A peer that never authenticated is harmless here, because Dictionary.Remove just returns
        // false for a missing key.
        UserDictionnary.Remove((int)id);
    }
    private void CreateServer(string address, int port)
    {
        
        GD.Print("Creation du serveur en cour");
        peer = new ENetMultiplayerPeer();
        // Arguments are the port, at most 4095 clients, a zero channel count, and zero in and out
        // bandwidth, which ENet treats as unlimited.
        Error error = peer.CreateServer(port, 4095, 0, 0, 0);
        
        if (error != Error.Ok)
        {
            GD.Print("error cannot host! :" + error.ToString());
        }
        else
        {
            // Range-coder compression is set on the host before the peer is handed to Multiplayer.
            // Loading starts only after a successful bind and is not awaited, so CreateServer
            // returns while data is still loading.
            NetworkManager.instance.isServer = true;
            peer.Host.Compress(ENetConnection.CompressionMode.RangeCoder);
            Multiplayer.MultiplayerPeer = peer;
            ServerLoadGame();
            GD.Print("Creation du serveur");
            
        }
    }
    public void OnServerButtonPressed()
    {

        GD.Print("Pressed Server");

        CreateServer("localhost", 8910);
    }

    public async Task ServerLoadGame()
    {
        // Loading must wait for DataConnector and the current role play. Both requests below query
        // by the role play id with its two-character prefix removed by Substring(2).
        await WaitForSingletonStart();
        
        // The war fields are in before the characters that list the ones they can see.
        await DataConnector.dataConnector.CallApi<WarField>("WarField", new Dictionary<string, string> { { "idRolePlay", RolePlayManager.currentRolePlay.Id.Substring(2) } }, (warfields) =>
        {
            foreach (WarField warfield in warfields)
            {
                // Add throws if the API returns two war fields with the same id.
                WarFieldDictionnary.Add(warfield.Id, warfield);
            }
            serveurWarfieldLoaded = true;
        });
        // This request is not awaited. For each character it issues a modifier request, then
        // stores the character right away, so a stored character may lack modifiers until
        // statModifierFinish is true. The loaded flag is set after the loop without waiting for
        // those callbacks.
        DataConnector.dataConnector.CallApi<GameCharacterData>("GameCharacters", new Dictionary<string, string> { { "idRolePlay", RolePlayManager.currentRolePlay.Id.Substring(2) } }, (gameCharacters) =>
        {
            GD.Print("WARNING will appealfor each game character the db you must change it in the futur");
            
            foreach (GameCharacterData gameCharacter in gameCharacters)
            {
                
                DataConnector.dataConnector.CallApi<GameCharacterModifier>("GameCharactersModifier", new Dictionary<string, string> { { "gameCharacterId", gameCharacter.Id.Substring(2) } }, (gameCharacterModifier) =>
                {
                    //remplit la liste des modifier
                    foreach (GameCharacterModifier modifier in gameCharacterModifier)
                    {
                        // The first two characters of the target id pick the sub-dictionary. For
                        // example, a target starting with "SB" goes into SubStatDictionnary under
                        // its full id. A prefix matching none of the four is skipped, and the
                        // indexer throws if the character has no entry for that target.
                        string statTypeToSearch = modifier.TargetStatIdWithPrefix.Substring(0, 2);
                        //parcourt la liste pour trouver les modifier et trouver de quel type ils sont et les transformers en vrais modifier et les ajouter au sousMoudules cibler dans le personnage
                        if (statTypeToSearch == "0S")
                        {
                            StatModifier statModifier = new StatModifier(modifier.Id, modifier.SourceId, modifier.ModifierNumber);
                            gameCharacter.StatDictionnary[modifier.TargetStatIdWithPrefix].StatModifierDictionnary.Add(statModifier.Id, statModifier);
                        }
                        if (statTypeToSearch == "0B")
                        {
                            BarModifier barModifier = new BarModifier(modifier.Id, modifier.SourceId, modifier.ModifierNumber);
                            gameCharacter.BarDictionnary[modifier.TargetStatIdWithPrefix].BarModifierDictionnary.Add(barModifier.Id, barModifier);
                        }
                        if (statTypeToSearch == "SB")
                        {
                            SubStatModifier subStatModifier = new SubStatModifier(modifier.Id, modifier.SourceId, modifier.ModifierNumber);
                            gameCharacter.SubStatDictionnary[modifier.TargetStatIdWithPrefix].SubStatModifierDictionnary.Add(subStatModifier.Id, subStatModifier);
                        }
                        if (statTypeToSearch == "ST")
                        {
                            SpecialStatModifier specialStatModifier = new SpecialStatModifier(modifier.Id, modifier.SourceId, modifier.ModifierNumber);
                            gameCharacter.SpecialStatDictionnary[modifier.TargetStatIdWithPrefix].SpecialStatModifierDictionnary.Add(specialStatModifier.Id, specialStatModifier);
                        }
                        
                    }
                    // Modifiers are applied through NetworkManager before the character is marked
                    // finished, and its visible war fields are attached afterwards.
                    NetworkManager.instance.UpdateStatsModifiers(gameCharacter);
                    gameCharacter.statModifierFinish = true;
                    //remplire le local warfield dictionnary du personnage avec les warfield qu'il peu voir 
                    foreach (WarField warfield in this.WarFieldDictionnary.Values)
                    {
                        // check ce que le personnage a dans son otherInfo 
                        if (warfield.OtherInfo["whoCanSee"] == "*")
                        {
                            // Only war fields whose whoCanSee entry is exactly "*" are attached.
                            // They come from WarFieldDictionnary, which was filled before
                            // characters were requested.
                            gameCharacter.WarFieldDictionnary.Add(warfield.Id, warfield);
                        }
                    }
                });
                GameCharacterDataDictionnary.Add(gameCharacter.Id, gameCharacter);
            }
            serveurGameCharacterDataLoaded = true;
        });


        
        // Not awaited, so the polling runs on its own and ServerLoadGame's task completes before
        // ServerDataLoaded is set.
        WaitForServerDataLoaded();
    }
    private async Task WaitForServerDataLoaded()
    {

        // Polls every 100 ms; if either request never runs its callback, the loop never ends and
        // ServerDataLoaded stays false.
        while (!serveurWarfieldLoaded || !serveurGameCharacterDataLoaded)
        {
            await Task.Delay(100);

        }
        ServerDataLoaded = true;
        GD.Print("SERVEUR LOADED");
    }
    //function qui attend le singleton charge 
    private async Task WaitForSingletonStart()
    {
        // Polls every 100 ms until both singletons exist and RolePlayManager reports its role play
        // data loaded.
        while (DataConnector.dataConnector == null || RolePlayManager.instance == null || !RolePlayManager.instance.RolePlayDataLoaded)
        {
            await Task.Delay(100);
        }
    }


    // auth tcp user, optional callback
    
    public async Task Authenticate(string login, string password, int id, Action<string> callback = null)
    {
        // The form carries DataConnector's database settings plus the login. returnId is "true"
        // only when a callback is supplied.
        FormUrlEncodedContent formContent = new FormUrlEncodedContent(new[]
        {
                new KeyValuePair<string, string>("servername", DataConnector.dataConnector.mySQLserver),
                new KeyValuePair<string, string>("username", DataConnector.dataConnector.username),
                new KeyValuePair<string, string>("password", DataConnector.dataConnector.password),
                new KeyValuePair<string, string>("dbname", DataConnector.dataConnector.dbname),
                new KeyValuePair<string, string>("login", login),
                new KeyValuePair<string, string>("returnId", callback != null ? "true" : "false"),
            });

        string url = $"{DataConnector.dataConnector.http}://{DataConnector.dataConnector.api}/{DataConnector.dataConnector.path}/Users.php";
        var response = await DataConnector.dataConnector.client.PostAsync(url, formContent);

        // On an HTTP failure the reason is logged, the peer is neither accepted nor disconnected,
        // and the callback is not invoked.
        if (!response.IsSuccessStatusCode)
        {
            GD.PrintErr(response.ReasonPhrase);
            
        }
        else
        {
            var result = await response.Content.ReadAsStringAsync();
            JSONArray json = JSON.Parse(result) as JSONArray;
            // An unparseable result or an empty array, meaning no matching login, likewise returns
            // without a callback and without disconnecting the peer.
            if (json == null || json.Count < 1)
            {
                return;
            }
            var dbPassword = json[0]["password"].Value;
            
            // The supplied password is passed through UsefulFunctions.Encrypt, and the result must
            // equal the stored value exactly.
            if (UsefulFunctions.Encrypt(password) == dbPassword)
            {
                var roles = json[0]["roles"].AsArray;
                GD.Print("id : " + id);
                User user = new User();
                user.Id = id;
                user.IdInDB = json[0]["id"];
                user.Login = json[0]["login"];
                // The row's id is converted from the JSON node to int for AcceptConnection. The
                // user is stored only afterwards, and Add throws if the same peer id authenticates
                // twice.
                AcceptConnection(id, json[0]["id"]);
                UserDictionnary.Add(id, user);

            }
            else
            {

                // Passing false requests a graceful disconnect rather than a forced one.
                Multiplayer.MultiplayerPeer.DisconnectPeer(id, false);
            }
            // The callback receives the raw response text whether the password matched or not.
            callback?.Invoke(result);
        }

    }
    //function to accept connection
    public void AcceptConnection(int idInServer, int idInDb)
    {
        //sends character to front
        AskForCharacter(idInDb, idInServer);
        GD.Print("connection successfull");
        // AskForCharacter only starts requests, so NetworkManager hears of success before any
        // character has been sent.
        NetworkManager.instance.AuthentificationSuccessfull(idInDb, idInServer);
    }
    //get data base character and puts them in a formated list to send to the front end
    public void AskForCharacter(int idInDB, int idInServer)
    {
            // Characters are fetched by database user id, and each gets its own modifier request.
            // Modifiers are routed by the same prefix rule as ServerLoadGame, but
            // UpdateStatsModifiers is left to SendCharacter.
            DataConnector.dataConnector.CallApi<GameCharacterData>("GameCharacters", new Dictionary<string, string> { { "userId", idInDB.ToString() } }, (characters) =>
            {

                foreach (GameCharacterData c in characters)
                {

                    DataConnector.dataConnector.CallApi<GameCharacterModifier>("GameCharactersModifier", new Dictionary<string, string> { { "gameCharacterId", c.Id.Substring(2) } }, (gameCharacterModifier) =>
                    {

                        foreach (GameCharacterModifier modifier in gameCharacterModifier)
                        {
                            string statTypeToSearch = modifier.TargetStatIdWithPrefix.Substring(0, 2);
                            if (statTypeToSearch == "0S")
                            {
                                StatModifier statModifier = new StatModifier(modifier.Id, modifier.SourceId, modifier.ModifierNumber);
                                c.StatDictionnary[modifier.TargetStatIdWithPrefix].StatModifierDictionnary.Add(statModifier.Id, statModifier);
                            }
                            if (statTypeToSearch == "0B")
                            {
                                BarModifier barModifier = new BarModifier(modifier.Id, modifier.SourceId, modifier.ModifierNumber);
                                c.BarDictionnary[modifier.TargetStatIdWithPrefix].BarModifierDictionnary.Add(barModifier.Id, barModifier);
                            }
                            if (statTypeToSearch == "SB")
                            {
                                SubStatModifier subStatModifier = new SubStatModifier(modifier.Id, modifier.SourceId, modifier.ModifierNumber);
                                c.SubStatDictionnary[modifier.TargetStatIdWithPrefix].SubStatModifierDictionnary.Add(subStatModifier.Id, subStatModifier);
                            }
                            if (statTypeToSearch == "ST")
                            {
                                SpecialStatModifier specialStatModifier = new SpecialStatModifier(modifier.Id, modifier.SourceId, modifier.ModifierNumber);
                                c.SpecialStatDictionnary[modifier.TargetStatIdWithPrefix].SpecialStatModifierDictionnary.Add(specialStatModifier.Id, specialStatModifier);
                            }
                        }
                        // Setting this flag lets the matching SendCharacter loop proceed.
                        c.statModifierFinish = true;
                        //remplire le local warfield dictionnary du personnage avec les warfield qu'il peu voir 
                        foreach (WarField warfield in this.WarFieldDictionnary.Values)
                        {
                            // check ce que le personnage a dans son otherInfo 
                            if (warfield.OtherInfo["whoCanSee"] == "*")
                            {
                                // Reads the server's WarFieldDictionnary, so a character built
                                // before ServerLoadGame has stored the war fields gets none.
                                c.WarFieldDictionnary.Add(warfield.Id, warfield);
                            }
                        }
                    });
                    // Called right after the modifier request is issued and not awaited, so each
                    // character is sent on its own once ready.
                    SendCharacter(c, idInServer, idInDB);
                }
            });
        

    }
    public async Task SendCharacter(GameCharacterData c,int idInServer,int idInDB)
    {

        // Polls every 100 ms, so a character whose modifier callback never runs is never sent.
        while (!c.statModifierFinish)
        {
            await Task.Delay(100);
        }
        NetworkManager.instance.UpdateStatsModifiers(c);
        // Modifiers are applied, then the character is serialized with true and sent only to the
        // authenticated peer's server id.
        NetworkManager.instance.SendCharacterList(idInServer, ((ISerializable)c).Serialize(true));
    }
}
