using TorleLix.Common;
using Xunit;

namespace TorleLix.Tests;

[Collection("App")]
public class TavernArenaTests
{
    // Three quests (save 241-243 seconds, 280-282 XP, 283-285 gold in hundredths):
    // 1: 5 min, 1200 XP/min, 20 gold/min; 2: 10 min, 600 XP/min, 60 gold/min; 3: 15 min, 1800 XP/min, 6 gold/min.
    private const string Quests = "\n241=300/600/900\n280=6000/6000/27000\n283=10000/60000/9000\n";

    [Theory]
    [InlineData("Gold", "", 2)]
    [InlineData("XP", "", 3)]
    [InlineData("Time", "", 1)]
    [InlineData("Smart", "SMARTTYPE=XP,Gold", 3)]
    [InlineData("Smart", "SMARTTYPE=XP,Gold\nXPAVERAGE=5000", 2)] // best XP ratio below the average: the alternate (gold)
    [InlineData("Smart", "SMARTTYPE=XP,Gold\nXPAVERAGE=5000", 1, "283=30000/60000/9000\n")] // gold 60/min each: more XP wins
    public void TavernStartsTheQuestItsModePicks(string mode, string extra, int expected, string save = "")
    {
        using var game = new Game();
        File.AppendAllText(Path.Combine(game.Data, "save.txt"), Quests + save);
        var acc = game.Login("tavern-" + mode + extra.Length + save.Length, $"TAVERN=1\nTAVERNMODE={mode}\n{extra}");
        acc.Taskers.Tavern.DoTavern();
        Assert.Equal(["PlayerAdventureStart:" + expected], game.Commands.Where(c => c.StartsWith("PlayerAdventureStart")));
        Assert.Equal(ActionType.Quest, acc.CurrentAction);
    }

    [Fact]
    public void TavernOffOrBusyStartsNothing()
    {
        using var game = new Game();
        var off = game.Login("tavern-off", "TAVERN=0");
        off.Taskers.Tavern.DoTavern();
        var busy = game.Login("tavern-busy", "TAVERN=1");
        busy.Send(new StartQuestCommand(1)); // on a quest for 5 minutes
        busy.Taskers.Tavern.DoTavern();
        Assert.Single(game.Commands, c => c.StartsWith("PlayerAdventureStart"));
    }

    [Fact]
    public void ArenaSuggestionsAttackTheOpponentWithTheBestSimulatedChance()
    {
        using var game = new Game();
        var acc = game.Login("arena-suggest", "ARENAMODE=Suggestions\nARENASIMULATEFIGHT=1");
        acc.Taskers.Arena.DoArena();
        var cmds = game.Commands;
        Assert.Contains("PlayerArenaEnemy:", cmds);
        Assert.Contains("PlayerLookAt:2003", cmds);
        Assert.Equal("PlayerArenaFight:Weakling", cmds.Last());
    }

    [Fact]
    public void ArenaFavoritesInRowsAreAttackedInOrderAndDeleted()
    {
        using var game = new Game();
        var acc = game.Login("arena-rows", "ARENAMODE=FavorizedRows\nARENAFAVORITECHARS=Rival,Champion\nARENADELETEFAVOPPONENTS=1");
        acc.Taskers.Arena.DoArena();
        Assert.Equal("PlayerArenaFight:Rival", game.Commands.Last());
        Assert.Equal(["Champion"], acc.Settings.ArenaFavoriteChars);
        acc.Taskers.Arena.DoArena(); // the next check waits 11-13 minutes
        Assert.Single(game.Commands, c => c.StartsWith("PlayerArenaFight"));
        var xpFirst = game.Login("arena-rows-xpfirst", "ARENAMODE=FavorizedRows\nARENAFAVORITECHARS=Rival\nARENAXPFIRST=1");
        xpFirst.Taskers.Arena.DoArena(); // arena XP 0: a suggested opponent first; the chosen mode stays
        Assert.Equal(ArenaMode.FavorizedRows, xpFirst.Settings.ArenaMode);
    }

    // UserSettingsUpdate.txt offers 1: Dragon 20 min, 2: Phoenix 40 min with an egg; ExpeditionStart.txt
    // then stands at a crossroad of Bait (leads to the Dragon target), Socks, Key.
    [Theory]
    [InlineData("EXPEDITIONPREFERENCE=Short", 1)]
    [InlineData("EXPEDITIONPREFERENCE=Long", 2)]
    [InlineData("EXPEDITIONPREFEREGG=1", 2)]
    public void TavernSwitchesToExpeditionsStartsThePreferredOneAndPicksAnEncounter(string pref, int expected)
    {
        using var game = new Game();
        var acc = game.Login("expedition-" + pref, "TAVERN=1\nTAVERNPREFEREXPEDITION=1\n" + pref);
        acc.Taskers.Tavern.DoTavern();
        Assert.Equal(ActionType.Expedition, acc.CurrentAction);
        acc.Taskers.Tavern.DoTavern();
        var cmds = game.Commands;
        Assert.Contains("UserSettingsUpdate:0", cmds);
        Assert.Equal(["ExpeditionStart:" + expected, "ExpeditionPickEncounter:1"],
            cmds.Where(c => c.StartsWith("Expedition")));
    }
}
