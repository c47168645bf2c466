/*
 * Test helpers: Game starts the scene tree from the repository root, runs frames until a condition
 * holds, sends SQL over HTTP to readSQL.php and captures console output. HostProcess runs the host
 * as its own dotnet process and watches its standard output for expected text. Seed builds a
 * role-play and a character in memory, without the database. Test parallelization is turned off
 * because the current directory, Console.Out, the database and the game's static instances are
 * shared by the whole run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Godot;
using SimpleJSON;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as host/ does, from the repository root (config.txt, the res root).
public static class Game
{
    /// <summary>
    /// Found once, the first time Game is used, and reused by every helper and by HostProcess.
    /// </summary>
    public static readonly string Root = FindRoot();

    private static string FindRoot()
    {
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "config.txt"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }

    public static SceneTree Start(params string[] args)
    {
        // The current directory is process-wide, so each Start changes it for all code in the run.
        Directory.SetCurrentDirectory(Root);
        var tree = Scenes.Start(args);
        tree.Frame();
        return tree;
    }

    /// <summary>
    /// RunUntil gives false when the time runs out, and the assertion then fails the test with
    /// "timed out"; the default wait is 20 seconds.
    /// </summary>
    public static void Until(this SceneTree tree, Func<bool> condition, double seconds = 20) =>
        Assert.True(tree.RunUntil(condition, seconds), "timed out");

    public static Node AddHud(SceneTree tree)
    {
        // The HUD scene is not part of the started tree, so it is loaded and added under the root.
        var hud = GD.Load<PackedScene>("res://Client/HUD/MainScenes/HUD.tscn").Instantiate();
        tree.Root.AddChild(hud);
        return hud;
    }

    // A client that typed its login and password and pressed the log-in button.
    public static SceneTree LogIn(string login, string password)
    {
        var tree = Start();
        ClientUDP.instance.login.Text = login;
        ClientUDP.instance.password.Text = password;
        // The button handler is called directly, so no click or extra frame is needed.
        ClientUDP.instance.OnClientButtonPressed();
        return tree;
    }

    public static SceneTree OpenHud(string login, string password)
    {
        var tree = LogIn(login, password);
        // The first character is only connected once both the character list and the role-play
        // data have arrived.
        tree.Until(() => CharacterScrollView.instance.characters.Count > 0 && RolePlayManager.instance.RolePlayDataLoaded);
        ((CharacterScrollItem)CharacterScrollView.instance.characters[0]).OnConnectPressed();
        tree.Until(() => WarFieldHUD.instance != null && WarFieldHUD.instance.warFields.Count > 0);
        return tree;
    }

    // Runs SQL through the API stand-in's readSQL.php, as the game does, and gives its rows.
    public static JSONNode Sql(string sql)
    {
        // config.txt is parsed as JSON on every call, so edits to it apply to the next query.
        var config = JSON.Parse(File.ReadAllText(Path.Combine(Root, "config.txt")));
        using var client = new System.Net.Http.HttpClient();
        var form = new System.Net.Http.FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["requeteSQL"] = sql, ["servername"] = config["mySQLserver"], ["username"] = config["username"],
            ["password"] = config["password"], ["dbname"] = config["dbname"],
        });
        // The URL is put together from the http, api and path keys, and .Result blocks until the
        // reply arrives.
        var response = client.PostAsync($"{(string)config["http"]}://{(string)config["api"]}/{(string)config["path"]}/readSQL.php", form).Result;
        return JSON.Parse(response.Content.ReadAsStringAsync().Result);
    }

    /// <summary>
    /// Schema and seed go as one SQL string in one request, schema first, so the seed rows fill
    /// freshly built tables.
    /// </summary>
    public static void ResetDatabase() =>
        Sql(File.ReadAllText(Path.Combine(Root, "db/schema.sql")) + File.ReadAllText(Path.Combine(Root, "db/seed.sql")));

    public static string CaptureOutput(Action action)
    {
        var previous = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        // Console.Out is restored even when the action throws; the captured text is then lost with
        // the exception.
        try { action(); }
        finally { Console.SetOut(previous); }
        return output.ToString();
    }
}

// A host program of its own (the server, or a client fed console commands), over a fresh database.
public sealed class HostProcess : IDisposable
{
    private readonly Process process;
    private readonly StringBuilder output = new StringBuilder();

    public HostProcess(params string[] args)
    {
        // The host build path mirrors the test build path: tests/bin/Debug/X/ maps to
        // host/bin/Debug/X/host.dll.
        var hostDll = Path.Combine(Game.Root, "host", Path.GetRelativePath(Path.Combine(Game.Root, "tests"), AppContext.BaseDirectory), "host.dll");
        // Standard input is redirected so Type can send console commands, and the root working
        // directory lets the host find config.txt.
        var info = new ProcessStartInfo("dotnet") { WorkingDirectory = Game.Root, RedirectStandardInput = true, RedirectStandardOutput = true };
        info.ArgumentList.Add(hostDll);
        foreach (var arg in args) info.ArgumentList.Add(arg);
        process = Process.Start(info);
        // Lines arrive on another thread, hence the lock; the handler is attached before reading
        // begins, so no line is missed.
        process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
    }

    public static HostProcess Server()
    {
        Game.ResetDatabase();
        var server = new HostProcess("--server");
        // If loading fails or times out, the process is killed before the exception goes on, so it
        // does not outlive the test.
        try { server.WaitFor("SERVEUR LOADED"); }
        catch { server.Dispose(); throw; }
        return server;
    }

    /// <summary>
    /// Takes a snapshot under the same lock the reader thread uses.
    /// </summary>
    public string Output { get { lock (output) return output.ToString(); } }

    public void Type(string line) => process.StandardInput.WriteLine(line);

    /// <summary>
    /// Checks every 20 milliseconds and runs a frame of the current tree, if any, so an in-process
    /// client keeps working while the host is awaited; on timeout the message carries the whole
    /// output.
    /// </summary>
    public void WaitFor(string text, double seconds = 30)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!Output.Contains(text))
        {
            Assert.True(DateTime.Now < end, "timed out waiting for \"" + text + "\" in:\n" + Output);
            SceneTree.Current?.Frame();
            System.Threading.Thread.Sleep(20);
        }
    }

    public void Dispose()
    {
        // Kills the whole process tree and waits for the exit, so the host is gone before Dispose
        // returns.
        process.Kill(true);
        process.WaitForExit();
    }
}

// The role-play as the seed holds it, built in memory: stats and their rules, and the war field.
public static class Seed
{
    /// <summary>
    /// Single quotes become double quotes so JSON can be written inside C# strings; any apostrophe
    /// in the text is turned into a quote as well.
    /// </summary>
    public static JSONObject Json(string text) => JSON.Parse(text.Replace("'", "\"")).AsObject;

    /// <summary>
    /// Strength links to SB5 and carries two statModifiers, one aimed at bar 0B3 with step 4 and
    /// one at stat 0S2 with step 2; Agility links to SB6 and carries a dodge statRule that names
    /// SB6.
    /// </summary>
    public static RolePlayData RolePlay()
    {
        var rp = new RolePlayData
        {
            Id = "RP1", Name = "Demo", Rule = Json("{}"),
            StatDictionnary = new Dictionary<string, StatData>
            {
                ["0S1"] = new StatData { Id = "0S1", Name = "Strength", Color = "c0392b",
                    OtherInfo = Json("{'substatLink': 'SB5', 'statModifiers': {'HPPLUS': {'statId': '0B3', 'step': 4, 'value': 1}, 'AIM': {'statId': '0S2', 'step': 2, 'value': 1}}}") },
                ["0S2"] = new StatData { Id = "0S2", Name = "Agility", Color = "27ae60",
                    OtherInfo = Json("{'substatLink': 'SB6', 'statRule': {'dodge': {'rule1': 'SB6'}}}") },
            },
            BarDictionnary = new Dictionary<string, BarData> { ["0B3"] = new BarData { Id = "0B3", Name = "Life", OtherInfo = Json("{}") } },
            SubStatDictionnary = new Dictionary<string, SubStatData>
            {
                ["SB5"] = new SubStatData { Id = "SB5", Name = "Might", Abr = "MGT", OtherInfo = Json("{}") },
                ["SB6"] = new SubStatData { Id = "SB6", Name = "Dodge", Abr = "DDG", OtherInfo = Json("{}") },
            },
            SpecialStatDictionnary = new Dictionary<string, SpecialStatData>(),
            EstateDictionnary = new Dictionary<string, EstateData>(),
            UnitDataDictionnary = new Dictionary<string, UnitData>
            {
                ["1"] = new UnitData { Id = "1", Name = "Archer", BasePower = 5, BaseLife = 10, GeneralInfo = Json("{'KeyWord': ['Initiativ']}") },
                ["2"] = new UnitData { Id = "2", Name = "Guard", BasePower = 4, BaseLife = 12, GeneralInfo = Json("{'KeyWord': ['Redirect']}") },
                ["3"] = new UnitData { Id = "3", Name = "Soldier", BasePower = 3, BaseLife = 8, GeneralInfo = Json("{}") },
            },
            UnitDictionnary = new Dictionary<string, Unit>(),
            BattalionDictionnary = new Dictionary<string, Battalion>(),
            ArmyDictionnary = new Dictionary<string, Army>(),
            WarCharacterDictionnary = new Dictionary<string, WarCharacter>(),
        };
        // Writes into rp.UnitDictionnary under the given id, so reusing an id replaces the earlier
        // unit.
        void AddUnit(string id, string data, float power, float life, int quantity) =>
            rp.UnitDictionnary[id] = new Unit { Id = id, IdUnitData = data, Power = power, Life = life, Quantity = quantity, SpecificInfo = Json("{}") };
        AddUnit("1", "1", 10, 10, 10);
        AddUnit("2", "2", 6, 12, 5);
        // Units 3 and 4 share unit data 3 but differ in power and quantity.
        AddUnit("3", "3", 5.4f, 8, 8);
        AddUnit("4", "3", 6.6f, 8, 12);
        AddUnit("5", "2", 6.4f, 12, 6);
        // Each battalion is named "B" plus its id, for example "B3".
        void AddBattalion(string id, params string[] units) =>
            rp.BattalionDictionnary[id] = new Battalion { Id = id, Name = "B" + id, ListOfUnitsPerId = new List<string>(units) };
        AddBattalion("1", "1", "2");
        AddBattalion("2", "3");
        AddBattalion("3", "4", "5");
        // Blue holds battalions 1 and 2, so units 1, 2 and 3; Red holds battalion 3, so units 4
        // and 5.
        rp.ArmyDictionnary["1"] = new Army { Id = "1", Name = "Blue", ListOfBattalionPerId = new List<string> { "1", "2" } };
        rp.ArmyDictionnary["2"] = new Army { Id = "2", Name = "Red", ListOfBattalionPerId = new List<string> { "3" } };
        return rp;
    }

    /// <summary>
    /// Aldric has Strength 6, Agility 3, a full Life bar of 20 and Luck 2, and his Dodge base is
    /// left at its default.
    /// </summary>
    public static GameCharacterData Character()
    {
        return new GameCharacterData
        {
            Id = "0G1", Name = "Aldric", Money = 100, Level = 1,
            StatDictionnary = new Dictionary<string, PlayerStats> { ["0S1"] = new PlayerStats { Id = "0S1", Base = 6 }, ["0S2"] = new PlayerStats { Id = "0S2", Base = 3 } },
            BarDictionnary = new Dictionary<string, PlayerBar> { ["0B3"] = new PlayerBar { Id = "0B3", CurrentValue = 20, MaxBase = 20 } },
            SubStatDictionnary = new Dictionary<string, PlayerSubStat> { ["SB5"] = new PlayerSubStat { Id = "SB5", Base = 1 }, ["SB6"] = new PlayerSubStat { Id = "SB6" } },
            SpecialStatDictionnary = new Dictionary<string, PlayerSpecialStat> { ["ST7"] = new PlayerSpecialStat { Id = "ST7", Base = 2 } },
            PropertyDictionnary = new Dictionary<string, EstateData>(),
        };
    }
}
