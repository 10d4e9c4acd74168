using TorleLix.Common;
using Xunit;

namespace TorleLix.Tests;

[Collection("App")]
public class DungeonFightTests
{
    // Desecrated Catacombs (game id 1) at its first monster (level 10), Ruins of Gnark (game id 3) at its last (level 48).
    private const string Progress = "dungeonprogresslight:0/-1/9/-1/-1/-1/-1/-1/-1/-1/-1/-1/-1/-1/-1\nportalprogress:0/0/0\n";

    [Theory]
    [InlineData("", "PlayerDungeonBattle:1/0")] // the best win rate
    [InlineData("DUNGEONIGNORELIST=Desecrated_Catacombs", "PlayerDungeonBattle:3/0")]
    [InlineData("DUNGEONMINLEVELDIFFENABLED=1\nDUNGEONMINLEVELDIFF=0", "PlayerDungeonBattle:3/0")] // monsters below the own level skipped
    [InlineData("DUNGEONMAXLEVELDIFFENABLED=1\nDUNGEONMAXLEVELDIFF=0\nDUNGEONIGNORELIST=Desecrated_Catacombs", null)]
    public void DungeonIsChosenByRulesAndWinRate(string rules, string? expected)
    {
        using var game = new Game(("dungeon-progress.txt", Progress));
        var acc = game.Login("dungeon-" + rules.Length, "DUNGEON=1\n" + rules);
        acc.Taskers.Dungeon.DoDungeons();
        var battles = game.Commands.Where(c => c.StartsWith("PlayerDungeonBattle")).ToList();
        Assert.Equal(expected == null ? [] : [expected], battles);
        Assert.Contains("PlayerDungeonOpen:", game.Commands);
        if (expected != null)
            Assert.Contains(acc.Log.Entries, e => e.Entry.StartsWith("Predicted win chance"));
    }

    private static Monster Fighter(int level, long main, long con, long min, long max) => new()
    {
        Name = "F" + main, ClassType = ClassType.Warrior, Level = level, Armor = level * 10,
        Strength = main, Dexterity = level, Intelligence = level, Stamina = con, Luck = level,
        MinDamage = min, MaxDamage = max, AverageWeaponDamage = (min + max) / 2.0, Life = con * 5 * (level + 1),
    };

    [Fact]
    public void StrongerFighterGetsHigherWinChanceAgainstTheSameFoe()
    {
        var foe = Fighter(40, 300, 300, 40, 80);
        var weak = Fighter(40, 150, 150, 20, 40);
        var strong = Fighter(40, 600, 600, 80, 160);
        var sim = new FightSimulator();
        var pWeak = sim.simulate(weak, foe, default, default);
        var pStrong = sim.simulate(strong, foe, default, default);
        Assert.InRange(pWeak, 0, 1);
        Assert.InRange(pStrong, 0, 1);
        Assert.True(pStrong > pWeak, $"strong {pStrong} weak {pWeak}");
        Assert.True(pStrong > 0.5 && pWeak < 0.5);
    }

    [Fact]
    public void BattleWinRateGrowsWithTheFightersStrength()
    {
        Monster Foe() => new() { Name = "Foe", Level = 40, ClassType = ClassType.Warrior, Strength = 300, Dexterity = 40, Intelligence = 40, Stamina = 300, Luck = 40, MinDamage = 40, MaxDamage = 80, Life = 60000, Armor = 400 };
        Monster Me(long s) => new() { Name = "Me", Level = 40, ClassType = ClassType.Warrior, Strength = s, Dexterity = 40, Intelligence = 40, Stamina = s, Luck = 40, MinDamage = s / 7, MaxDamage = s / 3, Life = s * 200, Armor = 400 };
        var weak = new Battle(new BattleFighter(Me(150)), new BattleFighter(Foe())).CalcWinrate(2000);
        var even = new Battle(new BattleFighter(Me(300)), new BattleFighter(Foe())).CalcWinrate(2000);
        var strong = new Battle(new BattleFighter(Me(900)), new BattleFighter(Foe())).CalcWinrate(2000);
        Assert.True(weak.winRate < even.winRate && even.winRate < strong.winRate, $"{weak.winRate} {even.winRate} {strong.winRate}");
        Assert.InRange(even.winRate, 0.3, 0.7); // the same fighter on both sides: about even
        Assert.Equal(2000, strong.totalSimulation);
    }

    [Fact]
    public void FightConstantsTableIsSane()
    {
        Assert.Equal(0, FightConstants.GetRoundDamageFactor(0));
        Assert.Equal(1, FightConstants.GetRoundDamageFactor(1));
        Assert.Equal(1 + 1 + FightSimulator.RAGE_BONUS, FightConstants.GetRoundDamageFactor(2), 9);
        for (var r = 1; r <= FightSimulator.MAX_SIMULATED_ROUNDS; r++)
            Assert.True(FightConstants.GetRoundDamageFactor(r) > FightConstants.GetRoundDamageFactor(r - 1));

        var t = FightConstants.standardDeviation;
        Assert.Equal([3, 11, 2, FightSimulator.MAX_SIMULATED_ROUNDS], Enumerable.Range(0, 4).Select(t.GetLength));
        foreach (var v in t)
            Assert.True(v >= 0 && v < 10 && !double.IsNaN(v));
        Assert.True(t[0, 0, 0, 20] < 1e-6);           // no block, no crit: every fight lasts the same
        Assert.True(t[2, 0, 0, 20] > t[1, 0, 0, 20]); // more blocks, more spread
        Assert.True(t[0, 10, 1, 20] > t[0, 2, 1, 20]); // more crits, more spread
        var sim = new FightSimulator();
        // between table slices the spread is interpolated
        var mid = sim.getStandardDeviation(21, 12.5, 1, 0);
        Assert.InRange(mid, Math.Min(t[0, 2, 0, 20], t[0, 3, 0, 20]), Math.Max(t[0, 2, 0, 20], t[0, 3, 0, 20]));
        // equal spreads, means 2 spreads apart: the curves cross once, halfway; overlap 2 * P(Z < -1)
        Assert.Equal(0.3173, sim.getInterSectionPropability(10, 2, 14, 2), 3);
    }

    [Fact]
    public void DungeonMonsterWithoutNameGetsTheGenericName()
    {
        var dungeons = DungeonCollection.ParseDungeonList("""{"Tower": {"levels": 1, "monsters": [{"id": 1, "level": 10}]}}""");
        Assert.Equal("Dungeon Monster", dungeons![DungeonType.Tower].PossibleMonsters[0].Name);
    }

    [Fact]
    public void FightersWithEqualStatsButOtherNamesDiffer()
    {
        var acc = Env.NewAccount("companions", "ADDRESS=127.0.0.1:1");
        Assert.NotEqual<EquippableFighter>(new Companion(acc, ClassType.Mage), new Companion(acc, ClassType.Scout));
    }

    [Fact]
    public void PetDungeonFightWithoutCurrentMonsterIsLogged()
    {
        // Fire pet 61 owned; all 20 Fire monsters explored, so the habitat has no current monster.
        using var game = new Game(("pets.txt", "count=255\n62=5\n210=0/0/0/20/0\n"));
        var acc = game.Login("pet-dungeon-done");
        var round = new FightRound { YourNewLife = 100, FoeNewLife = 0 };
        _ = new PetDungeonFightResponse(new BattleReward("1"), [round], acc, new PetDungeonFightCommand(21, acc.PetCollection.Pets[60]));
        Assert.Contains(acc.Log.Entries, e => e.Entry.Contains("\n100 <=> 0"));
    }
}
