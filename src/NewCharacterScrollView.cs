/*
 * Rebuilds a list of stat rows from the current role play's stats: old rows are queued for freeing
 * and forgotten, then a row scene is instanced per stat and given that stat's name and id. The
 * static instance is set when the node is ready.
 */
using System.Collections.Generic;
using Godot;

public partial class NewCharacterScrollView : Node
{
    [Export] private Godot.Node scrollViewContentStat;
    public List<Godot.Node> playerStat = new List<Godot.Node>();
    public static NewCharacterScrollView instance;

    public override void _Ready()
    {
        GD.Print("HHHHEEEELLLOOOO");
        instance = this;
    }

    /// <summary>
    /// Builds one stat row per entry in StatDictionnary, in dictionary order.
    /// </summary>
    public void CreationStatList()
    {
        GD.Print("creation Character list appeller");
        // QueueFree frees rows at frame end; clearing the list keeps it holding only the rows
        // built below, so repeated calls don't pile up rows.
        foreach (Node row in playerStat) row.QueueFree();
        playerStat.Clear();
        foreach (KeyValuePair<string, StatData> curStat in RolePlayManager.currentRolePlay.StatDictionnary)
        {
            PackedScene sceneToLoad = GD.Load<PackedScene>("res://Scenes/LoginScene/ClientHUD/Character/newCharacterStat.tscn");
            Node item = sceneToLoad.Instantiate();
            scrollViewContentStat.AddChild(item);
            playerStat.Add(item);

            NewCharacterStatScrollItem curStatItem = (NewCharacterStatScrollItem)item;
            curStatItem.statName.Text = curStat.Value.Name;
            curStatItem.statId = curStat.Value.Id;
        }
    }


} // public partial class NewCharacterScrollView : Node
