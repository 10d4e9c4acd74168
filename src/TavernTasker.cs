/*
 * Drives one account's tavern play each time DoTavern is called. It checks time and cooldown
 * gates, decides between quests and expeditions through GetAdventureSetting, and then advances
 * whatever adventure state the server reports. Expeditions are walked stage by stage (encounter
 * choice, reward choice, boss fight, waiting, finish), with options picked by weighted scores and
 * settings-driven priorities. Quests are chosen by FindBestQuest, which tries the configured
 * preference modes in turn and may hand off to GetSmartQuest; StartQuest then handles the gold
 * cap, bag space, running averages and skipping. BuyBeerIfNecessary and HandleFullBackpack are
 * shared guards for both paths, and HandleFullBackpack can postpone the next DoTavern run through
 * nextTavernCheck.
 */
using System.Runtime.CompilerServices;
using TorleLix.Properties;
using static TorleLix.Common.Quest;


namespace TorleLix.Common;

/// <summary>
/// Holds per-account state across calls, so the once-only flags below last as long as this tasker
/// instance.
/// </summary>
public sealed class TavernTasker : Tasker
{
    private Account Account;
    /// <summary>
    /// Set after one failed attempt to change the server's expedition preference;
    /// GetAdventureSetting then stops retrying and takes the server value.
    /// </summary>
    private bool hasFailedChanging;
    /// <summary>
    /// Makes the "can not change the preference today" warning appear once per tasker instead of on
    /// every call.
    /// </summary>
    private bool hasLoggedSettingsWarn;
    /// <summary>
    /// Earliest time DoTavern may act again; HandleFullBackpack moves it forward, and it starts at
    /// DateTime's default, so the first call is not blocked.
    /// </summary>
    private DateTime nextTavernCheck;

    public TavernTasker(Account acc) : base(acc, LogSource.Tavern)
    {
        Account = acc;
    }

    public Bag Bag => Account.Bag;
    public Tavern Tavern => Account.Tavern;

    #region adventure

    /// <summary>
    /// Entry point for one tavern step; each call does at most one adventure action and returns, so
    /// the caller is expected to call it repeatedly.
    /// </summary>
    public void DoTavern()
    {
        // Switched on by Settings.Tavern, from TavernQuestStart on (time of day).
        if (!Settings.Tavern || DateTime.Now.TimeOfDay <= Settings.TavernQuestStart)
        {
            return;
        }

        // Respects a postponement set by HandleFullBackpack, e.g. a full bag with Wait handling
        // blocks calls for the next 10 to 12 minutes.
        if (nextTavernCheck > DateTime.Now)
        {
            return;
        }

        if (!Tavern.CanProgressAdventureRightNow())
        {
            return;
        }

        // Server time, not local time, decides the late-night window after 23:50.
        var isNightTime = this.Account.Server.CurrentTime.TimeOfDay > new TimeSpan(23, 50, 0);
        var isCompleted = Tavern.HasFinishedAdventures();
        // The guild portal is fought before the adventure step once all adventures are done or the
        // server day is near its end; FightGuildPortal has its own guild, setting and
        // already-fought checks.
        if (Settings.PortalAfterQuests && (isCompleted || isNightTime))
        {
            this.FightGuildPortal();
        }

        // A null setting matches no case, so nothing further happens on this call.
        switch (this.GetAdventureSetting())
        {
            case AdventureSetting.Expedition:
                // Refreshes account data first so the expedition state read below is current.
                this.Account.update();
                if (Tavern.Expeditions == null)
                {
                    this.Error(Resources.Expeditions_is_null);
                    return;
                }
                
                // An active expedition is advanced by its current stage; with none active, a new
                // one is chosen.
                if (Tavern.Expeditions.Active != null)
                {
                    var active = Tavern.Expeditions.Active;
                    var state = active.CurrentStage();

                    switch (state)
                    {
                        case ExpeditionEncounterStage encounterStage:
                            this.PickExpeditionEncounter(active, encounterStage);
                            return;
                        
                        case ExpeditionRewardStage expeditionRewardStage:
                            this.PickExpeditionReward(expeditionRewardStage);
                            return;

                        // Boss stage: the fight is triggered by picking option 1; with UseManequin
                        // the bonus equipment is worn only for that request, and battle equipment
                        // is restored before the error check.
                        case ExpeditionBossStage:
                            this.Info(Resources.Fighting_Expedition_Boss);
                            if (this.Settings.UseManequin)
                            {
                                this.Account.Taskers.Item.SwapToBonusEquipment();
                            }
                            var response = this.Account.Send(new ExpeditionPickEncounterCommand(1));
                            if (this.Settings.UseManequin)
                            {
                                this.Account.Taskers.Item.SwapToBattleEquipment();
                            }
                            if (response.IsError)
                            {
                                this.Error(Resources.Could_not_fight_expedition_boss + response.ErrorString);
                                this.Account.NotifyPropertyChanged(nameof(Account.Tavern));
                                return;
                            }

                            // A successful fight can leave the expedition waiting, so the wait is
                            // handled right away rather than on the next call.
                            if (Tavern.Expeditions?.Active?.CurrentStage() is ExpeditionWaitingStage waitingStage)
                            {
                                this.HandleExpeditionWait(waitingStage);
                            }

                            this.Account.NotifyPropertyChanged(nameof(Account.Tavern));
                            return;

                        case ExpeditionWaitingStage expeditionWaitingStage:
                            this.HandleExpeditionWait(expeditionWaitingStage);
                            return;

                        // Finished stage: option 1 closes the expedition; on success, control
                        // leaves through the outer break with no further action.
                        case ExpeditionFinishedStage:
                            var response2 = this.Account.Send(new ExpeditionPickEncounterCommand(1));
                            if (response2.IsError)
                            {
                                this.Error(Resources.Could_not_finish_expedition + response2.ErrorString);
                                this.Account.NotifyPropertyChanged(nameof(Account.Tavern));
                                return;
                            }
                            break;

                        default:
                            return;
                    }
                }
                else
                {
                    this.PickExpedition();
                    return;
                }

                break;

            // Quest path: works out how much ALU to hold, checks that a quest can start at all,
            // guards bag space, then buys beer and starts a quest.
            case AdventureSetting.Quest:
                // Defaults to 20 when no quest duration is known; otherwise it becomes the longest
                // offered quest in minutes, e.g. AluSec 900 gives 15.0.
                double minRequiredAlu = 20;
                // The nullable Max skips null quest slots and returns null when there is no value
                // at all.
                var longestQuestDuration = this.Tavern.Quests.Max(a => a?.AluSec);
                if (longestQuestDuration.HasValue)
                {
			        minRequiredAlu = Convert.ToDouble(longestQuestDuration.GetValueOrDefault()) / 60.0;
                }
                else if (Account.ALU > 0)
                {
                    // No quest durations but ALU left means the quest list was not loaded, which
                    // is logged with the current ALU.
                    this.WarnFmt(Resources.CouldNotLoadQuests, Tavern.CurrentALU);
                }

                this.Account.update();

                // Stops only when no beer can be bought and no adventure can be started.
                if (!Tavern.CanBuyOneBeer() && !Tavern.CanStartNewAdventure())
                {
                    this.WarnFmt(Resources.CouldNotStartQuests, Tavern.CurrentALU, Tavern.ShortestQuestAlu());
                    return;
                }

                this.LogQuests();
                // MakeFreeSlot returning no value means no slot could be freed; with Ignore
                // handling, the quest is started anyway.
                if (!Bag.MakeFreeSlot().HasValue && Settings.TavernInventoryFull != TavernItemFullHandling.Ignore)
                {
                    this.HandleFullBackpack();
                    return;
                }
                // Beer is bought up to the longest quest's duration, but a quest is started as
                // long as the shortest one fits.
                if (this.BuyBeerIfNecessary(minRequiredAlu) 
                    && this.Tavern.CurrentALU >= this.Tavern.ShortestQuestAlu())
                {
                    this.StartQuest();
                }
                break;
        }
    }

    /// <summary>
    /// Chooses one of the offered expeditions by settings, makes sure ALU and bag space suffice,
    /// and sends the start command.
    /// </summary>
    void PickExpedition()
    {
        // When no adventure can be started, tries to buy enough beer for 20 ALU first; the result
        // is not used, and beer for the chosen expedition is bought again below.
        if (!Tavern.CanStartNewAdventure())
        {
            this.BuyBeerIfNecessary(20.0);
        }

        // Covers both a missing expedition list (null) and an empty one.
        if (Tavern.Expeditions?.Available.Count is null or 0)
        {
            this.Warn(Resources.No_expeditions_available);
            return;
        }

        this.LogExpedition();

        // Upper bound in minutes; offers longer than this are never taken as replacements.
        var maxAlu = this.Tavern.MaxObtainableAlu();
        var available = this.Tavern.Expeditions.Available;
        // Index of the current favourite; each later offer is compared with it and may replace it,
        // so the scan is a single pass keeping one winner.
        var chosen = 0;

        // Target types in priority order; a lower position in this list means higher priority.
        var targetMap = this.Settings.ExpeditionTypePriority.Select(a => a.ExpeditionThing).ToList();
        for (var index = 1; index < available.Count; index++)
        {
            var cur = available[chosen];
            var next = available[index];

            // Only the challenger is compared with maxAlu, so the first offer is the starting
            // favourite whatever its length.
            if (next.AluSec / 60.0 > maxAlu)
            {
                continue;
            }

            var curSpecial = cur.Special;
            var nextSpecial = next.Special;
            // Special offers decide first: with ExpeditionPreferEgg an egg offer beats any other,
            // then with ExpeditionPreferDailyTask a daily-task offer beats the rest, and an
            // already chosen special keeps its place.
            if (curSpecial != nextSpecial)
            {
                if (this.Settings.ExpeditionPreferEgg)
                {
                    if (curSpecial == ExpeditionSpecial.Egg)
                    {
                        continue; //cur does not get replaced
                    }
                    if (nextSpecial == ExpeditionSpecial.Egg)
                    {
                        chosen = index;
                        continue;
                    }
                }

                if (this.Settings.ExpeditionPreferDailyTask)
                {
                    if (curSpecial == ExpeditionSpecial.DailyTask)
                    {
                        continue; //cur does not get replaced
                    }
                    if (nextSpecial == ExpeditionSpecial.DailyTask)
                    {
                        chosen = index;
                        continue;
                    }
                }
            }

            // Equal durations, or Type preference, are ranked by target priority. Example: list
            // [A, B], current target B (index 1), next target A (index 0) gives 0 < 1, so next
            // wins.
            if (cur.AluSec == next.AluSec || this.Settings.ExpeditionPreference == ExpeditionPreference.Type)
            {
                //Quickset by type
                var curIndex = targetMap.IndexOf(cur.Target);
                // A target missing from the list yields -1, which never wins; a current favourite
                // whose target is missing is also never replaced here, since no index is below -1.
                var nextIndex = targetMap.IndexOf(next.Target);

                if (nextIndex < curIndex && nextIndex != -1)
                {
                    chosen = index;
                }
            }
            else if (this.Settings.ExpeditionPreference is ExpeditionPreference.Short && (cur.AluSec > next.AluSec))
            {
                // Short keeps the shorter offer and Long the longer one; on equal durations, the
                // Type branch above was taken instead.
                chosen = index;
            }
            else if (this.Settings.ExpeditionPreference == ExpeditionPreference.Long && (cur.AluSec < next.AluSec))
            {
                chosen = index;
            }
        }
        // Converts the chosen offer's seconds to minutes, e.g. 1200 s gives 20.0 ALU.
        var expeditionAlu = this.Tavern.Expeditions.Available[chosen].AluSec / 60.0;

        // Stops when beer could not be bought or ALU still falls short after buying.
        if (!this.BuyBeerIfNecessary(expeditionAlu)
            || this.Tavern.CurrentALU < expeditionAlu)
        {
            return;
        }

        // Tries selling first; only when the bag is still full does the configured full-bag
        // handling apply, and with Ignore the expedition starts anyway with a log line.
        if (Bag.IsFull)
        {
            Bag.Sell();
        }
        if (Bag.IsFull && Settings.TavernInventoryFull != TavernItemFullHandling.Ignore)
        {
            this.HandleFullBackpack();
            return;
        }
        if (Bag.IsFull)
        {
            Info(Resources.LogQuestStartItemFull);
        }

        // ElementAtOrDefault guards the name lookup; "err" is shown when the index no longer
        // exists in the list.
        var chosenInfo = this.Tavern.Expeditions?.Available.ElementAtOrDefault(chosen);
        var entryName = chosenInfo == null ? "err" : new ExpeditionLocalized(chosenInfo.Target).ToString();
        Info(Resources.Starting_expedition + " " + entryName);
        // The server counts offers from 1, hence chosen + 1.
        var resp = this.Account.Send(new ExpeditionStartCommand(chosen + 1));
        if (resp.IsError)
        {
            this.Error("Could not start Expedition: " + resp.ErrorString);
        }

        this.Account.NotifyPropertyChanged(nameof(Account.Tavern));
    }

    /// <summary>
    /// Logs the offered rewards and picks the first one found when walking ExpeditionItemPriority
    /// in order.
    /// </summary>
    void PickExpeditionReward(ExpeditionRewardStage expeditionRewardStage)
    {
        var drops = expeditionRewardStage.Rewards.Select(a => a.Type).ToList();
        var dropString = string.Join(", ", drops.Select(e => e.ToLocalizedString()));
        this.Info(Resources.ExpeditionRewards + " " + dropString);

        // Maps each preference to its position among the drops and keeps the first found; if no
        // preferred type is offered, FirstOrDefault gives 0 and the first reward is picked.
        var bestValue = this.Settings.ExpeditionItemPriority.Select(pref => drops.IndexOf(pref.RewardType))
                .FirstOrDefault(index => index != -1);

        // Used only for the log line; Skip(bestValue) then FirstOrDefault yields the reward at
        // that position.
        var chosen = drops.Skip(bestValue).FirstOrDefault();

        this.Info(Resources.PickReward + " " + chosen.ToLocalizedString());
        
        // One-based option index for the server.
        var response = this.Account.Send(new ExpeditionPickEncounterCommand(bestValue + 1));

        if (response.IsError)
        {
            this.Error(Resources.ExpRewardFailure + response.ErrorString);
            this.Account.NotifyPropertyChanged(nameof(Account.Tavern));
            return;
        }

        // As after the boss fight, a resulting wait is handled straight away.
        if (Tavern.Expeditions?.Active?.CurrentStage() is ExpeditionWaitingStage waitingStage)
        {
            this.HandleExpeditionWait(waitingStage);
        }

        this.Account.NotifyPropertyChanged(nameof(Account.Tavern));
    }

    /// <summary>
    /// Scores every offered encounter with a heroism value adjusted by the expedition target and
    /// strategy, then picks the highest.
    /// </summary>
    void PickExpeditionEncounter(Expedition active, ExpeditionEncounterStage encounterStage)
    {
        var floor = active.CurrentFloor;
        var target = active.TargetThing;
        var targetCurrent = active.TargetCurrent;
        var targetAmount = active.TargetAmount;
        var items = active.Items;
        var encounters = encounterStage.Encounters;
        var encountersString = string.Join(", ", encounters.Select(e => e.Type.ToLocalizedString()));
        this.Info(Resources.Available_Expedition_Encounters + " " + encountersString);

        // Floors still to come, e.g. on floor 7 this gives 2.
        var floorsLeft = 9 - floor;
        // How many more of the target thing are still needed; zero or less means the target is
        // done.
        var targetLeft = targetAmount - targetCurrent;

        var chosenIndex = -1;
        // Starts below the scores set here; the strict greater-than comparison later keeps the
        // first encounter among equal scores.
        var maxHeroism = -100;
        for (var i = 0; i < encounters.Count; i++)
        {
            var encounter = encounters[i];
            var curHeroism = encounter.Heroism;

            // Gold strategy adds a bonus to keys while more than one floor is left, and a larger
            // one to suitcases; the target rules below replace the score rather than add to it.
            if (this.Settings.ExpeditionStrategy == ExpeditionStrategy.Gold)
            {
                if (encounter.Type == ExpeditionThing.Key && floorsLeft > 1)
                {
                    curHeroism += 100;
                }
                else if (encounter.Type == ExpeditionThing.Suitcase)
                {
                    curHeroism += 200;
                }
            }

            // handle current target
            if (encounter.Type == target)
            {
                // Target matches score only when enough floors remain to collect the rest, e.g.
                // floor 6 leaves 3 floors, enough for targetLeft 3; on the last floor with one
                // missing the score is 25, otherwise 18.
                if (floorsLeft >= targetLeft)
                {
                    if (targetLeft == 1 && floor > 8) // last floor prefer big boyes
                    {
                        curHeroism = 25;
                    }
                    else if (targetLeft > 0)
                    {
                        curHeroism = 18;
                    }
                }
            } // handle directly needed items
            else if (target.TargetPredecessors().Contains(encounter.Type))
            {
                // Direct predecessors of the target need one floor more than the target itself:
                // with 3 floors left, targetLeft may be at most 2. Scores are 22 on the last floor
                // with one missing, else 12.
                if (floorsLeft >= targetLeft + 1)
                {
                    if (targetLeft == 1 && floor > 8) // last floor prefer big boyes
                    {
                        curHeroism = 22;
                    }
                    else if (targetLeft > 0)
                    {
                        curHeroism = 12;
                    }
                }
            }
            else if (encounter.Type.IsBountyFor().Length > 0)
            {
                // handle bounties for needed items
                var bounty = encounter.Type.IsBountyFor();
                // Up to floor 7, or once the target is done, bounties score 10 when they cover the
                // target and 5 otherwise.
                if (floor <= 7 || targetLeft <= 0)
                {
                    if (bounty.Contains(target))
                    {
                        curHeroism = 10;
                    }
                    else
                    {
                        curHeroism = 5;
                    }
                }
                else if (floor == 8)
                {
                    // On floor 8 a bounty counts only if the held items already include a
                    // predecessor of something it covers; otherwise its base heroism stays.
                    if (bounty.Any(a => a.TargetPredecessors().Any(s => items.Contains(s))))
                    {
                        if (bounty.Contains(target))
                        {
                            curHeroism = 8;
                        }
                        else
                        {
                            curHeroism = 3;
                        }
                    }
                }
            }
            else
            {
                // handle supplies for bounty
                foreach (var item in items)
                {
                    // For every held item, each bounty it serves is checked; an encounter that is
                    // a predecessor of such a bounty gets +5 when floors exceed the remaining
                    // target count and +3 otherwise, once per match.
                    var directBounty = item.IsBountyFor();
                    foreach (var subBounty in directBounty)
                    {
                        if (subBounty.TargetPredecessors().Contains(encounter.Type))
                        {
                            curHeroism = floorsLeft > targetLeft ? curHeroism += 5 : curHeroism += 3;
                        }
                    }
                }
            }

            if (curHeroism > maxHeroism)
            {
                maxHeroism = curHeroism;
                chosenIndex = i;
            }
        }

        // Options are one-based; if no encounter was scored, chosenIndex is -1 and option 1 is
        // sent.
        var index = int.Max(1, chosenIndex + 1);
        // Skip(-1) skips nothing, so with no winner this names the first encounter, or nothing if
        // the list is empty.
        this.Info(Resources.Picking_encounter + encounters.Skip(chosenIndex).FirstOrDefault()?.Type.ToLocalizedString());
        var response = this.Account.Send(new ExpeditionPickEncounterCommand(index));

        if (response.IsError)
        {
            this.Error(Resources.Could_not_choose_expedition_encounter + response.ErrorString);
        }

        this.Account.NotifyPropertyChanged(nameof(Account.Tavern));
    }

    /// <summary>
    /// Acts on an expedition waiting stage: continues it when the wait is over, or spends an
    /// hourglass on a long enough wait.
    /// </summary>
    void HandleExpeditionWait(ExpeditionWaitingStage ews)
    {
        SFTools.SleepRandom(500, 1500);
        // Remaining wait in minutes, negative once BusyUntil has passed.
        var busyUntilMinutes = (ews.BusyUntil - DateTime.Now).TotalMinutes;
        if (busyUntilMinutes <= 0)
        {
            // Wait over: option 1 moves the expedition on; the response is not checked here.
            this.Account.Send(new ExpeditionPickEncounterCommand(1));
        }
        else if (this.Settings.SkipQuestsWithGlass
                 && this.Account.QuickSandGlassAmount > 0
                 && busyUntilMinutes >= this.Settings.SkipQuestsWithGlassMinutes)
        {
            // When neither branch applies, nothing happens and a later call checks again.
            this.Tavern.skipExpedition(SkipType.Glass);
        }
    }

    /// <summary>
    /// Decides whether this step does expeditions or quests. An adventure already running wins;
    /// otherwise the server's preference is used, changed to the configured one only when that is
    /// allowed and has not already failed.
    /// </summary>
    public AdventureSetting? GetAdventureSetting()
    {
        if (this.Account.CurrentAction == ActionType.Expedition)
        {
            return AdventureSetting.Expedition;
        }
        if (this.Account.CurrentAction == ActionType.Quest)
        {
            return AdventureSetting.Quest;
        }

        // Null means the server has not supplied a preference, and DoTavern then does nothing.
        var serverSetting = Tavern.ExpeditionSetting;

        if (serverSetting == null)
        {
            return null;
        }

        // First hour means full ALU, level 1 and no beer used; alreadyPlayed means ALU spent or
        // beer used. Either keeps the server value, while full ALU with no beer above level 1
        // matches neither, so a change is attempted.
        var isFirstHour = this.Account is { ALU: >= 99.99, Level: 1, UsedBeer: 0 };
        var alreadyPlayed = this.Account.ALU < 99.99 || this.Account.UsedBeer > 0;
        var configSetting = this.Settings.TavernPreferExpedition ? AdventureSetting.Expedition : AdventureSetting.Quest;

        if (isFirstHour || alreadyPlayed)
        {
            // Warns once when the configured preference differs from what will be done.
            if (configSetting != serverSetting && !this.hasLoggedSettingsWarn)
            {
                this.Warn("Can not change the expedition preference today. Doing " + serverSetting + "s instead");
                this.hasLoggedSettingsWarn = true;
            }
            return Tavern.ExpeditionSetting;
        }

        // After one failed change, the server value is kept without retrying.
        if (hasFailedChanging)
        {
            return Tavern.ExpeditionSetting;
        }
        if (serverSetting == configSetting)
        {
            return Tavern.ExpeditionSetting;
        }

        // Sends the configured preference; afterwards the tavern state is read again to confirm it
        // took effect.
        var resp = this.Account.Send(new UserSettingsUpdateCommand(configSetting));

        // Any failure sets hasFailedChanging, so this tasker makes no further attempts.
        if (resp.IsError)
        {
            this.Error("Error changing expedition preference: " + resp.ErrorString + ". Trying to do " + serverSetting + "s instead");
            this.hasFailedChanging = true;
        }
        else if (Tavern.ExpeditionSetting != configSetting)
        {
            this.Error("Changing the expedition settings did nothing. Trying to do " + serverSetting + "s instead");
            this.hasFailedChanging = true;
        }
        else if (Tavern.ExpeditionSetting is null)
        {
            this.Error("Changing the expedition settings broke the tavern");
            this.hasFailedChanging = true;
        }

        return Tavern.ExpeditionSetting;
    }

    /// <summary>
    /// Delegates to the guild tasker only when the account is in a guild, GuildPortal is on and the
    /// portal has not been fought.
    /// </summary>
    private void FightGuildPortal()
    {
        if (this.Account.Guild != null && this.Settings.GuildPortal && !this.Account.PortalFought)
        {
            this.Account.Taskers.Guild.FightGuildPortal();
        }
    }

    /// <summary>
    /// Builds one multi-line message listing each offered expedition with locations, duration and
    /// target, and logs it with a single Info call.
    /// </summary>
    private void LogExpedition()
    {
        var logMsg = Resources.LogEnterTaverne + Environment.NewLine;
        var available = this.Tavern.Expeditions?.Available;
        if (available is null)
        {
            return;
        }

        // Index() pairs each expedition with its zero-based position.
        foreach (var (i, expedition) in available.Index())
        {
            logMsg += string.Format(Resources.ExpeditionLog,
                i,
                expedition.Location1.ToLocalizedString(),
                expedition.Location2.ToLocalizedString(),
                SFTools.sectomin(expedition.AluSec),
                new ExpeditionLocalized(expedition.Target));
            logMsg += Environment.NewLine;
        }

        this.Info(logMsg);
    }

    /// <summary>
    /// Builds one multi-line message describing each non-null quest and logs it once.
    /// </summary>
    private void LogQuests()
    {
        var logMsg = Resources.LogEnterTaverne + Environment.NewLine;
        foreach (var quest in this.Tavern.Quests)
        {
            if (quest == null)
            {
                continue;
            }
            var item = "";
            if (quest.Item != null)
            {
                // Item quests get an extra line with the item's current maximum profit.
                item = Environment.NewLine + string.Format(Resources.LogItemFound, quest.Item.getCurrentMaxProfit(Account).Pretty(), "");
            }

            logMsg += string.Format(
                Resources.LogQuestEigenschaften,
                quest.Index,
                quest.Gold.Pretty(),
                quest.GoldRatio.Pretty(),
                quest.Experience.Pretty(),
                Math.Round(quest.ExperienceRatio, 3).Pretty(),
                item,
                SFTools.sectomin(quest.AluSec),
                quest.RedQuest ? Resources.LogQuestRed : "",
                quest.QuestLocationString()
            );
            logMsg += Environment.NewLine;
        }

        this.Info(logMsg);
    }

    /// <summary>
    /// Buys beer until requiredAlu is covered. Returns true when no beer is needed or all purchases
    /// succeed, and false when too much is needed, buying is stopped or a purchase fails.
    /// </summary>
    private bool BuyBeerIfNecessary(double requiredAlu)
    {
        // Shortfall divided by 20 and rounded up. Example: required 45, current 10 gives 35 / 20 =
        // 1.75, so 2 beer; a result of zero or less means there is enough ALU.
        int beerNeeded = (int)Math.Ceiling((requiredAlu - this.Tavern.CurrentALU) / 20);
        if (beerNeeded <= 0)
        {
            return true;
        }

        // Refuses when more beer is needed than can be bought; nothing is bought in that case.
        var buyableBeer = this.Tavern.MaxBuyableBeer();
        if (beerNeeded > buyableBeer)
        {
            this.Warn($"We would need to buy {beerNeeded} beer, but can only buy {buyableBeer}");
            return false;
        }

        this.Info(Resources.LogBuyBeerBegin);
        // With BuyBeerSeparatly, only the needed amount is bought; otherwise every buyable beer is
        // bought.
        var beer = this.Settings.BuyBeerSeparatly ? beerNeeded : buyableBeer;
        for (int i = 0; i < beer; i++)
        {
            // Re-checked before each purchase, so a stopped account or exhausted beer ends the
            // loop with false.
            if (!this.Account.IsStarted || !this.Tavern.CanBuyOneBeer())
            {
                return false;
            }
            if (!this.Tavern.buyBeer())
            {
                return false;
            }

            if (!this.Settings.BuyBeerSeparatly)
            {
                this.InfoFmt(Resources.LogBuyBeerMultiple, i+1, beer);
            }
            else
            {
                this.InfoFmt(Resources.LogBuyBeerAllAtOnce, beer);
            }
        }

        return true;
    }

    /// <summary>
    /// Applies the configured full-bag handling after a warning; Ignore and any other value only
    /// warn.
    /// </summary>
    private void HandleFullBackpack()
    {
        this.Warn(Resources.inventarVollQuest);
        switch (this.Settings.TavernInventoryFull)
        {
            // Wait postpones DoTavern through nextTavernCheck, using AddMinutesRandom(10, 12).
            case TavernItemFullHandling.Wait:
                this.nextTavernCheck = DateTime.Now.AddMinutesRandom(10, 12);
                return;

            // Does one city-guard job only when the player has the mirror, but postpones in both
            // cases.
            case TavernItemFullHandling.DoCityguardIfMirror:
                if (Player.HasMirror)
                {
                    this.Account.Taskers.Cityguard.work(1);
                }
                this.nextTavernCheck = DateTime.Now.AddMinutesRandom(10, 12);
                return;

            // One city-guard job without postponing, so the next call may try again at once.
            case TavernItemFullHandling.DoCityguard:
                this.Account.Taskers.Cityguard.work(1);
                break;
        }
    }

    (Quest, string)? FindBestQuest(List<Quest> quests)
    {
        // Walks PreferPriority from its last entry to its first and returns the first quest any
        // mode yields, together with a label for the log; returns null for an empty list or when
        // no mode matches.
        Quest? rq = null;
        var dbgStr = "";
        if (quests.IsEmpty())
        {
            return null;
        }

        // Because of Reverse, the last configured entry is tried first; a mode that sets rq ends
        // the loop, while continue moves to the next mode without checking rq.
        foreach (var item in this.Settings.PreferPriority.AsEnumerable().Reverse())
        {
            // The label is rewritten for each mode, so the returned string belongs to the mode
            // that found the quest.
            dbgStr = item.Name;
            IItemEvaluator eval;
            switch (item.PrefMode)
            {
                case PreferMode.Normal:
                    var filter = quests;
                    //Equipment first
                    var mode = this.Settings.TavernMode;
                    dbgStr = mode.ToLocalizedString();

                    // SkipItemQuest narrows the list to quests without items, but only if at least
                    // one such quest exists; otherwise all quests stay.
                    if (this.Settings.SkipItemQuest)
                    {
                        if (filter.Any(a => a.Item == null))
                        {
                            filter = quests.Where(a => a.Item == null).ToList();
                        }
                    }

                    switch (mode)
                    {
                        // Gold mode: highest GoldRatio first; the secondary setting decides
                        // whether the XP ratio or the shorter duration (negated AluSec,
                        // descending) breaks ties next.
                        case TavernMode.Gold:
                            rq = filter.OrderByDescending(qu => qu.GoldRatio).
                                     ThenByDescending(qu => this.Settings.QuestGoldSecondary == TavernMode.XP ? qu.ExperienceRatio : -qu.AluSec).
                                     ThenByDescending(qu => this.Settings.QuestGoldSecondary == TavernMode.XP ? -qu.AluSec : qu.ExperienceRatio).
                                     First();
                            break;
                        case TavernMode.XP:
                            rq = filter.OrderByDescending(qu => qu.ExperienceRatio).
                                     ThenByDescending(qu => this.Settings.QuestXPSecondary == TavernMode.Gold ? qu.GoldRatio : -qu.AluSec).
                                     ThenByDescending(qu => this.Settings.QuestXPSecondary == TavernMode.Gold ? -qu.AluSec : qu.GoldRatio).
                                     First();
                            break;
                        case TavernMode.Time:
                            // Time mode: shortest quest first via negated AluSec, then the ratios
                            // in the order given by QuestTimeSecondary.
                            rq = filter.OrderByDescending(qu => -qu.AluSec).
                                     ThenByDescending(qu => this.Settings.QuestTimeSecondary == TavernMode.XP ? qu.ExperienceRatio : qu.GoldRatio).
                                     ThenByDescending(qu => this.Settings.QuestTimeSecondary == TavernMode.XP ? qu.GoldRatio : qu.ExperienceRatio).
                                     First();
                            break;
                        // Smart mode may switch to its alternate ranking when the best ratio is
                        // not above the average.
                        case TavernMode.Smart:
                            rq = this.GetSmartQuest(this.Settings.SmartType, filter);
                            break;

                        // None is a configuration error, and any unknown mode throws as well.
                        case TavernMode.None:
                            throw new ArgumentException("TavernMode falsch konfiguriert");

                        default:
                            throw new SwitchExpressionException(mode);
                    }
                        break;
                // Skipped when the bag is full. Quests rewarding the epic item bag win only when
                // some but not all quests offer it; otherwise the first quest with an epic item is
                // taken.
                case PreferMode.EpicItem:
                    if (this.Bag.IsFull)
                    {
                        continue;
                    }
                    var epicBagQuests = quests.Where(a => a.Item?.Position == ItemType.EpicItemBag).ToList();
                    if (!epicBagQuests.IsEmpty() && epicBagQuests.Count != quests.Count)
                    {
                        rq = epicBagQuests.First();
                    }
                    else
                    {
                        rq = quests.Find(a => a.Item?.isEpic == true);
                    }
                    break;
                // Needs an existing album; then takes the first quest whose monster is not yet in
                // it.
                case PreferMode.MonsterforSA:
                    if (Account.Album?.Exists != true)
                    {
                        continue;
                    }

                    rq = quests.Find((Quest quest) => !quest.hasAlbumMonster);
                    break;
                // Only with bag space: checks the account and, with EquipCompanion, its companions
                // in that order; the first fighter with a qualifying item decides.
                case PreferMode.BetterItem:
                    if (!this.Bag.IsFull)
                    {
                        EquippableFighter[] arr = this.Settings.EquipCompanion ? [Account, Account.CompanionWarrior, Account.CompanionMage, Account.CompanionScout] : [Account];
                        eval = IItemEvaluator.Instance;

                        foreach (var fighter in arr)
                        {
                            if (fighter is null)
                            {
                                continue;
                            }

                            // Keeps quests whose item this fighter can equip and that the
                            // evaluator calls useful against the item now in that slot, with a
                            // boost above MinItemBoostInPercent, best boost first.
                            var val = quests
                                  .Where(a => a.Item is not null)
                                  .Select(a => (a, a.Item))
                                  .Where(a => fighter.canEquipItem(a.Item) && eval.IsUsefulFor(fighter, a.Item, fighter.getItem(a.Item.Position)))
                                  .Select(a => (a.a, a.Item, eval.CheckItemBoost(fighter, a.Item)))
                                  .OfType<(Quest q, Item i, double val)>()
                                  .Where(a => a.val > this.Settings.MinItemBoostInPercent)
                                  .OrderByDescending(a => a.val)
                                  .ToArray();

                            if (!val.IsEmpty())
                            {
                                var chosen = val.First();
                                rq = chosen.q;
                                var chosenGem = chosen.i.Gem;

                                // Both branches end the fighter loop; a socketed gem only adds a
                                // note to the label.
                                if (chosenGem is null || chosenGem.GemType == GemType.None)
                                {
                                    break;
                                }

                                dbgStr += $" ({Resources.WithGem} {Enum.GetName(chosenGem.GemType)}) ";
                                break;
                            }

                        }
                    }

                    break;
                // Event mode ranks by the active event; event values not listed leave rq unset, so
                // the next mode is tried.
                case PreferMode.PlayEvents:
                    switch (Account.Event)
                    {
                        // The mushroom event, and the combination of all four events, pick the
                        // shortest quest, then sort by XP ratio and gold ratio.
                        case Event.MushroomEvent:
                        case Event.ExperienceEvent | Event.EpicEvent | Event.GoldEvent | Event.MushroomEvent:
                            rq = quests.OrderBy(qu => qu.AluSec).ThenByDescending(qu => qu.ExperienceRatio).ThenByDescending(qu => qu.GoldRatio).First();
                            break;
                        // Gold event: best gold ratio, then XP ratio, then shorter duration; the
                        // XP event mirrors this.
                        case Event.GoldEvent:
                            rq = quests.OrderByDescending(qu => qu.GoldRatio).ThenByDescending(qu => qu.ExperienceRatio).ThenBy(qu => qu.AluSec).First();
                            break;
                        case Event.ExperienceEvent:
                            rq = quests.OrderByDescending(qu => qu.ExperienceRatio).ThenByDescending(qu => qu.GoldRatio).ThenBy(qu => qu.AluSec).First();
                            break;
                        default:
                            rq = rq;
                            break;
                    }

                    break;
                // Skipped with a full bag; otherwise takes the first quest whose item is a shard
                // or one of the two key types.
                case PreferMode.KeysAndShards:
                    if (this.Bag.IsFull)
                    {
                        continue;
                    }
                    rq = quests.Find((Quest quest) => quest.Item?.Position is ItemType.Shard or ItemType.Dungeonkey or ItemType.ToiletKey);
                    break;
                // Needs bag space and a witch unlocked at the account's level; picks the first
                // quest whose item the server's witch accepts under the current sub-event.
                case PreferMode.ItemForWitch:
                    if (this.Bag.IsFull || !Witch.IsWitchAvailable(this.Account.getLevel()))
                    {
                        continue;
                    }

                    rq = quests.Find(q => q.Item != null && this.Account.Server.Witch.CanUseItem(q.Item, this.Account.SubEvent));
                    break;
                case PreferMode.RedQuests:
                    rq = quests.Find((Quest quest) => quest.RedQuest);
                    break;
                // A quest counts when some findable pet's requirements are met at its location at
                // the time the quest would finish, now plus AluSec seconds.
                case PreferMode.MissingPet:
                    rq = quests.FirstOrDefault(quest =>
                    {
                        var finishTime = DateTime.Now.AddSeconds(quest.AluSec);
                        return this.Account.PetCollection.Pets.Any(pet => pet.CanBeFound && pet.RequirementsMet(quest.QuestLocation, finishTime));
                    });

                    break;
                default:
                    break;
            }

            if (rq != null)
            {
                break;
            }
        }

        if (rq != null)
        {
            return (rq, dbgStr);
        }
        return null;
    }

    /// <summary>
    /// Starts the quest FindBestQuest picks, after gold-cap and bag-space checks, then updates the
    /// running ratio averages and may skip the quest's wait.
    /// </summary>
    private void StartQuest()
    {
        // OfType drops the null quest slots.
        var quests = this.Tavern.Quests.OfType<Quest>().ToList();
        var tup = this.FindBestQuest(quests);
        // Deconstructs the tuple; null means no mode matched.
        if (tup is not ({ } rq, { } dbgStr))
        {
            this.Error("No quest was chosen, every quest seemed unsuitable.");
            return;
        }

        // If the quest's gold would push the account over the server's cap, gold is spent through
        // SkillTool when Skills is on; otherwise the quest is not started.
        if (this.Account.Gold + rq.Gold > this.Account.Server.GetMaxGold())
        {
            if (this.Settings.Skills)
            {
                this.Account.SkillTool.skill(this.Account.EffectiveGold);
            }
            else if (!this.Settings.Skills)
            {
                this.WarnFmt(Resources.Goldstandzuhoch, this.Account.Server.GetMaxGold().Pretty());
                return;
            }
        }

        // Same bag rule as in DoTavern: handling other than Ignore stops here, while Ignore only
        // logs and continues.
        if (!Bag.MakeFreeSlot().HasValue)
        {
            if (Settings.TavernInventoryFull != TavernItemFullHandling.Ignore)
            {
                this.HandleFullBackpack();
                return;
            }
            else
            {
                this.Info(Resources.LogQuestStartItemFull);
            }
        }

        // Stops without updating the averages when the quest does not start.
        if (!Tavern.StartQuest(rq))
        {
            return;
        }

        this.InfoFmt(Resources.LogQuestStarted, rq.Index, dbgStr);
        // Only non-red quests feed the averages. Each candidate is folded into the old mean and
        // the largest result kept, so in effect the best ratio of this offer is added. Example:
        // XpAverage 2.0 over 3 quests and a best ratio of 4.0 give (2.0 * 3 + 4.0) / 4 = 2.5.
        if (quests.Any(q => !q.RedQuest))
        {
            this.Settings.XpAverage = Math.Round(quests.Where(q => !q.RedQuest).Select(q => (this.Settings.XpAverage * this.Settings.QuestCount + q.ExperienceRatio) / (this.Settings.QuestCount + 1)).Max(), 2);
            this.Settings.GoldAverage = Math.Round(quests.Where(q => !q.RedQuest).Select(q => (this.Settings.GoldAverage * this.Settings.QuestCount + q.GoldRatio) / (this.Settings.QuestCount + 1)).Max(), 2);
            // Counted once per started quest, after both averages have used the old count.
            this.Settings.QuestCount++;
        }

        // Order of preference: a free skip from the sub-event, then an hourglass when the quest
        // lasts at least SkipQuestsWithGlassMinutes, then mushrooms during happy hour when more
        // than MinMushrooms are held.
        if (this.Settings.SkipQuests && this.Account.SubEvent.HasFlag(SubEvent.SkipAdventure))
        {
            this.Tavern.skipQuest(SkipType.None);
        }
        else if (this.Settings.SkipQuestsWithGlass && this.Account.QuickSandGlassAmount > 0 && rq.AluSec / 60.0 >= this.Settings.SkipQuestsWithGlassMinutes)
        {
            this.Tavern.skipQuest(SkipType.Glass);
        }
        else if (Tavern.IsHappyHour && this.Settings.SkipQuestsWithMush && this.Settings.MinMushrooms < this.Account.Mushrooms)
        {
            this.Tavern.skipQuest(SkipType.Mushroom);
        }

    }

    /// <summary>
    /// Ranks by type.First and accepts the top quest only if its ratio beats the stored average
    /// times SmartMod; otherwise ranks by type.Alternate.
    /// </summary>
    private Quest? GetSmartQuest(SmartType type, List<Quest> questList)
    {
        IEnumerable<Quest> ranked = [];
        int bestId = 0;
        var average = 0.0;
        var bestRatio = 0.0;

        // ungültige smart Werte berichtigen (zB division by 0)
        if (double.IsNaN(this.Settings.XpAverage) || double.IsNaN(this.Settings.GoldAverage))
        {
            // Both averages are reset together, even if only one of them is NaN.
            this.Settings.XpAverage = 0;
            this.Settings.GoldAverage = 0;
            this.Warn("SMART-Durchschnittswerte ungültig! Zurückgesetzt auf 0");
        }

        // Time needs no average and returns straight away; None and Smart are not allowed as a
        // primary.
        switch (type.First)
        {
            case TavernMode.None:
            case TavernMode.Smart:
                throw new InvalidOperationException();
            case TavernMode.Time:
                return questList.OrderBy(qu => qu.AluSec)
                    .ThenByDescending(qu => this.Settings.QuestTimeSecondary == TavernMode.XP ? qu.ExperienceRatio : qu.GoldRatio)
                    .ThenByDescending(qu => this.Settings.QuestTimeSecondary == TavernMode.XP ? qu.GoldRatio : qu.ExperienceRatio)
                    .First();

            case TavernMode.XP:
                // The threshold is the running XP average scaled by the global SmartMod, e.g. 2.5
                // * 1.2 = 3.0.
                average = this.Settings.XpAverage * GlobalSettings.Settings.SmartMod;
                // Ties are broken by the secondary setting through a ThenBy overload that takes a
                // key and a flag.
                ranked = questList.OrderByDescending(qu => qu.ExperienceRatio)
                    .ThenBy(qu => this.Settings.QuestXPSecondary == TavernMode.Gold ? qu.GoldRatio : qu.AluSec, this.Settings.QuestXPSecondary == TavernMode.Gold)
                    .ThenBy(qu => this.Settings.QuestXPSecondary == TavernMode.Gold ? qu.AluSec : qu.GoldRatio, this.Settings.QuestXPSecondary != TavernMode.Gold);
                // ranked is a deferred query, so each First() call sorts again; bestId is kept for
                // the fallback log.
                bestId = ranked.First().Index;
                bestRatio = ranked.First().ExperienceRatio;
                break;

            case TavernMode.Gold:
                average = this.Settings.GoldAverage * GlobalSettings.Settings.SmartMod;
                ranked = questList.OrderByDescending(qu => qu.GoldRatio)
                    .ThenBy(qu => this.Settings.QuestGoldSecondary == TavernMode.XP ? qu.ExperienceRatio : qu.AluSec, this.Settings.QuestGoldSecondary == TavernMode.XP)
                    .ThenBy(qu => this.Settings.QuestGoldSecondary == TavernMode.XP ? qu.AluSec : qu.ExperienceRatio, this.Settings.QuestGoldSecondary != TavernMode.XP);
                bestId = ranked.First().Index;
                bestRatio = ranked.First().GoldRatio;
                break;
        }

        // Strictly above: a ratio equal to the threshold falls back.
        if (bestRatio > average)
        {
            IniFile.Instance.RequestSave();
            return ranked.First();
        }

        // Logs by how much the best ratio missed, both absolutely and in percent. Example: average
        // 3.0 and bestRatio 2.4 give 0.6 and 100 - 80 = 20%.
        this.InfoFmt(Resources.SmartFallback,
            type.Alternate.ToLocalizedString(),
            type.First.ToLocalizedString(),
            type.First.ToLocalizedString(),
            bestId,
            Math.Round(average - bestRatio, 2),
            Math.Round(100.0 - (bestRatio / average) * 100.0, 2));

        // The alternate uses the same orderings as the primaries; None, Smart or unknown values
        // throw.
        return type.Alternate switch
        {
            TavernMode.None or TavernMode.Smart => throw new InvalidOperationException(),
            TavernMode.Time => questList.OrderBy(qu => qu.AluSec).
                                   ThenByDescending(qu => this.Settings.QuestTimeSecondary is TavernMode.XP ? qu.ExperienceRatio : qu.GoldRatio).
                                   ThenByDescending(qu => this.Settings.QuestTimeSecondary == TavernMode.XP ? qu.GoldRatio : qu.ExperienceRatio).
                                   First(),
            TavernMode.XP => questList.OrderByDescending(qu => qu.ExperienceRatio).
                                   ThenBy(qu => this.Settings.QuestXPSecondary == TavernMode.Gold ? qu.GoldRatio : qu.AluSec, this.Settings.QuestXPSecondary == TavernMode.Gold).
                                   ThenBy(qu => this.Settings.QuestXPSecondary == TavernMode.Gold ? qu.AluSec : qu.GoldRatio, this.Settings.QuestXPSecondary != TavernMode.Gold).
                                   First(),
            TavernMode.Gold => questList.OrderByDescending(qu => qu.GoldRatio).
                                   ThenBy(qu => this.Settings.QuestGoldSecondary == TavernMode.XP ? qu.ExperienceRatio : qu.AluSec, this.Settings.QuestGoldSecondary == TavernMode.XP).
                                   ThenBy(qu => this.Settings.QuestGoldSecondary == TavernMode.XP ? qu.AluSec : qu.ExperienceRatio, this.Settings.QuestGoldSecondary != TavernMode.XP).
                                   First(),
            _ => throw new SwitchExpressionException(type.Alternate),
        };
    }

    #endregion
}
