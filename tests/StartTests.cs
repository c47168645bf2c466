/*
 * Starts the game in-process through the Game helpers and checks four start paths: a server
 * loading war fields and characters from a freshly seeded database, a client logging in against a
 * separate server process, the estate editor painting and clearing tiles from clicks, and the TCP
 * server and client buttons. Each test builds its own scene tree, and assertions wait with Until
 * while frames run, because loading and networking finish over several frames.
 */
using System.Linq;
using Godot;
using Xunit;

// The start as host/ builds it: the server, log-in, the estate editor and TCP.
public class StartTests
{
    [Fact]
    public void ServerLoadsWarFieldsAndCharacters()
    {
        Game.ResetDatabase();   // and the rows a save of Aldric leaves: the rule bonus in Dodge, and a modifier of Luck
        // Character 1's Dodge base is set to 3 to match the modifier rows, so the load must keep
        // that base rather than add the rule bonus again.
        Game.Sql("INSERT INTO GameCharactersModifier VALUES ('SB6', 1, 'rule10S2', 'SB6', 3), ('ST7', 1, 'luck', 'ST7', 2); UPDATE PlayerSubStat SET base = 3 WHERE gameCharacterId = 1 AND statId = 6;");
        SceneTree tree = null;
        // Console output is captured only while the tree starts and loads, which is when the
        // "SERVEUR LOADED" line is printed.
        string output = Game.CaptureOutput(() =>
        {
            tree = Game.Start("--server");
            tree.Until(() => ServerUDP.instance.ServerDataLoaded);
        });
        ((ENetMultiplayerPeer)tree.Multiplayer.MultiplayerPeer).Close();
        Assert.Contains("SERVEUR LOADED", output);
        Assert.True(NetworkManager.instance.isServer);
        Assert.Equal("Northern Pass", ServerUDP.instance.WarFieldDictionnary["1"].Name);
        var characters = ServerUDP.instance.GameCharacterDataDictionnary;
        // The keys are sorted before comparing, because a dictionary gives no order.
        Assert.Equal(new[] { "0G1", "0G2" }, characters.Keys.OrderBy(k => k));
        // Stat modifiers are applied after the data load, so totals are read only once every
        // character has its statModifierFinish flag set.
        tree.Until(() => characters.Values.All(c => c.statModifierFinish));
        Assert.Equal(6, characters["0G1"].StatDictionnary["0S1"].Total);
        Assert.Equal(1, characters["0G1"].BarDictionnary["0B3"].MaxModifiers);
        Assert.Equal(3, characters["0G1"].SubStatDictionnary["SB6"].Base);   // the bonus once, not again on top
        Assert.Single(characters["0G1"].SpecialStatDictionnary["ST7"].SpecialStatModifierDictionnary);
        Assert.Contains("1", characters["0G2"].WarFieldDictionnary.Keys);
    }

    [Fact]
    public void LogInRefusesAWrongPasswordAndListsTheCharacters()
    {
        // The server is a separate process over a reset database, and the using declaration kills
        // it when the test ends; the client runs in this test's own tree.
        using var server = HostProcess.Server();
        var tree = Game.LogIn("alice", "wrong");
        bool disconnected = false;
        // No frame has run since the log-in button was pressed, so the handler is in place before
        // a disconnect could be raised.
        tree.Multiplayer.ServerDisconnected += () => disconnected = true;
        tree.Until(() => disconnected);
        Assert.Empty(ClientUDP.instance.listGameCharactersData);
        Assert.True(((CanvasItem)ClientUDP.instance.loginpass).Visible);

        // The second LogIn starts a new tree and a new client against the same server process.
        tree = Game.LogIn("alice", "alice123");
        tree.Until(() => CharacterScrollView.instance.characters.Count == 1);
        Assert.Equal("Aldric", ((CharacterScrollItem)CharacterScrollView.instance.characters[0]).NameText.Text);
        Assert.False(((CanvasItem)ClientUDP.instance.loginpass).Visible);
        Assert.True(((CanvasItem)ClientUDP.instance.CharacterList).Visible);
        Assert.Equal(1, ClientUDP.instance.userIdInDB);
    }

    [Fact]
    public void EstateEditorLaysDirtAndPutsGrassBack()
    {
        var tree = Game.Start();
        Game.AddHud(tree);
        var estate = ((EstateEditor)tree.Root.GetNode("HUD/EstateEditor")).Estate;
        // An empty cell gives -2, so it is not confused with a painted cell whose terrain is -1.
        int Terrain(int x, int y) => estate.GetCellTileData(0, new Vector2I(x, y))?.Terrain ?? -2;
        // Before any click, cells (2, 4) and (4, 4) hold terrain 0 and (3, 4) between them holds
        // -1.
        Assert.Equal((0, 0, -1), (Terrain(2, 4), Terrain(4, 4), Terrain(3, 4)));
        // The atlas tile at (19, 19) is the grass tile that later asserts compare against.
        Assert.Equal(new Vector2I(12, 0), estate.GetCellAtlasCoords(0, new Vector2I(19, 19)));

        // 56 / 16 = 3.5 and 72 / 16 = 4.5, which floor to column 3 and row 4.
        tree.Command("click 56 72 left");    // cell (3, 4) of 16 x 16 tiles
        // The click is only handled once a frame runs.
        tree.Frame();
        Assert.Equal(0, Terrain(3, 4));
        // 40 / 16 = 2.5 floors to column 2, and the right button puts grass back.
        tree.Command("click 40 72 right");   // cell (2, 4)
        tree.Frame();
        Assert.Equal(new Vector2I(12, 0), estate.GetCellAtlasCoords(0, new Vector2I(2, 4)));
        Assert.Equal(-1, Terrain(2, 4));
        Assert.Equal(new Vector2I(0, 0), estate.GetCellAtlasCoords(0, new Vector2I(3, 4)));   // the neighbours stay: dirt
        Assert.Equal(new Vector2I(12, 0), estate.GetCellAtlasCoords(0, new Vector2I(1, 3)));  // and grass
    }

    [Fact]
    public void TcpServerListensAndTheClientConnects()
    {
        var tree = Game.Start();
        string output = Game.CaptureOutput(() =>
        {
            tree.Root.GetNode<ServerTCP>("Main/ServerTCP").OnServerButtonPressed();
            tree.Root.GetNode<ClientTCP>("Main/ClientTCP").OnClientButtonPressed();
            // The second server press tries to listen on a port that is already held, which gives
            // the AlreadyInUse line.
            tree.Root.GetNode<ServerTCP>("Main/ServerTCP").OnServerButtonPressed();
        });
        Assert.Contains("Serveur en attente de connexion sur le port3569", output);
        Assert.Contains("client connecté sur le port :3569", output);
        Assert.Contains("AlreadyInUse", output);
    }
}
