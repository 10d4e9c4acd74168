/*
 * Runs three per-account jobs on System.Timers timers, whose Elapsed handlers fire on thread-pool
 * threads: fortress resource gathering, underworld resource gathering, and starting a guild raid
 * at a set time. The constructor wires the handlers, refreshes a recurring raid date and sets the
 * raid timer's interval, but nothing ticks until StartAll is called. Each handler rereads account
 * and global settings on every tick and stops its own timer once its job is switched off. The
 * gathering handlers set their next interval through StopTimer and StartTimer. PauseTimers stops
 * the running timers and arms a one-shot timer that restarts them.
 */
using Timer = System.Timers.Timer;
using TorleLix.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Timers;

namespace TorleLix.Common {
    public class AccountTimers : GameElement {
        public System.Timers.Timer UnderworldTimer { get; private set; }
        public System.Timers.Timer FortressTimer { get; private set; }
        public System.Timers.Timer GuildRaidTimer { get; private set; }
        /// <summary>
        /// Holds the same three objects as the properties; StartAll, StopAll and PauseTimers only
        /// reach timers listed here.
        /// </summary>
        private readonly Timer[] AllTimers;

        /// <summary>
        /// Acts only when the stored start is in the past or more than 12 hours ahead, and
        /// recurring raids are on. It flags the raid, then searches from tomorrow at the set time
        /// of day to the first matching weekday, which is one to seven days away. Example: on a
        /// Monday with Wednesday 20:00 set, it tries Tuesday 20:00, then stores Wednesday 20:00;
        /// with Monday set, it stores next Monday.
        /// </summary>
        public void UpdateReoccuringRaid() { //Fill with actual data, if recurring
            if (Account.Settings.StartGuildRaidDateTime < DateTime.Now || Account.Settings.StartGuildRaidDateTime > (DateTime.Now.AddHours(12))) {
                if (Account.Settings.StartReoccuringGuildRaid) {
                    Account.Settings.StartGuildRaid = true;
                    var dt = DateTime.Today.AddDays(1).Add(Account.Settings.StartReoccuringGuildRaidTime);

                    while (dt.DayOfWeek != Account.Settings.StartReoccuringGuildRaidDay) dt = dt.AddDays(1);
                    Account.Settings.StartGuildRaidDateTime = dt;
                }
            }
        }
        public AccountTimers(Account acc) : base("AccountTimers", acc) {
            FortressTimer = new System.Timers.Timer() { AutoReset = true };
            FortressTimer.Elapsed += FortressTimer_Elapsed;

            UnderworldTimer = new System.Timers.Timer() { AutoReset = true };
            UnderworldTimer.Elapsed += UnderworldTimer_Elapsed;

            GuildRaidTimer = new System.Timers.Timer();
            GuildRaidTimer.Elapsed += StartRaidTaimer_Elapsed;

            UpdateReoccuringRaid();

            if (Account.Settings.StartGuildRaid) {
                if (DateTime.Now <= Account.Settings.StartGuildRaidDateTime.AddMinutes(4)) { //if 4 minutes has not passed, raid is still startable
                    // Example: a start 90 minutes ahead gives 5,400,000 ms, counted from when the
                    // timer is started.
                    double interval = Account.Settings.StartGuildRaidDateTime.Subtract(DateTime.Now).TotalMilliseconds;
                    // A start time that passed less than 4 minutes ago gives a negative
                    // difference, so the timer uses 1000 ms instead. Example: a start 2 minutes
                    // ago gives -120000, which becomes 1000. Outside that window the timer stops
                    // at its first tick.
                    GuildRaidTimer.Interval = interval > 0 ? interval : 1000;
                }
            }

            AllTimers = new Timer[] { UnderworldTimer, FortressTimer, GuildRaidTimer};
        }


        #region TimerAdjust

        public void StartAll() {
            foreach (var timer in AllTimers) {
                timer?.Start();
            }
        }
        public void StopAll() {
            foreach (var timer in AllTimers) {
                StopTimer(timer);
            }
        }

        public static void StopTimer(Timer timer) {
            if (timer != null && timer.Enabled) {
                timer.Stop();
            }
        }
        /// <summary>
        /// Timers that were not running stay stopped. Resumed timers keep their interval, except
        /// the raid timer, whose interval becomes the pause length: pausing at 10:00 until 10:30
        /// restarts it with 1,800,000 ms. The restarts run as queued closures from a single
        /// one-shot timer.
        /// </summary>
        public void PauseTimers(DateTime until) { // Stop all timers with action and add 
            List<Action> timers = new List<Action>();
            foreach (var t in AllTimers) {
                if(t != null && t.Enabled) {
                    t.Stop();
                    double interval = t.Interval;
                    if(t == GuildRaidTimer) {
                        interval = (until - DateTime.Now).TotalMilliseconds;
                    }
                    // Each foreach iteration captures its own t. triggerImmediately is decided at
                    // pause time: true when a tick would have fallen inside the pause.
                    bool missedTick = DateTime.Now.AddMilliseconds(t.Interval) < until;
                    timers.Add(() => StartTimer(t, missedTick, interval));
                }
            }

            if(timers.Count == 0) {
                return;
            }
            var tim = new Timer() { AutoReset = false };
            tim.Elapsed += (sender, e) => {
                foreach (var a in timers) {
                    a.Invoke();
                }
            };
            // If until has already passed, the span is zero or less, which the Timer rejects, so
            // the 1 ms floor resumes the timers at once.
            tim.Interval = Math.Max(1, (until - DateTime.Now).TotalMilliseconds);
            tim.Start();
        }

        /// <summary>
        /// An enabled timer that already has the requested positive interval is left alone, so its
        /// countdown is not restarted. An interval of zero or below becomes 1 ms, which fires
        /// almost at once. Larger values are capped at int.MaxValue ms (about 24.8 days), the
        /// Timer's limit.
        /// </summary>
        public void StartTimer(Timer timer, bool triggerImmediately, double interval = 0) {
            if (interval > 0)
            {
                if (timer.Enabled && interval == timer.Interval)
                {
                    return;
                }
                else
                {
                    // On a running timer, assigning Interval restarts its countdown from now.
                    timer.Interval = interval > int.MaxValue ? int.MaxValue : interval;
                }
            }
            else {
                timer.Interval = 1;
            }

            // triggerImmediately only counts when this call starts the timer; the handler then
            // also runs right away on the caller's thread.
            if (!timer.Enabled) {
                timer.Start();
                if (triggerImmediately) CallElapsed(timer);
            }
        }
        /// <summary>
        /// Calls the handler for the given timer with null arguments, which the handlers never
        /// read; any other timer is ignored.
        /// </summary>
        public void CallElapsed(System.Timers.Timer timer) {
            if (timer == FortressTimer) {
                FortressTimer_Elapsed(null, null);
            }
            else if (timer == GuildRaidTimer) {
                StartRaidTaimer_Elapsed(null, null);
            } else if (timer == UnderworldTimer) {
                UnderworldTimer_Elapsed(null, null);
            }
        }
        #endregion

        #region Elapsed
        private void FortressTimer_Elapsed(object sender, ElapsedEventArgs e) {
            try {
                // These cases end the tick without stopping the timer, so it keeps ticking at its
                // current interval.
                if (Account.Settings.GatherFortressItems == FortressItemType.None || Account.Taskers.Fortress.isNowNoFortressTime()) 
                    return;
                if (Account.Settings.GatherFortressTime.TotalMilliseconds == 0 || !Account.IsStarted) {
                    StopTimer(FortressTimer);
                    return;
                }
                // Clamping keeps lowerBound at or below upperBound, as Random.Next(min, max)
                // requires. With MinWaitTime 5000, both bounds are 5000 and Next returns 5000.
                // With 0 or less, they are 0 and 1 and Next returns 0.
                int lowerBound = Math.Max(GlobalSettings.Settings.MinWaitTime, 0);
                int upperBound = Math.Max(GlobalSettings.Settings.MinWaitTime, 1);
                lowerBound = Math.Min(lowerBound, upperBound);
                // Resets only when the interval lies outside the gather time plus the bounds.
                // Example: a 30-minute gather time with MinWaitTime 5000 accepts only 1,805,000
                // ms, so a fresh timer at the 100 ms default is reset.
                if (FortressTimer.Interval > Account.Settings.GatherFortressTime.TotalMilliseconds + upperBound
                    || FortressTimer.Interval < Account.Settings.GatherFortressTime.TotalMilliseconds + lowerBound) {
                    // Stopping first keeps StartTimer from returning early, so it applies the new
                    // interval and starts the timer.
                    StopTimer(FortressTimer);
                    StartTimer(FortressTimer, false, Account.Settings.GatherFortressTime.TotalMilliseconds + Random.Shared.Next(lowerBound, upperBound));
                }

                bool noGathering = Account.Taskers.Fortress.isNowNoFortressTime() || Account.Settings.GatherFortressItems == FortressItemType.None;

                if (noGathering) { 
                    StopTimer(FortressTimer);
                    return;
                }
                if (Account.Fortress.ExpandFinishedAlready)
                    Account.Fortress.Buildings[Account.Fortress.ExpandBuilding].finishBuild(false);

                foreach (FortressItemType fit in Account.Settings.GatherFortressItems.GetFlags()
                    .OfType<FortressItemType>().Where(f => f != FortressItemType.None)) {
                    FortressBuilding building = Account.Fortress.Buildings.Values.First(b => b.ItemType == fit);
                    // Gathers only from buildings above level 0, and only while
                    // ExpandFinishedAlready is false and the building is not ExpandBuilding.
                    if (building.Level > 0)
                        if (!Account.Fortress.ExpandFinishedAlready && Account.Fortress.ExpandBuilding != building.BuildingType)
                            Account.Fortress.Resources[fit].Gather();
                }
                
                if (Account.Fortress.GemSearchFinishedAlready)
                    ((FortressBuildingGemMine)Account.Fortress.Buildings[FortressBuildingType.GemMine]).finishSearch(false);

            } catch (NotLoggedInException) { }

        }
        private void StartRaidTaimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // No raid due (none set, or its 4-minute window is over): the timer would only tick
                // at its default 100 ms, so it stops like the other timers do.
                if (!Account.Settings.StartGuildRaid || DateTime.Now > Account.Settings.StartGuildRaidDateTime.AddMinutes(4))
                {
                    StopTimer(GuildRaidTimer);
                    return;
                }
                // Sleep time skips the tick without stopping the timer, so it ticks again after
                // its interval.
                if (GlobalSettings.Settings.IsCurrentlySleepNightTime)
                {
                    return;
                }
                Account.Log.writeLog("Just reached the elapsed event of raid timer", LogWeight.Debug, LogSource.Guild);
                if (Account.Settings.StartGuildRaid && Account.Guild != null && DateTime.Now >= Account.Settings.StartGuildRaidDateTime)
                {
                    if (DateTime.Now <= Account.Settings.StartGuildRaidDateTime.AddMinutes(4))
                    { //if 4 minutes has not passed, raid is still startable
                        StartFightResult result = Guild.StartRaid(Account);
                        // Only Ok clears StartGuildRaid, so the next tick stops the timer. Other
                        // results leave it set, and later ticks retry until the 4-minute window
                        // closes. Example: when the constructor set 1000 ms, ticks come every
                        // second. With a future start, the next tick comes a full interval later,
                        // past the window, and stops the timer.
                        switch (result)
                        {
                            case StartFightResult.ERR_GUILD_FIGHT_TOO_EXPENSIVE:
                                Account.Log.writeLog(Properties.Resources.ErrGuildFightTooExpensive, LogWeight.Info, LogSource.Guild);
                                break;
                            case StartFightResult.ERR_NO_PERMISSION:
                                Account.Log.writeLog(Properties.Resources.ErrGuildRaidNoPermission, LogWeight.Warn, LogSource.Guild);
                                break;
                            case StartFightResult.Ok:
                                Account.Log.writeLog(String.Format(Properties.Resources.RaidStarted, Account.Guild.NextRaid.ToLocalizedString()), LogWeight.Info, LogSource.Guild);
                                Account.Settings.StartGuildRaid = false;
                                break;
                            default:
                                Account.Log.writeLog($"{Properties.Resources.ErrGuildFight}: {result}", LogWeight.Error, LogSource.Guild);
                                break;
                        }
                    }
                }
            }
            catch (NotLoggedInException) { }
        }

        private void UnderworldTimer_Elapsed(object sender, ElapsedEventArgs e) {
            try {
                if (GlobalSettings.Settings.IsCurrentlySleepNightTime)
                {
                    return;
                }
                if(Account.Settings.GatherUnderworldItems == UnderworldItemType.None || 
                    Account.Taskers.Underworld.isNowNoUnderworldTime() || !Account.Underworld.IsEnabled) { 
                    StopTimer(UnderworldTimer);
                    return;
                }
                if(Account.Settings.GatherUnderworldTime.TotalMilliseconds == 0) {
                    StopTimer(UnderworldTimer);
                    return;
                }
                // upperBound is capped at 1000 and lowerBound is lowered to match, so both end
                // equal. Example: MinWaitTime 5000 gives 1000 and 1000, and Next returns 1000;
                // MinWaitTime 300 gives 300.
                int lowerBound = GlobalSettings.Settings.MinWaitTime;
                int upperBound = Math.Min(GlobalSettings.Settings.MinWaitTime, 1000);
                if(lowerBound > upperBound) {
                    lowerBound = upperBound;
                }
                // Unlike the fortress handler, this one reschedules on every tick, measuring the
                // next interval from now.
                StopTimer(this.UnderworldTimer);
                StartTimer(this.UnderworldTimer, false, Account.Settings.GatherUnderworldTime.TotalMilliseconds + Random.Shared.Next(lowerBound, upperBound));
                if (this.Account.Underworld.IsUpgradeFinishable()) {
                    this.Account.Underworld.Buildings[this.Account.Underworld.BuildingUpgrade].finishBuild();
                }
                foreach (UnderworldItemType fit in Account.Settings.GatherUnderworldItems.GetFlags().OfType<UnderworldItemType>()) {
                    if(fit == UnderworldItemType.None) {
                        continue;
                    }
                    UnderworldBuilding building = Account.Underworld.Buildings.Values.First(b => b.ItemType == fit);
                    if (building.Level > 0)
                    {
                        //If gold production building cannot expand, gather resource as usual
                        //or the only running building is not gold
                        //Otherwise, wait until gold finishes expanding
                        if (Account.Underworld.BuildingUpgrade == UnderworldBuildingType.None ||
                            Account.Underworld.BuildingUpgrade != building.BuildingType || //Selected resource is not in progress
                            ((fit == UnderworldItemType.Gold) && (Account.Underworld.Buildings[UnderworldBuildingType.GoldPit].Level >= 25))) 
                        { //If gold cannot be expanded
                            // The resource is looked up by the flag's name, so
                            // UnderworldResourceType needs a member of the same name, or
                            // Enum.Parse throws ArgumentException.
                            Account.Underworld.Resources[Enum.Parse<UnderworldResourceType>(fit.ToString())].Gather();
                        }
                        
                    }
                }
            } catch (NotLoggedInException) { }
        }
        #endregion

    }
}
