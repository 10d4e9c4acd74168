using TorleLix.Dungeons;

namespace TorleLix.Common;

/// <summary>
/// Runs the portal, the normal dungeons and the pet dungeons, each throttled by its own next-check
/// time.
/// </summary>
public sealed class DungeonTasker(Account acc) : Tasker(acc, LogSource.Dungeon)
{
    private Account account = acc;
    private IReadOnlyDictionary<DungeonType, Dungeon> Dungeons => account.DungeonCollection.Dungeons;

    /// <summary>
    /// Each part has its own try block, so a failure in one still lets the later ones run.
    /// </summary>
    public void DoDungeons()
    {
        try
        {
            DoDungeonPortal();
        }
        catch (Exception ex)
        {
            Error($"Could not complete portal fight: {ex}", null, ex);
        }
        try
        {
            DoDungeonFights();
        }
        catch (Exception ex)
        {
            Error($"Could not complete dungeon fights: {ex}", null, ex);
        }
        try
        {
            DoPetDungeonFights();
        }
        catch (Exception ex)
        {
            Error($"Could not complete pet dungeon fights: {ex}", null, ex);
        }
    }
    /// <summary>
    /// These start at DateTime.MinValue, so the first call of each part is never throttled.
    /// </summary>
    private DateTime NextDungeonCheck;
    private DateTime NextPetDungeonCheck;
    private DateTime NextPortalCheck;
    private void DoDungeonPortal()
    {
        // True after 23:50 server time, or after 00:30 once the tavern adventures are finished.
        bool isAfterQuest()
        {
            TimeSpan Time = account.Server.CurrentTime.TimeOfDay;
            bool checkTime = Time > new TimeSpan(23, 50, 0); // no more fights today 
            bool checkIdleTime = Time > new TimeSpan(00, 30, 0); // only fight after 24:00 when all quests of the day are done (and Silvia idles start) here 00:30

            bool tavernQuest = account.Tavern.HasFinishedAdventures();

            return checkTime || (tavernQuest && checkIdleTime);
        }

        // The portal is only attempted from level 99.
        if (!Settings.Portal || account.Level < 99)
            return;

        if (!Dungeons.TryGetValue(DungeonType.Portal, out Dungeon? portal))
            return;

        DateTime now = DateTime.Now;
        if (now < NextPortalCheck)
            return;

        DateTime nextPortal = account.NextPortalAttempt();
        if (!portal.IsOpen || nextPortal >= now)
            return;
        if (Settings.PortalAfterQuests && !isAfterQuest())
            return;
        Info("Fighting the dungeon portal");

        ICommand cmd = portal.GetDungeonEntryCommand(mush: false);
        var resp = account.Send(cmd);
        if (resp.IsError)
        {
            // This exact server text means the daily portal fight is already used, so the wait is
            // longer (4-7 hours) than for other errors (2-3 hours).
            if (resp.ErrorString == "you can only fight once per day")
            {
                // another one of the accounts already fought the portal, delay the next attempt for a bit
                DateTime nextTry = now.AddHoursRandom(4, 7);
                Warn("Started a portal fight too early. Delayed next attempt for a few hours", LogSource.Portal);
                NextPortalCheck = nextTry;
            }
            else
            {
                // error fighting the portal, delay the next attempt for a bit
                DateTime nextTry = now.AddHoursRandom(2, 3);
                Warn("Could not fight portal: " + resp.ErrorString + ". Delayed next attempt for a few hours", LogSource.Portal);
                NextPortalCheck = nextTry;
            }
            return;
        }
        else
        {
            // If the server's next-attempt time did not move, wait 6 hours instead of 1 to avoid
            // repeating a fight that changed nothing.
            if (account.NextPortalAttempt() == nextPortal)
            {
                Warn("Fighting the portal did not change the next portal attempts time", LogSource.Portal);
                NextPortalCheck = now.AddHours(6);
            }
            else
            {
                NextPortalCheck = now.AddHours(1);
            }
        }
        var fight = resp.FightResponse;
        if (fight is null)
            return;

        fight.LogDungeon(portal);

        if (fight!.Reward.Won && Settings.DungeonSaveFightReport)
        {
            // Sent right after the fight, before any other request, and only for won fights.
            resp = account.Send(new StoreLastFightCommand());
            if (resp.IsError)
                Warn("Could not store portal dungeon fight");
        }

    }
    private void DoPetDungeonFights()
    {
        if (!Settings.PetDungeonsEnable)
            return;

        DateTime now = DateTime.Now;
        if (now < NextPetDungeonCheck)
            return;

        if (now < account.NextFreePetDungeon)
            return;

        // Pet dungeons need level 75 and at least one pet.
        if (account.Level < 75 || account.PetCollection.Pets.IsEmpty())
            return;
        // Candidates are the top three pets of every known class, each paired with its element's
        // dungeon. OfType drops the null results.
        var bestPetDungeon = Enum.GetValues<PetClass>()
            .Where(a => a != PetClass.None)
            .SelectMany(account.PetCollection.TopThreePets)
            .Select(CalcPetWinRate)
            .OfType<(Pet pet, PetDungeon dungeon, double win)>()
            .OrderByDescending(a => a.win)
            .ToList();

        if (bestPetDungeon.IsEmpty())
        {
            NextPetDungeonCheck = now.AddMinutesRandom(13, 17);
            return;
        }
        var topRate = bestPetDungeon.First().win;

        // Among pets tied at the top rate, a random one is chosen.
        var bestPet = bestPetDungeon
            .TakeWhile(a => a.win >= topRate)
            .MinBy(_ => Random.Shared.Next());

        Pet pet = bestPet.pet;
        PetDungeon dungeon = bestPet.dungeon;
        double winChance = bestPet.win;

        Info("Entering pet dungeon " + dungeon.Type.ToLocalizedString());
        Info("Predicted win chance: " + winChance.Pretty() + "%");

        var cmd = new PetDungeonFightCommand(dungeon.Progress, pet);
        // Set before sending, so a failed attempt also waits about an hour.
        NextPetDungeonCheck = now.AddMinutesRandom(62, 65);
        var resp = account.Send(cmd);
        if (resp.IsError)
        {
            Error($"Could not enter {dungeon.Type}: {resp.ErrorString}");
        }
        var fight = resp.FightResponse;
        if (fight is null)
            return;

        // LogFight reads Progress and CurrentMonster after the fight, so the account is refreshed
        // first.
        account.update();
        dungeon.LogFight(fight, pet);

        if (fight.Reward.Won && Settings.DungeonSaveFightReport)
        {
            resp = account.Send(new StoreLastFightCommand());
            if (resp.IsError)
                Warn("Could not store pet dungeon fight");
        }

    }
    /// <summary>
    /// Null when the pet cannot be simulated, its dungeon is missing or closed, or the dungeon has
    /// no current monster.
    /// </summary>
    private (Pet pet, PetDungeon dungeon, double win)? CalcPetWinRate(Pet pet)
    {
        if (!pet.CanSimulateFight)
            return null;
        PetDungeon? dungeon = account.PetCollection.PetDungeons[pet.Element.GetDungeonType()];
        if (dungeon is null || !dungeon.IsOpen)
            return null;
        IFighter? oppenent = dungeon.CurrentMonster;
        if (oppenent is null)
            return null;

        double win = pet.GetWinChance(oppenent);
        return (pet, dungeon, win);
    }
    private void DoDungeonFights()
    {
        if (!Settings.Dungeon)
            return;

        DateTime now = DateTime.Now;
        if (now < NextDungeonCheck)
            return;

        if (now < account.NextFreeDungeon)
            return;

        // A free bag slot is required before entering. Without one, the next try is 15-17 minutes
        // later.
        if (account.Bag.MakeFreeSlot() is null)
        {
            Warn(Properties.Resources.inventarVollDungeon);
            WarnFmt(Properties.Resources.TryAgainIn, 15);
            NextDungeonCheck = now.AddMinutesRandom(15, 17);
            return;
        }

        var resp = account.Send(new OpenDungeonCommand());
        if (resp.IsError)
        {
            Error("Could not refresh dungeon times: " + resp.ErrorString);
            WarnFmt(Properties.Resources.TryAgainIn, 15);
            NextDungeonCheck = now.AddMinutesRandom(15, 17);
            return;
        }

        // Checked again because the refresh above may have moved the next free dungeon time.
        if (now < account.NextFreeDungeon)
            return;

        var winRates = Dungeons.Values
            .Select(CalcWinRate)
            .OfType<(Dungeon d, double w)>()
            .OrderByDescending(a => a.w)
            .ToList();

        if (winRates.IsEmpty())
        {
            Info(Properties.Resources.keinpassenderGegner);
            WarnFmt(Properties.Resources.TryAgainIn, 15);
            NextDungeonCheck = now.AddMinutesRandom(15, 17);
            return;
        }
        var topRate = winRates.First().w;

        // out of the top win rates, get a random one (so if 1min and 1exp is 90%, it gets a random one out of these two)
        var bestRate = winRates
            .TakeWhile(a => a.w >= topRate)
            .MinBy(_ => Random.Shared.Next());

        Dungeon dungeon = bestRate.d;
        double winChance = bestRate.w;

        Info("Entering dungeon " + dungeon.Type.ToLocalizedString());
        // The win rate is a fraction from 0 to 1, shown as a percentage.
        Info("Predicted win chance: " + (winChance * 100).Pretty() + "%");
        ICommand cmd = dungeon.GetDungeonEntryCommand(mush: false);
        // Set before sending, so a failed entry also waits about an hour.
        NextDungeonCheck = now.AddMinutesRandom(62, 65);
        resp = account.Send(cmd);
        if (resp.IsError)
        {
            Error($"Could not enter dungeon {dungeon.Type}: {resp.ErrorString}");
        }
        var fight = resp.FightResponse;
        if (fight is null)
            return;

        fight.LogDungeon(dungeon);

        if (fight!.Reward.Won && Settings.DungeonSaveFightReport)
        {
            resp = account.Send(new StoreLastFightCommand());
            if (resp.IsError)
                Warn("Could not store dungeon fight");
        }

        // Refreshes dungeon state after the fight so the next check sees the new times and
        // progress.
        account.Send(new OpenDungeonCommand());
    }
    /// <summary>
    /// Portal, pet and closed dungeons are excluded. With player level 200 and a minimum difference
    /// of 5, a monster below level 205 is skipped. A dungeon without a current monster counts as
    /// the player's own level.
    /// </summary>
    private (Dungeon d, double w)? CalcWinRate(Dungeon dungeon)
    {
        if (!dungeon.IsOpen) return null;
        if (dungeon.Type == DungeonType.Portal) return null;
        if (dungeon.Type.IsPetDungeon()) return null;

        int level = account.Level;
        int monsterLevel = dungeon.CurrentMonster?.getLevel() ?? level;

        // Filter rarely faught monsters

        if(Settings.DungeonMinLevelDiffEnabled)
        {
            if (monsterLevel < level + Settings.DungeonMinLevelDiff)
                return null;
        }

        if (Settings.DungeonMaxLevelDiffEnabled)
        {
            if (monsterLevel > level + Settings.DungeonMaxLevelDiff)
                return null;
        }

        if (Settings.DungeonIgnoreList.Contains((LocalizedDungeonType)dungeon.Type))
            return null;

        SimulationResult? res = dungeon.Simulate();
        if (res is not SimulationResult simulationR)
            return null;

        // add some extra logic if the win chance is 100%
        if (simulationR.winRate >= 1)
        {
            int? dungeonMonsterLevel = dungeon.CurrentMonsterReal?.Level;
            int playerLevel = account.Level;

            // A null level compares false, so only a known higher-level monster is demoted. The
            // rate 0 keeps the dungeon but ranks it below any real chance.
            if (dungeonMonsterLevel > playerLevel && dungeonMonsterLevel != null)
            {
                // check that next lvl monster is not suddenly a pushover
                return (dungeon, 0);
            }
            
        }

        return (dungeon, simulationR.winRate);
    }
    public void UnlockDungeons()
    {
        // legendary dungeon keys
        foreach (var feature in account.UnlockableFeatures.Where(kvp => kvp.Type is UnlockableFeatureType.LegendaryMariaKey or UnlockableFeatureType.LegendaryNiklasKey or UnlockableFeatureType.LegendaryKamilleKey).ToList())
        {
            account.Send(new UnlockFeatureCommand(feature.Type, feature.SubType));
            Info(Properties.Resources.KeyUsedDungeon);
        }
    }
}
