/*
 * Drives the Godot client end to end: each test starts a server process with HostProcess.Server,
 * disposed when the test ends, then logs in or opens the HUD through the Game helpers. Work that
 * crosses the network is awaited with tree.Until, polling a condition on client singletons such as
 * ClientUDP.instance, CharacterStatManager.instance and WarInformationHUD.instance. Results are
 * then read from UI text, from the role-play in RolePlayManager, from server console output or
 * from SQL rows fetched with Game.Sql. A second client, where needed, is another HostProcess
 * driven by typed commands, and JsonRows lets SQL results, which come back as SimpleJSON nodes, be
 * used with LINQ.
 */
using System.Linq;
using Godot;
using Xunit;

// Character creation to battle from a client's side, the server as its own program over a fresh database.
public class ClientTests
{
    /// <summary>
    /// Looks up a HUD stat row by stat id such as 0S1; the cast throws InvalidCastException if that
    /// entry is another kind of item.
    /// </summary>
    private static StatListScrollItem Row(string statId) => (StatListScrollItem)CharacterStatManager.instance.characterStats[statId];
    private static WarInformationHUD Info => WarInformationHUD.instance;

    [Fact]
    public void CharactersCreatedInOneSessionComeBackOnceAndTheCountCheckRefusesFromFour()
    {
        using var server = HostProcess.Server();
        var tree = Game.LogIn("alice", "alice123");
        tree.Until(() => CharacterScrollView.instance.characters.Count == 1);
        var names = new System.Collections.Generic.List<string> { "Aldric" };
        // Corwin gets a blank strength and a non-numeric agility, Dara plain numbers, and Edda a
        // name with a double quote and a backslash, which has to come back from the server
        // unchanged for the wait below to end.
        foreach (var (name, strength, agility) in new[] { ("Corwin", "", "abc"), ("Dara", "2", "3"), ("Edda \"the\" Bold\\", "1", "1") })
        {
            ClientUDP.instance.OnClickCreateNewCharacter();
            Assert.True(((CanvasItem)ClientUDP.instance.CreationForm).Visible);
            var rows = NewCharacterScrollView.instance.playerStat.Cast<NewCharacterStatScrollItem>().ToList();
            Assert.Equal(new[] { "Strength", "Agility" }, rows.Select(r => r.statName.Text));
            ClientUDP.instance.gameCharacterName.Text = name;
            rows[0].statNumber.Text = strength;
            rows[1].statNumber.Text = agility;
            ClientUDP.instance.OnClickValidateCreateNewCharacter();
            names.Add(name);
            // The listed names are sorted before the comparison, so this matches only because
            // names are appended in alphabetical order: Aldric, Corwin, Dara, Edda. The count of
            // listGameCharactersData is checked as well, so both the UI list and the data list
            // have caught up.
            tree.Until(() => CharacterScrollView.instance.characters.Cast<CharacterScrollItem>().Select(c => c.NameText.Text).OrderBy(n => n).SequenceEqual(names)
                && ClientUDP.instance.listGameCharactersData.Count == names.Count);
            Assert.True(((CanvasItem)ClientUDP.instance.CharacterList).Visible);
        }
        // statId holds the number without its prefix, so 1 and 2 are the stats the client knows as
        // 0S1 and 0S2.
        var stats = Game.Sql("SELECT g.name, s.statId, s.base FROM PlayerStats s JOIN GameCharacters g ON g.id = s.gameCharacterId WHERE g.name IN ('Corwin', 'Dara') ORDER BY g.name, s.statId;");
        // Corwin's blank and non-numeric entries are both stored as base 0, while Dara's 2 and 3
        // are stored as typed; each row is flattened to name, stat id and base.
        Assert.Equal(new[] { "Corwin 1 0", "Corwin 2 0", "Dara 1 2", "Dara 2 3" }, stats.Linq().Select(r => $"{(string)r["name"]} {r["statId"].AsInt} {r["base"].AsInt}"));

        // The seeded character plus the three created makes four, and with four the create click
        // leaves the form hidden.
        ClientUDP.instance.OnClickCreateNewCharacter();   // a fifth character
        Assert.False(((CanvasItem)ClientUDP.instance.CreationForm).Visible);
    }

    [Fact]
    public void HudShowsStatsStuffAndTheWarField()
    {
        using var server = HostProcess.Server();
        Game.OpenHud("alice", "alice123");
        // Keys are compared in order, not as a set.
        Assert.Equal(new[] { "0S1", "0S2" }, CharacterStatManager.instance.characterStats.Keys);
        // Strength shows six stars, one per point of base, as the edit to 9 in the next test shows
        // nine; its sub-stat MGT totals 1.
        Assert.Equal(("Strength", "★★★★★★", "0", "MGT", "1"), (Row("0S1").statName.Text, Row("0S1").statStar.Text, Row("0S1").accTotal.Text, Row("0S1").subStatName.Text, Row("0S1").subStatTotal.Text));
        Assert.Equal(("Agility", "0", "DDG", "3"), (Row("0S2").statName.Text, Row("0S2").accTotal.Text, Row("0S2").subStatName.Text, Row("0S2").subStatTotal.Text));
        // The stuff list holds the two stats followed by the two sub-stats.
        Assert.Equal(new[] { "0S1", "0S2", "SB5", "SB6" }, CharacterStatManager.instance.stuffStats.Keys);
        var warField = (WarFieldScrollItem)WarFieldHUD.instance.warFields.Single().GetNode("Script");
        Assert.Equal("Northern Pass", warField.NameZone.Text);
        // The repartition panel starts hidden, but its node is already filled: two items on the
        // right and one on the left.
        Assert.False(((CanvasItem)warField.warCharacterRepartition).Visible);
        var repartition = (WarCharacterRepartition)warField.warCharacterRepartition.GetNode("Script");
        Assert.Equal((2, 1), (repartition.scrollViewRight.GetChildCount(), repartition.scrollViewLeft.GetChildCount()));
    }

    [Fact]
    public void StatAndStuffEditsRunTheRulesAndRefreshTheRows()
    {
        using var server = HostProcess.Server();
        Game.OpenHud("alice", "alice123");
        var character = ClientUDP.instance.currentGameCharacter;
        // Each edit sets the field's text and then calls the change handler with that same text.
        Row("0S1").statBase.Text = "9";
        Row("0S1").OnChangeStatBase("9");
        Assert.Equal(new string('★', 9), Row("0S1").statStar.Text);
        // Base 9 gives bar 0B3 two whole steps of 4, against one step at the seeded 6.
        Assert.Equal(2, character.BarDictionnary["0B3"].MaxModifiers);
        Row("0S2").statBase.Text = "6";
        Row("0S2").OnChangeStatBase("6");
        // Agility at 6 drives the dodge sub-stat to 10 through the rule curve; a non-numeric base
        // then brings it to -8.
        Assert.Equal("10", Row("0S2").subStatTotal.Text);
        Row("0S2").statBase.Text = "x";
        Row("0S2").OnChangeStatBase("x");
        Assert.Equal("-8", Row("0S2").subStatTotal.Text);

        var stuff = CharacterStatManager.instance.stuffStats;
        ((StuffStatScrollItem)stuff["0S1"]).OnChangeStatStuffBonus("2");
        // The stuff bonus on 0S1 lands in accTotal, not in the base.
        Assert.Equal("2", Row("0S1").accTotal.Text);
        ((StuffStatScrollItem)stuff["SB5"]).OnChangeStatStuffBonus("4");
        // SB5 is linked to strength, so its stuff bonus shows in strength's row: 1 plus 4 gives 5,
        // and the following -4 brings it back to 1.
        Assert.Equal("5", Row("0S1").subStatTotal.Text);
        ((StuffStatScrollItem)stuff["SB5"]).OnChangeStatStuffBonus("-4");
        Assert.Equal("1", Row("0S1").subStatTotal.Text);
    }

    [Fact]
    public void SaveReachesTheDatabaseAndTheServer()
    {
        using var server = HostProcess.Server();
        var tree = Game.OpenHud("alice", "alice123");
        Row("0S1").statBase.Text = "9";
        Row("0S1").OnChangeStatBase("9");
        ((StuffStatScrollItem)CharacterStatManager.instance.stuffStats["SB6"]).OnChangeStatStuffBonus("4");
        // OnClickSave sends the edits; the server prints the new star count, which is awaited
        // first from its console output.
        CharacterStatManager.instance.OnClickSave();
        server.WaitFor("star equal to : 9");
        // Once this row shows 4, the earlier writes are in place, so the reads below need no
        // waiting.
        tree.Until(() => Game.Sql("SELECT stuff FROM PlayerSubStat WHERE gameCharacterId = 1 AND statId = 6;")[0]["stuff"].AsInt == 4);   // the last statement
        Assert.Equal(9, Game.Sql("SELECT base FROM PlayerStats WHERE gameCharacterId = 1 AND statId = 1;")[0]["base"].AsInt);
        // The modifier row named rule10S2 keeps SB6 as its source.
        Assert.Equal("SB6", (string)Game.Sql("SELECT sourceId FROM GameCharactersModifier WHERE statModifierName = 'rule10S2';")[0]["sourceId"]);
    }

    [Fact]
    public void WarInformationZonesShowGeneralLieutenantAndUnit()
    {
        using var server = HostProcess.Server();
        Game.OpenHud("alice", "alice123");
        var warField = (WarFieldScrollItem)WarFieldHUD.instance.warFields.Single().GetNode("Script");
        // Opening the repartition makes its panel visible; ChooseGeneral then fills the general
        // zone of the WarInformationHUD singleton.
        warField.WarCharacterRepartitionInfo();
        Assert.True(((CanvasItem)warField.warCharacterRepartition).Visible);
        var repartition = (WarCharacterRepartition)warField.warCharacterRepartition.GetNode("Script");

        repartition.ChooseGeneral("right");
        Assert.True(((CanvasItem)Info.generalZone).Visible);
        // With no general yet, the zone shows the placeholder name Empty and the plain character
        // picture.
        Assert.Equal(("Empty", "res://Scenes/GameHUD/WarField/HUD/character.png"), (Info.selectedGeneralName.Text, Info.selectedGeneralRect.Texture.ResourcePath));
        var rows = Info.ScrollViewBattalionArmy.GetChildren().Select(r => r.GetNode<ArmyBattalionItem>("Script")).ToList();
        // Each battalion row pairs a right-army name with a left-army one; the second row has
        // nothing on the left and shows empty.
        Assert.Equal(new[] { "Vanguard/Raiders", "Rearguard/empty" }, rows.Select(r => r.rightArmyName.Text + "/" + r.leftArmyName.Text));

        ((LieutenantWarFieldRepartitionItem)repartition.scrollViewRight.GetChildren()[0].GetNode("Script")).lieutenantButton.EmitPressed();
        // The zones replace one another: the lieutenant press shows the lieutenant zone and hides
        // the general zone.
        Assert.True(((CanvasItem)Info.lieutenantZone).Visible);
        Assert.False(((CanvasItem)Info.generalZone).Visible);
        Assert.Equal(("Brena", "res://Scenes/GameHUD/WarField/HUD/characterFull.png"), (Info.selectedLieutenantName.Text, Info.selectedLieutenantRect.Texture.ResourcePath));
        // The battalion rows are read again for the lieutenant's view; pressing the first row's
        // left lieutenant then shows Empty as the name.
        rows = Info.ScrollViewBattalionArmy.GetChildren().Select(r => r.GetNode<ArmyBattalionItem>("Script")).ToList();
        rows[0].leftArmyLieutenantButton.EmitPressed();
        Assert.Equal("Empty", Info.selectedLieutenantName.Text);

        // Picks the second unit of the first row's left army, a Shieldwall of 6 described as
        // Redirect; left-army units tint the button red, while right-army ones tint it blue, as
        // the archer below shows.
        rows[0].scrollViewLeftArmy.GetChildren()[1].GetNode<UnitWarArmyItem>("Script").unitButton.EmitPressed();
        Assert.True(((CanvasItem)Info.unitZone).Visible);
        Assert.Equal(("Shieldwall", "x6", "Redirect", "Power : 6 Life : 12"), (Info.selectedUnitName.Text, Info.selectedUnitQuantity.Text, Info.selectedUnitDescription.Text, Info.selectedUnitStat.Text));
        Assert.Equal("res://Scenes/GameHUD/WarField/HUD/unitPrefab/guard.png", Info.selectedUnitRect.Texture.ResourcePath);
        Assert.Equal(new Color("#ff0b1e"), Info.selectedUnitButton.SelfModulate);
        rows[0].scrollViewRightArmy.GetChildren()[0].GetNode<UnitWarArmyItem>("Script").unitButton.EmitPressed();
        Assert.Equal(("Archer", "Initiativ"), (Info.selectedUnitName.Text, Info.selectedUnitDescription.Text));
        Assert.Equal(new Color("#5e8fb4"), Info.selectedUnitButton.SelfModulate);
    }

    [Fact]
    public void NewGeneralReachesEveryClientAndATakenSlotIsRefused()
    {
        using var server = HostProcess.Server();
        using var bob = new HostProcess();
        // Bob's client is a separate process controlled by text commands: set writes a field, call
        // invokes a method, and get prints a value that WaitFor then looks for in its output.
        foreach (var line in new[] { "set ClientUDP.login.Text bob", "set ClientUDP.password.Text bob123", "call ClientUDP.OnClientButtonPressed" }) bob.Type(line);
        bob.WaitFor("Add one character");
        bob.Type("call CharacterScrollItem.OnConnectPressed");
        bob.Type("call WarCharacterRepartition.ChooseGeneral right");
        bob.Type("get WarInformationHUD.selectedGeneralName.Text");
        // Bob first sees the right general as Empty, so the later read proves that the change was
        // pushed to him.
        bob.WaitFor("selectedGeneralName.Text = Empty");

        var tree = Game.OpenHud("alice", "alice123");
        var repartition = (WarCharacterRepartition)WarFieldHUD.instance.warFields.Single().GetNode<WarFieldScrollItem>("Script").warCharacterRepartition.GetNode("Script");
        repartition.ChooseGeneral("right");
        Info.selectedCurrentActionGeneral.Text = "Attack";
        // Alice makes Aldric the general with the Attack action; the HUD name changes only after
        // the round trip to the server, hence the wait.
        Info.ChooseBattleActionGeneral();
        tree.Until(() => Info.selectedGeneralName.Text == "Aldric");
        Assert.Equal("Attack", RolePlayManager.currentRolePlay.WarCharacterDictionnary["0G1"].CurrentAction);
        bob.Type("get WarInformationHUD.selectedGeneralName.Text");
        bob.WaitFor("selectedGeneralName.Text = Aldric");

        Info.selectedCurrentActionGeneral.Text = "Defend";
        // A second assignment to the filled slot is refused, and the refusal shows only as a
        // printed message.
        Assert.Contains("Already Somoene", Game.CaptureOutput(Info.ChooseBattleActionGeneral));

        // Logging in again as bob in this process reloads the role-play, and army 1 now names 0G1
        // as its general.
        tree = Game.LogIn("bob", "bob123");   // the role-play, new war character included, still reaches a client
        tree.Until(() => CharacterScrollView.instance.characters.Count == 1);
        Assert.Equal("0G1", RolePlayManager.currentRolePlay.ArmyDictionnary["1"].IdGeneral);
    }

    [Fact]
    public void BattleRefreshesTheOpenUnitPanel()
    {
        using var server = HostProcess.Server();
        var tree = Game.OpenHud("alice", "alice123");
        var repartition = (WarCharacterRepartition)WarFieldHUD.instance.warFields.Single().GetNode<WarFieldScrollItem>("Script").warCharacterRepartition.GetNode("Script");
        repartition.ChooseGeneral("right");
        // Opens the first right-army unit of the first battalion, a stack of 10.
        Info.ScrollViewBattalionArmy.GetChildren()[0].GetNode<ArmyBattalionItem>("Script").scrollViewRightArmy.GetChildren()[0].GetNode<UnitWarArmyItem>("Script").unitButton.EmitPressed();
        Assert.Equal("x10", Info.selectedUnitQuantity.Text);
        Info.ButtonStartBattle();
        // The battle rewrites the open unit panel in place: the wait ends when the quantity reads
        // x9, and power and life are then checked from that same refresh.
        tree.Until(() => Info.selectedUnitQuantity.Text == "x9");
        Assert.Equal("Power : 9 Life : 9", Info.selectedUnitStat.Text);
        // Unit 5, elsewhere in the armies, ends the battle with 5.
        Assert.Equal(5, RolePlayManager.currentRolePlay.UnitDictionnary["5"].Quantity);
    }
}

/// <summary>
/// Enumerating a SimpleJSON array yields pairs with empty keys, and enumerating an object yields
/// its key-value pairs, so Linq keeps only the nodes, giving each SQL row in order.
/// </summary>
static class JsonRows
{
    public static System.Collections.Generic.IEnumerable<SimpleJSON.JSONNode> Linq(this SimpleJSON.JSONNode array) => array.Select(p => p.Value);
}
