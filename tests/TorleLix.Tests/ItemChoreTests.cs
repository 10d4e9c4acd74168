using TorleLix.Common;
using Xunit;

namespace TorleLix.Tests;

[Collection("App")]
public class ItemChoreTests
{
    [Fact]
    public void BetterItemFromTheBagIsEquipped()
    {
        using var game = new Game(); // bag slot 3: an amulet; no amulet worn
        var acc = game.Login("items-equip", "EQUIPBETTERITEMS=1");
        acc.Taskers.Item.DoItems();
        Assert.Equal(["PlayerItemEquip:3/0"], game.Commands.Where(c => c.StartsWith("PlayerItemEquip")));
    }

    [Theory]
    [InlineData("1", "PlayerItemEquip:2/1,PlayerItemEquip:1/2")] // warrior companion, mage companion
    [InlineData("0", "")]
    public void BetterItemsGoToTheCompanions(string equipCompanion, string expected)
    {
        // slot 1 a mage robe (the mage companion wears a thinner one), slot 2 a helmet worse than Hero's
        using var game = new Game(("PlayerItemEquip.txt", ""), ("backpack.txt", """
            3/0/0/2/2/30/0/3/0/0/20/0/0/500/0/0/0/0/0
            6/0/0/1/1/20/0/1/0/0/3/0/0/150/0/0/0/0/0
            count=39
            """));
        var acc = game.Login("items-companion-" + equipCompanion, "EQUIPBETTERITEMS=1\nEQUIPCOMPANION=" + equipCompanion);
        acc.Taskers.Item.DoItems();
        Assert.Equal(expected, string.Join(",", game.Commands.Where(c => c.StartsWith("PlayerItemEquip"))));
    }

    [Fact]
    public void FullBagSellsTheCheapestSellableItem()
    {
        // slot 1 a potion (kept: bottles are not sold), slots 2-5 amulets selling for 9, 3, 7 and 5 gold
        using var game = new Game(
            ("backpack.txt", """
                12/0/0/6/0/0/0/0/0/0/0/0/0/100/0/0/0/0/0
                8/0/0/3/0/0/0/2/0/0/5/0/0/900/0/0/0/0/0
                8/0/0/3/0/0/0/2/0/0/5/0/0/300/0/0/0/0/0
                8/0/0/3/0/0/0/2/0/0/5/0/0/700/0/0/0/0/0
                8/0/0/3/0/0/0/2/0/0/5/0/0/500/0/0/0/0/0
                0
                """),
            ("shop.txt", "count=114\n"),
            ("PlayerItemSell.txt", "backpack:@sold.txt\n"),
            ("sold.txt", "0=12/0/0/6/0/0/0/0/0/0/0/0/0/100/0/0/0/0/0\ncount=96\n"));
        File.AppendAllText(Path.Combine(game.Data, "AccountLogin.txt"), "\nstoreitemsfidget:@shop.txt\nstoreitemsshakes:@shop.txt\n");
        var acc = game.Login("items-sell", "SELLITEMS=1\nSELLIGNOREBETTER=0");
        Assert.True(acc.Bag.IsFull);
        acc.Taskers.Item.DoItems();
        var sold = Assert.Single(game.Commands, c => c.StartsWith("PlayerItemSell"));
        Assert.Matches("^PlayerItemSell:[34]/3$", sold);
    }

    [Fact]
    public void DismantledValueOfAnEarlierDayIsNotCountedToday()
    {
        using var game = new Game();
        var db = TorleLix.Utilities.ISqliteDao.Instance; // writes wait in a queue until a flush
        TorleLix.Utilities.DatabaseManager.SetDismantledItemCount(game.Login("dismantle-day"), DateTime.Today.AddDays(-1), 7);
        db.Flush();
        Env.NewAccount("dismantle-day", ""); // built again (a restart) before the count is read
        db.Flush();
        Assert.Equal(0, Env.NewAccount("dismantle-day", "").Blacksmith.ValueDismantledToday);
    }

    [Theory]
    [InlineData("", "PlayerDummySwap:301/1,ExpeditionPickEncounter:1,PlayerDummySwap:301/1")]
    [InlineData("Error:no mannequin", "PlayerDummySwap:301/1,ExpeditionPickEncounter:1")] // not worn: no swap back
    public void ExpeditionBossIsFoughtInTheMannequinsSet(string swapReply, string expected)
    {
        using var game = new Game(("PlayerDummySwap.txt", swapReply));
        File.AppendAllText(Path.Combine(game.Data, "ExpeditionStart.txt"), "\n@expedition-boss.txt\n");
        var acc = game.Login("manequin-" + swapReply.Length, "TAVERN=1\nTAVERNPREFEREXPEDITION=1\nUSEMANEQUIN=1");
        acc.Taskers.Tavern.DoTavern(); // starts the expedition, which stands at its boss
        acc.Taskers.Tavern.DoTavern();
        Assert.Equal(expected, string.Join(",", game.Commands.SkipWhile(c => !c.StartsWith("ExpeditionStart")).Skip(1)
            .Where(c => c.StartsWith("PlayerDummySwap") || c.StartsWith("Expedition"))));
    }

    [Theory]
    [InlineData("0", 1)]              // last opened before today
    [InlineData("{now+86400}", 0)]    // already opened today
    public void CalendarDoorOpensOnceADay(string nextOpen, int expected)
    {
        using var game = new Game(("OpenCalendar.txt", "#ownplayersave:462/{now+86400}\n"));
        File.AppendAllText(Path.Combine(game.Data, "save.txt"), $"\n462={nextOpen}\n");
        var acc = game.Login("calendar-" + nextOpen.Length, "OPENCALENDAR=1");
        // the server's day starts with 15 minutes in which the door stays shut
        if (acc.Server.CurrentTime.TimeOfDay < TimeSpan.FromMinutes(15))
            expected = 0;
        acc.Taskers.Calendar.DoCalendar();
        acc.Taskers.Calendar.DoCalendar();
        Assert.Equal(expected, game.Commands.Count(c => c == "OpenCalendar:"));
    }

    [Theory]
    [InlineData("10", 1)] // counter at its target: the reward is ready, and collecting it ends the quest
    [InlineData("9", 0)]
    public void DailyRewardIsCollectedWhenReady(string counter, int expected)
    {
        using var game = new Game();
        File.AppendAllText(Path.Combine(game.Data, "save.txt"), $"\n478={counter}\n");
        var acc = game.Login("daily-" + counter, "COLLECTDAILYREWARD=1");
        acc.Taskers.Reward.DoRewards();
        acc.Taskers.Reward.DoRewards();
        Assert.Equal(expected, game.Commands.Count(c => c == "CollectDailyQuest:"));
    }

    [Fact]
    public void CityguardCommandCancelsTheQuestAndCollectsAnEndedGuard()
    {
        using var game = new Game(("PlayerWorkStart.txt", "#ownplayersave:45/1/47/{now-1}")); // the guard is over at once
        var acc = game.Login("cityguard");
        acc.Send(new StartQuestCommand(1));
        Bot.CurrentBot.addAccount(acc);
        try
        {
            Bot.CurrentBot.StartCityGuardNow(2);
            Bot.CurrentBot.StartCityGuardNow(1);
        }
        finally
        {
            Bot.CurrentBot.deleteAccount(acc);
        }
        Assert.Equal(["CancelAction:2", "PlayerWorkStart:2", "PlayerWorkFinished:", "PlayerWorkStart:1"],
            game.Commands.Skip(2).Where(c => c != "Poll:").Take(4));
    }
}
