/*
 * Unit tests of the game's rules on data from Seed, with no server: stat bases feeding bars,
 * checks and sub-stats, rule parsing, zipped serialization and JSON conversion, field filling from
 * database rows, battle rounds and damage, the forge roll and the SQL for a new character. Most
 * tests first install a fresh seeded role-play in the static RolePlayManager.currentRolePlay,
 * which is shared by every test. The forge and new-character tests also start the Godot tree.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;
using SimpleJSON;
using Xunit;

// The rules that the game rests on, on in-memory data: no services needed.
public class RuleTests
{
    /// <summary>
    /// Builds a seeded character against a fresh seeded role-play and runs UpdateStatsModifiers on
    /// it, after which base changes on its stats propagate in the tests below.
    /// </summary>
    private static GameCharacterData Enabled()
    {
        RolePlayManager.currentRolePlay = Seed.RolePlay();
        var character = Seed.Character();
        new NetworkManager().UpdateStatsModifiers(character);
        return character;
    }

    [Fact]
    public void BaseChangeMovesBarByWholeStepsAndCheckAndReplacesTheRuleBonus()
    {
        var character = Enabled();
        var strength = character.StatDictionnary["0S1"];
        var agility = character.StatDictionnary["0S2"];
        var dodge = character.SubStatDictionnary["SB6"];
        Assert.Equal(1, character.BarDictionnary["0B3"].MaxModifiers); // 6 / 4 steps
        Assert.Equal(3, agility.ModifiersCheck);                       // 6 / 2 steps
        Assert.Equal(3, dodge.Base);                                   // rule curve at 3

        // 9 gives two whole steps of 4 for the bar and four steps of 2 for the agility check; the
        // bar's MaxTotal becomes 22.
        strength.Base = 9;
        Assert.Equal(2, character.BarDictionnary["0B3"].MaxModifiers);
        Assert.Equal(22, character.BarDictionnary["0B3"].MaxTotal);
        Assert.Equal(4, agility.ModifiersCheck);
        Assert.Equal(4, agility.TotalCheck);

        // The base moves to 5 and then back to 6, each a change; the sub-stat ends at 10 with a
        // single modifier, so the rule bonus was replaced, not added.
        agility.Base = 5;
        agility.Base = 6;
        Assert.Equal(10, dodge.Base);
        Assert.Equal(10, dodge.Total);
        Assert.Equal(10, Assert.Single(dodge.SubStatModifierDictionnary).Value.ModifierNumber);
        Assert.Same(character.SubStatDictionnary["SB5"], strength.playerSubstatHUDLink);

        var luck = character.SpecialStatDictionnary["ST7"];
        // A hand-added modifier on the special stat has to survive the base change below.
        luck.SpecialStatModifierDictionnary["luck"] = new SpecialStatModifier("luck", "ST7", 2);
        luck.Base = 3;
        Assert.Single(luck.SpecialStatModifierDictionnary);   // a new total keeps the modifiers
    }

    [Fact]
    public void RuleAssignedAgainStartsFromTheDefaults()
    {
        var rp = Seed.RolePlay();
        // Each assignment of Rule starts from the defaults: the second drops level 2 and turns
        // critical off, and an empty rule turns check-level accuracy off.
        rp.Rule = Seed.Json("{'accuracy': {'rule': 'checkLevel', 'levelCheck': {'1': 5, '2': 10}, 'dice': 'd20', 'critical': 1}}");
        rp.Rule = Seed.Json("{'accuracy': {'rule': 'checkLevel', 'levelCheck': {'1': 6}, 'dice': 'd6', 'critical': 0}}");
        Assert.Equal(new Dictionary<string, int> { ["1"] = 6 }, rp.checkLevelDictionnary);
        Assert.False(rp.criticalRule);
        rp.Rule = Seed.Json("{}");
        Assert.False(rp.checkLevelAccuracy);
    }

    [Fact]
    public void CharacterSurvivesZippedSerialization()
    {
        var character = Enabled();
        character.WarFieldDictionnary["1"] = new WarField { Id = "1", Name = "Pass", IdRightArmy = "1", IdLeftArmy = "2", OtherInfo = Seed.Json("{'whoCanSee': '*'}") };
        // Serialize zips by default, so the name can't be found in plain text; Deserialize
        // reverses this and restores nested dictionaries, modifiers and raw JSON.
        string zipped = ((ISerializable)character).Serialize();
        Assert.DoesNotContain("Aldric", zipped);

        var copy = (GameCharacterData)ISerializable.Deserialize(zipped);
        Assert.Equal("Aldric", copy.Name);
        Assert.Equal(100, copy.Money);
        Assert.Equal(6, copy.StatDictionnary["0S1"].Base);
        Assert.Equal(3, copy.SubStatDictionnary["SB6"].SubStatModifierDictionnary["rule10S2"].ModifierNumber);
        Assert.Equal("SB6", copy.SubStatDictionnary["SB6"].SubStatModifierDictionnary["rule10S2"].SourceId);
        Assert.True(copy.WarFieldDictionnary["1"].OtherInfo["whoCanSee"] == "*");
        // An ObjectType that names no known type throws SerializationException instead of
        // returning null.
        Assert.Throws<System.Runtime.Serialization.SerializationException>(() =>
            ISerializable.Deserialize("{\"ObjectType\": \"NoSuchType\"}", isZiped: false));

        // Serialize(false) gives plain JSON, which is parsed back to check JSONNodeToObject on an
        // int list, an enum list, a null object and a dictionary whose string keys are parsed to
        // int.
        var values = JSON.Parse(((ISerializable)new ValueLists { Levels = new List<int> { 1, 2 }, Types = new List<StatType> { StatType.Bar } }).Serialize(false));
        Assert.Equal(new List<int> { 1, 2 }, ISerializable.JSONNodeToObject(values["Levels"], typeof(List<int>)));
        Assert.Equal(new List<StatType> { StatType.Bar }, ISerializable.JSONNodeToObject(values["Types"], typeof(List<StatType>)));
        Assert.Null(ISerializable.JSONNodeToObject(values["Unit"], typeof(Unit)));   // saved as null
        Assert.Equal(new Dictionary<int, string> { [3] = "c" }, ISerializable.JSONNodeToObject(JSON.Parse("{\"3\": \"c\"}"), typeof(Dictionary<int, string>)));
    }

    /// <summary>
    /// A minimal ISerializable whose SerializableAttributes names the three properties to write;
    /// Unit is left null.
    /// </summary>
    private class ValueLists : ISerializable
    {
        public List<int> Levels { get; set; }
        public List<StatType> Types { get; set; }
        public Unit Unit { get; set; }
        public List<string> SerializableAttributes => new List<string> { "Levels", "Types", "Unit" };
    }

    [Fact]
    public void FillObjectFieldsPrefixesParsesAndKeepsJson()
    {
        var connector = new DataConnector();
        var stat = new StatData();
        // The numeric id gets its type prefix, 1 becoming 0S1; order arrives as the string "2" and
        // is parsed into Index; the effect object is kept whole as OtherInfo.
        connector.FillObjectFields(stat, JSON.Parse("{\"id\": 1, \"name\": \"Strength\", \"order\": \"2\", \"effect\": {\"substatLink\": \"SB5\"}}").AsObject);
        Assert.Equal("0S1", stat.Id);
        Assert.Equal(2, stat.Index);
        Assert.True(stat.OtherInfo["substatLink"] == "SB5");

        var bar = new PlayerBar();
        // statId "3" becomes the bar id 0B3, and a null baseMax leaves MaxBase at 0.
        connector.FillObjectFields(bar, JSON.Parse("{\"statId\": \"3\", \"currentValue\": 20, \"baseMax\": null}").AsObject);
        Assert.Equal("0B3", bar.Id);
        Assert.Equal(20, bar.CurrentValue);
        Assert.Equal(0, bar.MaxBase);

        // The Table attribute on StatDictionnary carries the query filter, with "[id]" kept as
        // written.
        var where = (TableAttribute)typeof(RolePlayData).GetProperty("StatDictionnary").GetCustomAttributes(typeof(TableAttribute), false)[0];
        Assert.Equal(new Dictionary<string, string> { ["idRolePlay"] = "[id]", ["statType"] = "Stat" }, where.parameters);
    }

    [Fact]
    public void TwoRoundBattleWithInitiativeAndRedirect()
    {
        RolePlayManager.currentRolePlay = Seed.RolePlay();
        ServerUDP.instance = new ServerUDP();
        var manager = new WarFieldBattleManager();
        manager.StartBattle(new WarField { Id = "1", IdRightArmy = "1", IdLeftArmy = "2" });

        var units = RolePlayManager.currentRolePlay.UnitDictionnary;
        // After the battle, the five seeded units hold these quantities and lives, in dictionary
        // order.
        Assert.Equal(new[] { 9, 5, 6, 9, 5 }, units.Values.Select(u => u.Quantity));
        Assert.Equal(new float[] { 9, 0, 1, 2, 3 }, units.Values.Select(u => u.Life));
        Assert.Equal(5 * 1.9f, units["1"].Power);
    }

    [Fact]
    public void RedirectFollowsTheUnitsPlaceInItsBattalionAndEndsWithItsDeath()
    {
        RolePlayManager.currentRolePlay = Seed.RolePlay();
        var units = RolePlayManager.currentRolePlay.UnitDictionnary;
        foreach (var id in new[] { "h1", "h2", "h3", "h4", "s" }) units[id] = new Unit { Id = id, IdUnitData = "3", Life = 8, Quantity = 10, Power = 6 };
        units["g"] = new Unit { Id = "g", IdUnitData = "2", Life = 12, Quantity = 1, Power = 4.4f };
        new WarFieldBattleManager().StartRoundBattalion(new Battalion { ListOfUnitsPerId = new List<string> { "h1", "h2", "h3", "h4" } },
            new Battalion { ListOfUnitsPerId = new List<string> { "g", "s" } });
        Assert.Equal(0, units["g"].Quantity);   // hit in zone 0, through its redirect in zone 1, killed in zone 2 (wrapped to it)
        Assert.Equal((10, 2f), (units["s"].Quantity, units["s"].Life));   // zone 3 skips the dead guard: the soldier takes the hit
    }

    [Fact]
    public void AttackOverflowKillsWholeUnitsAndClampsAtZero()
    {
        RolePlayManager.currentRolePlay = Seed.RolePlay();
        var guard = RolePlayManager.currentRolePlay.UnitDictionnary["2"];
        // The guard starts at five units of 12 life, as 30 damage leaves three.
        new WarFieldBattleManager().AttackTarget(30, guard);   // 12 kills the front unit, 12 the next, 6 wounds the third
        Assert.Equal((3, 6f), (guard.Quantity, guard.Life));
        new WarFieldBattleManager().AttackTarget(9, guard);    // 6 kills the wounded one, 3 wounds the next
        Assert.Equal((2, 9f), (guard.Quantity, guard.Life));
        // Damage far beyond the stack stops at zero units, and with none left the attack value is
        // 0.
        new WarFieldBattleManager().AttackTarget(1000, guard);
        Assert.Equal(0, guard.Quantity);
        Assert.Equal(0, guard.GetAttaque());
    }

    [Fact]
    public void ForgeRollKeptUnderMaximumAndResetOver()
    {
        var tree = Game.Start();
        Game.AddHud(tree);
        var forge = (ForgemagieHUD)tree.Root.GetNode("HUD/ForgemagieHUD");
        forge.TextEditMaxLevel.Text = "100";
        forge.OptionButtonEpiquePreci.Text = "Strenght";
        // Epic on Strenght adds two new stats at 1 each and rolls the level, leaving the maximum
        // of 100 as it was.
        forge.ChangeValue("Epic");
        int level = int.Parse(forge.TextEditCurrentLevel.Text);
        Assert.InRange(level, 3 + 2, 18 + 2);   // three d6 and the fee for two new stats
        Assert.Equal(("1", "1", "100"), (forge.TextEditStrenght.Text, forge.TextEditAD.Text, forge.TextEditMaxLevel.Text));

        // The maximum is set to the level just rolled, so the common roll on Life goes over it and
        // every field resets to 0, the maximum included.
        forge.TextEditMaxLevel.Text = level.ToString();
        forge.OptionButtonCommunRes.Text = "Life";
        forge.ChangeValue("Common");
        Assert.Equal(("0", "0", "0", "0"), (forge.TextEditCurrentLevel.Text, forge.TextEditMaxLevel.Text, forge.TextEditStrenght.Text, forge.TextEditLife.Text));
    }

    [Fact]
    public void NewCharacterSqlTakesZeroForBlankAndNonNumericStats()
    {
        Game.Start();
        RolePlayManager.currentRolePlay = Seed.RolePlay();
        // Each entry pairs a SQL statement with its parameters; the name goes in as a parameter
        // with its quotes unchanged, stat ids lose their prefix, and blank or non-numeric values
        // become "0".
        var sql = ClientUDP.instance.SQLNewCharacter("Corwin \"the\" Bold", 1, new[] { "0S1", "0S2" }, new[] { "", "abc" });
        Assert.Equal(new object[] { "Corwin \"the\" Bold", 1, "1" }, sql[0].Item2);
        Assert.Equal(new object[] { "1", "0", 1, "Corwin \"the\" Bold" }, sql[1].Item2);
        Assert.Equal(new object[] { "2", "0", 1, "Corwin \"the\" Bold" }, sql[2].Item2);
        // The seeded role-play yields two PlayerSubStat inserts.
        Assert.Equal(2, sql.Count(s => s.Item1.StartsWith("INSERT INTO PlayerSubStat")));
    }
}
