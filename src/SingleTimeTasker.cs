/*
 * Runs occasional account chores against the server through RefAccount: feeding and flushing the
 * toilet from the bag, buying dungeon keys and store items, turning the wheel, unlocking features,
 * and claiming quest, calendar, mail and task rewards. Each public method checks Settings and
 * account state itself before sending commands through RefAccount.Send. doToilet picks an item and
 * hands it to useToilet, which then calls doFlush; doFlush also runs first when the toilet is
 * already full. The three DateTime fields hold per-instance state: 30-minute back-offs after
 * calendar or mail failures, and a calendar opening moment drawn once per day.
 */
using TorleLix.Properties;

namespace TorleLix.Common;

public class SingleTimeTasker : ItemTaskerBase
{
    /// <summary>
    /// Local-time moment from which the calendar may be opened; isNowCalendarOpeningTime redraws it
    /// whenever its date is not today.
    /// </summary>
    private DateTime _calendarOpeningLock;
    /// <summary>
    /// Set 30 minutes ahead after a failed calendar attempt, and OpenCalendarDoor does nothing
    /// until then; its default DateTime.MinValue never blocks the first call.
    /// </summary>
    private DateTime CalendarBlockedUntil;
    /// <summary>
    /// Same 30-minute back-off for OpenRewardMail, set on a bag that stays full or on a failed
    /// claim.
    /// </summary>
    private DateTime MailRewardBlocked;

    public SingleTimeTasker(Account a) : base(a)
    {
    }

    protected override LogSource LogSource => LogSource.Core;

    public Toilet Toilet => RefAccount.Toilet;

    /// <summary>
    /// Puts at most one item into the toilet per call, by priority: the cheapest gem if gems are
    /// preferred, else the non-epic with the lowest current max profit, else the lowest epic only
    /// after 23:00 server time.
    /// </summary>
    public void doToilet()
    {
        //No toilet, no toilet to use, or no usage selected.
        if (Toilet == null || !Toilet.Available || !Settings.Toilet) return;
        // Refresh the state first, so Full and HasSacrificesLeft describe the current state.
        Toilet.update();
        // A full toilet must be flushed before it takes another item; if flushing is off or cannot
        // happen, the Full check below ends the method.
        if (Toilet!.Full) doFlush();
        //Usage checks
        if (!Toilet.HasSacrificesLeft || Toilet.Full) return;
        // Items with a sell price of 0 are dropped here, so none of the candidate lists below can
        // contain them.
        List<(BagPosition position, Item item)> sellableItems = Bag.GetSellableItems(forToilet: true).Where(kv => kv.Item2.SellPrice != 0).ToList();
        // FirstOrDefault(gem) has to be the first condition check
        BagPosition? gem = sellableItems.Where(kv => kv.item is Gem).OrderBy(i => i.item.SellPrice).Select(i => i.position as BagPosition?)
            .FirstOrDefault();
        // Gems go in with checkSell false, so useToilet does not call Bag.Sell on that slot
        // afterwards.
        if (gem.HasValue && Settings.ToiletPreferGems)
        {
            useToilet(gem.Value, false);
            return;
        }

        // Only applies when no gem is in the bag; e.g. at 22:59 server time the method returns, at
        // 23:00 it goes on to non-epic items.
        if (gem == null && Settings.ToiletWaitNonGemUntil23)
        {
            if (RefAccount.Server.CurrentTime.TimeOfDay < new TimeSpan(23, 0, 0)) return;
        }

        // Ascending by getCurrentMaxProfit, so the least valuable non-epic item is the one used.
        BagPosition? nonEpic = sellableItems.Where(kv => !kv.item.isEpic)
            .OrderBy(item => item.item.getCurrentMaxProfit(RefAccount)).Select(item => item.position as BagPosition?).FirstOrDefault();
        if (nonEpic.HasValue)
        {
            useToilet(nonEpic.Value);
            return;
        }

        // Epics need strictly later than 23:00, so at exactly 23:00:00 this returns, while the
        // non-gem wait above already lets 23:00:00 through.
        if (RefAccount.Server.CurrentTime.TimeOfDay <= new TimeSpan(23, 0, 0) || !Settings.ToiletSellEpicAfter23) return;
        BagPosition? epic = sellableItems.Where(kv => kv.item.isEpic).OrderBy(i => i.item.getCurrentMaxProfit(RefAccount))
            .Select(i => i.position as BagPosition?).FirstOrDefault();
        if (epic.HasValue) useToilet(epic.Value);
    }

    /// <summary>
    /// Deposits the item at position, calls Bag.Sell on that same position only when both checkSell
    /// and ToiletSell are set, then tries a flush because the deposit may have filled the toilet.
    /// </summary>
    private void useToilet(BagPosition position, bool checkSell = true)
    {
        Toilet.use(position);
        if (checkSell && Settings.ToiletSell) Bag.Sell(position);
        doFlush();
    }

    /// <summary>
    /// Flushing needs a free bag slot; a full bag is sold first, and if still no slot is free a
    /// warning is logged and no flush is sent.
    /// </summary>
    private void doFlush()
    {
        if (!Toilet.Full || !Settings.ToiletFlush) return;
        if (Bag.IsFull) Bag.Sell();
        BagPosition invPos;
        // The free slot is captured before flushing because it is the slot inspected after the
        // flush.
        if (Bag.FreeSlot != null) invPos = Bag.FreeSlot.Value;
        else
        {
            Log.writeLog(Resources.inventarVollFlush, LogWeight.Warn, LogSource.Tavern);
            return;
        }

        Toilet.flush();
        //If both epic and sell, both conditions needed
        if (!Settings.ToiletFlushSell) return;
        // With ToiletFlushSell on, only an epic item found at the captured slot is sold; an empty
        // slot or non-epic item is kept.
        Item toSell = Bag[invPos];
        if (toSell == null || !toSell.isEpic) return;
        Bag.Sell(invPos);
    }


    /// <summary>
    /// Dungeon keys need loaded dungeon data, the level threshold and a closed dungeon; the `is {
    /// IsOpen: false }` pattern also skips a null entry. Other items are bought when the store
    /// lists them and their setting is on.
    /// </summary>
    public void buyOneTimeItems()
    {
        if (RefAccount.DungeonCollection.Dungeons.Any())
        {
            if (RefAccount.Level >= 70 && RefAccount.DungeonCollection[DungeonType.Toxic_Tree] is { IsOpen: false }) CharmStore.BuyDungeonKey();
            if (RefAccount.Level >= 110 && RefAccount.DungeonCollection[DungeonType.Pyramids_of_Madness] is { IsOpen: false }) WeaponStore.BuyDungeonKey();
        }

        if (CharmStore.GetItems(ItemType.QuickSandGlass).Any() && Settings.BuyHourGlass) CharmStore.BuyGlass();

        if (CharmStore.GetItems(ItemType.Scrapbook).Any() && Settings.BuyScrapbook) CharmStore.BuyScrapbook();

        if (WeaponStore.GetItems(ItemType.Mannequin).Any() && Settings.BuyMannequin) WeaponStore.BuyMannequin();

        // One is subtracted from Pet.IndexFromNumber to index the Pets array; the egg is bought
        // only when that pet can be found, and an empty or missing array skips it.
        if (RefAccount.PetCollection?.Pets is { Length: > 0 } petsWater && petsWater[Pet.IndexFromNumber(PetClass.Water, 16) - 1].CanBeFound)
            CharmStore.BuyEgg();

        if (RefAccount.PetCollection?.Pets is { Length: > 0 } petsFire && petsFire[Pet.IndexFromNumber(PetClass.Fire, 15) - 1].CanBeFound)
            WeaponStore.BuyEgg();
    }

    public void TurnWheelOfFortune()
    {
        // All three checks must pass; e.g. with MaxLuckyTurnsPerDay 3 and 3 turns already today,
        // no turn is made.
        if (Settings.LuckyTurn && RefAccount.WheelOfFortune.LuckyTurnsToday < Settings.MaxLuckyTurnsPerDay && RefAccount.WheelOfFortune.LuckyTurnPossible())
            //Gluecksrad benutzen
            RefAccount.WheelOfFortune.LuckyTurn();
    }

    public void checkAchievementConditions()
    {
        DateTime serverTime = RefAccount.Server.CurrentTime;
        // The window is December server time from 23:51 on the 5th through 00:04 on the 6th:
        // Minute > 50 excludes 23:50 and Minute < 5 excludes 00:05.
        if (serverTime.Month != 12 || !(serverTime.Day == 5 && serverTime.Hour == 23 && serverTime.Minute > 50 ||
                                        serverTime.Day == 6 && serverTime.Hour == 0 && serverTime.Minute < 5)) return;
        // A missing achievement entry counts as not achieved via `!= true`; shoes must be equipped
        // and the bag needs a free slot.
        if (RefAccount.Achievements.AchievementList.GetValueOrDefault(AchievementType.StNicholas)?.Achieved != true && RefAccount.getItem(ItemType.Shoes) != null
                                                                                         && RefAccount.Bag.FreeSlot.HasValue)
        {
            RefAccount.Send(new PushToInventoryCommand(4, RefAccount.Bag.FreeSlot.Value));
            Log.writeLog(Resources.LogNicholasAchievement, LogWeight.Info, LogSource.Equipment);
        }
    }

    public void GiveWitchHerItemIfPossible()
    {
        // Sends every sellable bag position to the witch in one call.
        if (Settings.SellItemToWitchinstantly && Witch.IsWitchAvailable(RefAccount.Level))
            Witch.DropItem(RefAccount, Bag.GetSellableItems(false, true).Select(kvp => kvp.Item1).ToArray());
    }

    [Obsolete("This method is for SF backend versions before Oct. 2022 and will be removed in the future.")]
    public void UseItems(ItemType type)
    {
        foreach ((BagPosition position, Item item) in Bag.GetItems<Item>(i => i.Position == type))
        {
            switch (type)
            {
                case ItemType.Shard:
                    Log.writeLog(string.Format(Resources.EquipShard, ((ShardOrKey)item).Piece), LogWeight.Info, LogSource.Equipment);
                    break;
                case ItemType.Resource:
                    Log.writeLog(
                        string.Format(Resources.EquipResource, ((ResourceItem)item).Amount.Pretty(), rm.GetString(((ResourceItem)item).GetName())),
                        LogWeight.Info, LogSource.Equipment);
                    break;
                case ItemType.HeartOfDarkness:
                    Log.writeLog(Resources.HeartofDarknessUsed, LogWeight.Info, LogSource.Underworld);
                    break;
                case ItemType.WheelOfFortuneV2:
                    Log.writeLog(Resources.WoFV2Used, LogWeight.Info, LogSource.WheelOfFurtune);
                    break;
                case ItemType.ToiletKey:
                    Log.writeLog(Resources.KeyUsedToilet, LogWeight.Info, LogSource.Tavern);
                    break;
                case ItemType.QuickSandGlass:
                    Log.writeLog(string.Format(Resources.UsedGlass, ((QuickSandGlassOrGral)item).Amount), LogWeight.Info, LogSource.Tavern);
                    break;
                case ItemType.Gral:
                    Log.writeLog(Resources.UsedHolyGrail, LogWeight.Info, LogSource.Tavern);
                    break;
            }

            // A toilet key is never equipped; OpenToiletCommand is sent instead, once per key
            // found.
            if (type == ItemType.ToiletKey) RefAccount.Send(new OpenToiletCommand());
            else Bag.Equip(position);
        }
    }

    /// <summary>
    /// Sends one UnlockFeatureCommand, with type and subtype, per account feature whose type is
    /// requested; error responses are skipped silently, successes log a message except Album, and
    /// unlisted types log nothing.
    /// </summary>
    public void UnlockFeature(IEnumerable<UnlockableFeatureType> unlockFeatureTypes)
    {
        var features = RefAccount.UnlockableFeatures.Where(f => unlockFeatureTypes.Contains(f.Type)).ToList();
        if (features.Count == 0) return;
        foreach (var feature in features)
        {
            if (RefAccount.Send(new UnlockFeatureCommand(feature.Type, feature.SubType)).IsError) continue;
            switch (feature.Type)
            {
                case UnlockableFeatureType.Album:
                    break;
                case UnlockableFeatureType.WheelOfFortune:
                    Log.writeLog(Resources.WoFV2Used, LogWeight.Info, LogSource.WheelOfFurtune);
                    break;
                case UnlockableFeatureType.Toilet:
                    Log.writeLog(Resources.KeyUsedToilet, LogWeight.Info, LogSource.Tavern);
                    break;
                case UnlockableFeatureType.HolyGrail:
                    Log.writeLog(Resources.UsedHolyGrail, LogWeight.Info, LogSource.Tavern);
                    break;
                case UnlockableFeatureType.MirrorShards:
                    Log.writeLog(Resources.FeatureUnlockedMirrorShards, LogWeight.Info, LogSource.Equipment);
                    break;
                case UnlockableFeatureType.Underworld:
                    Log.writeLog(Resources.FeatureUnlockedUnderworld, LogWeight.Info, LogSource.Underworld);
                    break;
                case UnlockableFeatureType.Doll:
                    Log.writeLog(Resources.FeatureUnlockedDoll, LogWeight.Info, LogSource.Equipment);
                    break;
                case UnlockableFeatureType.Fortress:
                    Log.writeLog(Resources.FeatureUnlockedFortress, LogWeight.Info, LogSource.Fortress);
                    break;
                case UnlockableFeatureType.Witch:
                    Log.writeLog(Resources.FeatureUnlockedWitch, LogWeight.Info, LogSource.Witch);
                    break;
                case UnlockableFeatureType.Blacksmith:
                    Log.writeLog(Resources.FeatureUnlockedBlacksmith, LogWeight.Info, LogSource.Shop);
                    break;
                case UnlockableFeatureType.IdleGame:
                    Log.writeLog(Resources.FeatureUnlockedIdleGame, LogWeight.Info, LogSource.Arena);
                    break;
                case UnlockableFeatureType.MirrorCompleted:
                    Log.writeLog(Resources.FeatureUnlockedMirrorCompleted, LogWeight.Info, LogSource.Equipment);
                    break;
            }
        }
    }

    /// <summary>
    /// Wraps the single type in an array for the overload above.
    /// </summary>
    public void UnlockFeature(UnlockableFeatureType unlockableFeatureType)
    {
        UnlockFeature(new[] { unlockableFeatureType });
    }

    public void CollectDailyReward()
    {
        // Claims only when a daily quest exists, has a type other than None and reports its reward
        // ready.
        if (RefAccount.DailyQuest != null && RefAccount.DailyQuest.QuestType != DailyQuestType.None && RefAccount.DailyQuest.RewardReady)
            RefAccount.Send(new CollectDailyQuestCommand());
    }

    /// <summary>
    /// Uses local DateTime.Now for the back-off; a bag that stays full after selling, or an error
    /// response, blocks retries for 30 minutes.
    /// </summary>
    public void OpenCalendarDoor()
    {
        DateTime now = DateTime.Now;
        if (CalendarBlockedUntil > now) return;

        if (isNowCalendarOpeningTime(now))
        {
            if (RefAccount.Bag.IsFull) RefAccount.Bag.Sell();

            if (RefAccount.Bag.IsFull)
            {
                RefAccount.Log.writeLog("Could not collect calendar: No inventory slot", LogWeight.Warn, LogSource.Mailbox);
                RefAccount.Log.writeLog(string.Format(Resources.TryAgainIn, 30), LogWeight.Warn, LogSource.Mailbox);
                CalendarBlockedUntil = now.AddMinutes(30);
                return;
            }

            Response response = RefAccount.Send(new OpenCalendarCommand());
            if (response.IsError)
            {
                RefAccount.Log.writeLog("Could not collect calendar: " + response.ErrorString, LogWeight.Warn, LogSource.Mailbox);
                CalendarBlockedUntil = now.AddMinutes(30);
            }
        }
    }

    /// <summary>
    /// Mixes clocks: the grace period uses server time, the rest local time. After 23:30 or after
    /// TavernQuestStart it returns true; otherwise it waits for a random lock.
    /// </summary>
    private bool isNowCalendarOpeningTime(DateTime now)
    {
        if (RefAccount.CalendarNextOpenTime.Date > now.Date) return false; // already opened today
        if (RefAccount.Server.CurrentTime.TimeOfDay < TimeSpan.FromMinutes(15)) return false; // 15 min grace period after daily change

        if (now.TimeOfDay > new TimeSpan(23, 30, 0)) return true; // in the last hour of the day, always open
        if (now.TimeOfDay > RefAccount.Settings.TavernQuestStart) return true; // we are idle and would probably do nothing otherwise

        // Random.Shared.Next(1, 30) yields 1 to 29 minutes after the first call of the day that
        // gets here; e.g. first call at 06:10 drawing 17 allows opening from 06:27.
        if (_calendarOpeningLock.Date != now.Date) _calendarOpeningLock = now.AddMinutes(Random.Shared.Next(1, 30));
        return now >= _calendarOpeningLock;
    }

    /// <summary>
    /// Claims each unclaimed, unexpired reward mail, pausing between claims. A bag that stays full
    /// ends the method at once, while a failed claim sets the back-off but the loop still tries the
    /// remaining mails.
    /// </summary>
    public void OpenRewardMail()
    {
        DateTime now = DateTime.Now;
        if (!Settings.OpenRewardMail || MailRewardBlocked > now) return;

        List<ClaimableMail> claimables =
            RefAccount.Mailbox.AllRewardMails.Where(a => a.Status != ClaimableStatus.Claimed && a.ClaimableUntil > now).ToList();

        foreach (ClaimableMail claimable in claimables)
        {
            if (RefAccount.Bag.IsFull) RefAccount.Bag.Sell();

            if (RefAccount.Bag.IsFull)
            {
                RefAccount.Log.writeLog("Could not collect mail reward: No inventory slot", LogWeight.Warn, LogSource.Mailbox);
                RefAccount.Log.writeLog(string.Format(Resources.TryAgainIn, 30), LogWeight.Warn, LogSource.Mailbox);
                MailRewardBlocked = now.AddMinutes(30);
                return;
            }

            Response response = RefAccount.Send(new ClaimRewardsMail(claimable.MsgId));
            if (response.IsError)
            {
                Log.Error("Could not collect reward mail: " + response.ErrorString, LogSource.Mailbox);
                MailRewardBlocked = now.AddMinutes(30);
            }
            else Log.Info("Collected a " + claimable.Typ + " mail", LogSource.Mailbox);

            // Next(1000, 2000) gives a pause of 1000 to 1999 ms.
            Thread.Sleep(TimeSpan.FromMilliseconds(Random.Shared.Next(1000, 2000)));
        }
    }

    /// <summary>
    /// Points are the sum of PointReward over tasks with Current &gt;= Target; each unopened chest
    /// with RequiredPoints at or below that sum is claimed by its list index. E.g. completed tasks
    /// worth 10 and 20 give 30 points, so chests needing 20 and 40 yield only the first.
    /// </summary>
    public void CollectTaskRewards()
    {
        if (!Settings.OpenTaskRewards) return;

        // Daily
        long dailyPoints = RefAccount.Tasks.Daily.Tasks.Where(a => a.Current >= a.Target).Sum(a => a.PointReward);
        var unclaimedDailyTaskRewards = RefAccount.Tasks.Daily.Rewards.Select((reward, index) => (index, reward))
            .Where(a => a.reward.RequiredPoints <= dailyPoints && !a.reward.Opened).ToList();

        foreach ((int index, RewardChest _) in unclaimedDailyTaskRewards)
        {
            Response taskRewardResponse = RefAccount.Send(new CollectDailyQuestReward(index));
            if (taskRewardResponse.IsError)
            {
                // Returning on the first error also skips all event task rewards in this call.
                Log.Error("Could not collect daily task reward: " + taskRewardResponse.ErrorString, LogSource.Core);
                return;
            }

            Log.Info("Collected daily task reward", LogSource.Core);
            Thread.Sleep(TimeSpan.FromMilliseconds(Random.Shared.Next(1000, 2000)));
        }

        // Event
        long eventPoints = RefAccount.Tasks.Events.Tasks.Where(a => a.Current >= a.Target).Sum(a => a.PointReward);
        // Same rule as the daily chests, using event tasks and CollectEventTaskReward.
        var unclaimedEventTaskRewards = RefAccount.Tasks.Events.Rewards.Select((reward, index) => (index, reward))
            .Where(a => a.reward.RequiredPoints <= eventPoints && !a.reward.Opened).ToList();
        foreach ((int index, RewardChest _) in unclaimedEventTaskRewards)
        {
            Response taskRewardResponse = RefAccount.Send(new CollectEventTaskReward(index));
            if (taskRewardResponse.IsError)
            {
                Log.Error("Could not collect event task reward: " + taskRewardResponse.ErrorString, LogSource.Core);
                return;
            }

            Log.Info("Collected event task reward", LogSource.Core);
            Thread.Sleep(TimeSpan.FromMilliseconds(Random.Shared.Next(1000, 2000)));
        }
    }
}
