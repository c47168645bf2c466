// host/: the start, doing the Godot engine's part and no more. It registers how each scene that
// the game loads by res:// path is built (the real classes, their [Export] members filled by
// controls of their declared types), builds the main scene under /root and runs the stand-in
// engine's frame loop with the program's arguments (--server starts the server).
using System;
using System.Linq;
using System.Reflection;
using Godot;

public static class Program
{
    public static void Main(string[] args) => Scenes.Start(args).Run();
}

public static class Scenes
{
    public static SceneTree Start(string[] args)
    {
        PackedScene.Register("res://Scenes/LoginScene/ClientHUD/Character/character_scroll_item.tscn", () => Build(new CharacterScrollItem()));
        PackedScene.Register("res://Scenes/LoginScene/ClientHUD/Character/newCharacterStat.tscn", () => Build(new NewCharacterStatScrollItem()));
        PackedScene.Register("res://Client/HUD/MainScenes/HUD.tscn", () => Holder("HUD", new CharacterStatManager(), new WarFieldHUD(), new WarInformationHUD(), new ForgemagieHUD(), new EstateEditor()));
        PackedScene.Register("res://Scenes/GameHUD/CharacterStat/StatListScrollVIew/statList.tscn", () => WithScript(new StatListScrollItem()));
        PackedScene.Register("res://Scenes/GameHUD/CharacterStat/Stuff/stuffStat.tscn", () => WithScript(new StuffStatScrollItem()));
        PackedScene.Register("res://Scenes/GameHUD/WarField/HUD/war_field_item.tscn", () => WithScript(new WarFieldScrollItem()));
        PackedScene.Register("res://Scenes/GameHUD/WarField/HUD/war_character_repartition.tscn", () => WithScript(new WarCharacterRepartition()));
        PackedScene.Register("res://Scenes/GameHUD/WarField/HUD/lieutenant_Button.tscn", () => WithScript(new LieutenantWarFieldRepartitionItem()));
        PackedScene.Register("res://Scenes/GameHUD/WarField/HUD/BattalionPrefab/army_battalion.tscn", () => WithScript(new ArmyBattalionItem()));
        PackedScene.Register("res://Scenes/GameHUD/WarField/HUD/unitPrefab/unitWarArmy.tscn", () => WithScript(new UnitWarArmyItem()));

        var tree = new SceneTree(args);
        var main = new Control { Name = "Main" };
        var networkManager = new NetworkManager { mainNode = main };
        var clientUDP = Build(new ClientUDP());
        ((CanvasItem)clientUDP.CharacterList).Visible = false;
        ((CanvasItem)clientUDP.CreationForm).Visible = false;
        foreach (var node in new Node[] { Build(networkManager), new DataConnector(), new RolePlayManager(), new ServerUDP(), clientUDP,
                     Build(new CharacterScrollView()), Build(new NewCharacterScrollView()), new WarFieldBattleManager(), new ServerTCP(), new ClientTCP() })
            main.AddChild(node);
        tree.Root.AddChild(main);
        return tree;
    }

    private static Node Holder(string name, params Node[] scripts)
    {
        var root = new Control { Name = name };
        foreach (var script in scripts) root.AddChild(Build(script));
        return root;
    }

    // A scene whose root is a plain control and whose script sits in a child named "Script".
    private static Node WithScript(Node script)
    {
        script.Name = "Script";
        var root = new Control { Name = script.GetType().Name };
        root.AddChild(Build(script));
        return root;
    }

    // Fills each [Export] member that is still empty with a new node of its declared type (a
    // plain Node or CanvasItem gets a Control), added under the script; a TileMap gets the TileSet.
    private static T Build<T>(T script) where T : Node
    {
        TileSet tileSet = null;
        foreach (var member in script.GetType().GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                     .Where(m => m.GetCustomAttribute<ExportAttribute>() != null))
        {
            var type = member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType;
            object current = member is FieldInfo cf ? cf.GetValue(script) : ((PropertyInfo)member).GetValue(script);
            if (current != null || !(typeof(Node).IsAssignableFrom(type) || type == typeof(TileSet))) continue;
            object value = type == typeof(TileSet) ? tileSet = new TileSet()
                : type == typeof(Node) || type == typeof(CanvasItem) ? new Control() : Activator.CreateInstance(type);
            if (value is Node node)
            {
                node.Name = member.Name;
                script.AddChild(node);
            }
            if (value is TileMap tileMap) tileMap.TileSet = tileSet;
            if (member is FieldInfo field) field.SetValue(script, value);
            else ((PropertyInfo)member).SetValue(script, value);
        }
        return script;
    }
}
