/*
 * Checks DataConnector's loading and failure handling against the live services. The first test
 * resets the database, starts the game and waits for RolePlayDataLoaded before checking each
 * dictionary of the loaded role-play. The second shows that an unknown endpoint or bad SQL
 * completes its task without calling back, and that a dropped per-character table still lets the
 * character load, without that table's data.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;
using Xunit;

// Role-play 1 through DataConnector and the API stand-in over MariaDB (services.sh running).
public class DataTests
{
    [Fact]
    public void RolePlayOneLoadsWithAllItsTables()
    {
        Game.ResetDatabase();
        var tree = Game.Start();
        tree.Until(() => RolePlayManager.instance.RolePlayDataLoaded);
        var rp = RolePlayManager.currentRolePlay;
        Assert.Equal(("RP1", "Demo"), (rp.Id, rp.Name));
        Assert.Equal(new[] { "0S1", "0S2" }, rp.StatDictionnary.Keys.OrderBy(k => k));
        Assert.Equal(new[] { "0B3" }, rp.BarDictionnary.Keys);
        Assert.Equal(new[] { "SB5", "SB6" }, rp.SubStatDictionnary.Keys.OrderBy(k => k));
        Assert.Equal(new[] { "ST7" }, rp.SpecialStatDictionnary.Keys);
        // OtherInfo keeps raw JSON, so the nested link is compared through SimpleJSON's == with a
        // string.
        Assert.True(rp.StatDictionnary["0S1"].OtherInfo["statModifiers"]["HPPLUS"]["statId"] == "0B3");
        Assert.Equal(new List<string> { "1", "2" }, rp.ArmyDictionnary["1"].ListOfBattalionPerId);
        Assert.Null(rp.ArmyDictionnary["1"].IdGeneral);
        Assert.Equal("0G2", rp.BattalionDictionnary["1"].IdLieutenant);
        Assert.Equal((12, 6.6f), (rp.UnitDictionnary["4"].Quantity, rp.UnitDictionnary["4"].Power));
        Assert.Equal(new List<string> { "Air" }, rp.UnitDataDictionnary["1"].UnitElements);
        Assert.Equal("Brena", rp.WarCharacterDictionnary["0G2"].Name);
        Assert.Empty(rp.EstateDictionnary);
        Assert.True(rp.checkLevelAccuracy && rp.criticalRule);
        Assert.Equal(new Dictionary<string, int> { ["1"] = 5, ["2"] = 10 }, rp.checkLevelDictionnary);
    }

    [Fact]
    public void WrongEndpointAndBadSqlFailInsteadOfGivingData()
    {
        var tree = Game.Start();
        bool called = false;
        var call = DataConnector.dataConnector.CallApi<WarField>("NoSuchEndpoint", new Dictionary<string, string>(), _ => called = true);
        var sql = DataConnector.dataConnector.ReadSQL("SELECT nope FROM GameCharacters;", _ => called = true);
        // Both tasks finish successfully even though neither found data; the failure shows only in
        // that the callbacks never run.
        tree.Until(() => call.IsCompleted && sql.IsCompleted);
        Assert.False(called);
        Assert.True(call.IsCompletedSuccessfully && sql.IsCompletedSuccessfully);

        Game.Sql("DROP TABLE PlayerSpecialStat;");   // a table of a character fails: the character still comes, without it
        var characters = new List<GameCharacterData>();
        DataConnector.dataConnector.CallApi<GameCharacterData>("GameCharacters", new Dictionary<string, string> { ["userId"] = "1" }, c => characters.AddRange(c));
        tree.Until(() => characters.Count == 1);
        // The database is restored before the assertions, so a failing check below doesn't leave
        // the table dropped for later tests.
        Game.ResetDatabase();
        Assert.Empty(characters[0].SpecialStatDictionnary);
        Assert.Equal(2, characters[0].StatDictionnary.Count);
    }
}
