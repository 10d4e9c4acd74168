
/*
 * Keeps an account's expedition state current from server response strings, each split into fields
 * by SFTools.MakeList and parsed with Convert. Event times and offered expeditions are stored
 * directly, while halftime, monster, state and crossroad updates all write into one lazily created
 * _Active expedition. Active exposes that object only while the account's current action is an
 * expedition. Malformed data is logged and then either skipped or replaced by a default.
 * updateState adds heroism to encounters already loaded by updateCrossRoad, so the crossroad
 * update has to run first for the bonus to stay.
 */
namespace TorleLix.Common;

public sealed class ExpeditionsEvent(Account a) : BaseClass("Expeditions")
{
    public DateTime? Start { get; set; }

    public DateTime? End { get; set; }
    public List<AvailableExpedition> Available { get; set; } = new();

    /// <summary>
    /// Created on demand by whichever update method runs first, and kept even when the account is
    /// doing something else.
    /// </summary>
    internal Expedition? _Active { get; set; } = null;

    public Expedition? Active => Account.CurrentAction == ActionType.Expedition ? _Active : null;


    private Account Account { get; } = a;

    /// <summary>
    /// Needs both bounds; the comparisons are strict and use local time, so the exact start or end
    /// instant counts as not ongoing.
    /// </summary>
    public bool IsEventOngoing()
    {
        var currentTime = DateTime.Now;
        if (Start is not null && End is not null && Start < currentTime && End > currentTime)
            return true;
        return false;
    }

    /// <summary>
    /// Expects the start and end as the first two fields, converted to local time by the server;
    /// with fewer fields the times stay unchanged and an error is logged.
    /// </summary>
    public void updateTimes(string expeditionevent)
    {
        var args = SFTools.MakeList(expeditionevent);
        if (args.Count >= 2)
        {
            // Writes through the account's tavern expeditions object rather than through this
            // instance's own properties.
            Account.Tavern.Expeditions.Start = Account.Server.GetLocalTime(Convert.ToInt32(args[0]));
            Account.Tavern.Expeditions.End = Account.Server.GetLocalTime(Convert.ToInt32(args[1]));
        }
        else
        {
            Account.Log.writeLog($"Bad expedition event times: {expeditionevent}. Size: {args.Count}",
                LogWeight.Error, LogSource.Tavern);
        }
    }

    /// <summary>
    /// Expects groups of eight fields; with fewer than two fields the list is left untouched.
    /// </summary>
    public void updateAvailable(string expeditions)
    {
        var args = SFTools.MakeList(expeditions);
        if (args.Count >= 2)
        {
            // A count that is not a multiple of eight only warns; full groups are still read and
            // the trailing partial group is skipped below.
            if (args.Count % 8 != 0)
            {
                Account.Log.writeLog($"Available expeditions have weird size: {expeditions}. Size: {args.Count}", LogWeight.Warn, LogSource.Tavern);
            }

            // The old list is discarded only after the minimum size check passes.
            Available.Clear();
            // With 12 fields the loop reads the group at 0 and then finds only 4 fields at 8,
            // which it logs and skips.
            for (var i = 0; i < args.Count; i += 8)
            {
                var e = args.Skip(i).Take(8).ToList();
                if (e.Count < 8)
                {
                    Account.Log.writeLog($"Invalid available expedition: {string.Join("/", e)}", LogWeight.Warn, LogSource.Tavern);
                    continue;
                }

                // A group with an unknown target or location is dropped entirely instead of being
                // mapped to a default.
                if (!Enum.IsDefined(typeof(ExpeditionThing), Convert.ToInt32(e[0])))
                {
                    Account.Log.writeLog("Invalid expedition thing: " + e[0], LogWeight.Warn, LogSource.Tavern);
                    continue;
                }
                if (!Enum.IsDefined(typeof(QuestLocation), Convert.ToInt32(e[4])))
                {
                    Account.Log.writeLog("Invalid expedition location 1: " + e[4], LogWeight.Warn, LogSource.Tavern);
                    continue;
                }
                if (!Enum.IsDefined(typeof(QuestLocation), Convert.ToInt32(e[5])))
                {
                    Account.Log.writeLog("Invalid expedition location 3: " + e[5], LogWeight.Warn, LogSource.Tavern);
                    continue;
                }

                // Reads fields 0, 4, 5, 6 and 7 of the group.
                Available.Add(new AvailableExpedition()
                {
                    Target = (ExpeditionThing)Convert.ToInt32(e[0]),
                    Location1 = (QuestLocation)Convert.ToInt32(e[4]),
                    Location2 = (QuestLocation)Convert.ToInt32(e[5]),
                    AluSec = Convert.ToInt32(e[6]),
                    Special = (ExpeditionSpecial)Convert.ToInt32(e[7]),
                });
            }
        }
    }

    public void updateHalfTime(string expeditionhalftime)
    {
        var args = SFTools.MakeList(expeditionhalftime);
        if (args.Count > 0)
        {
            // Creates the active expedition if none exists yet.
            var a = _Active ??= new();
            // The boss id is stored negated.
            a.HalftimeForBossId = -Convert.ToInt64(args[0]);
            var availableRewards = new List<Reward>();
            // Reads reward pairs from fields 1 and 2, then 3 and 4, and so on; with four fields
            // only the pair at 1 and 2 is read and field 3 is ignored.
            for (int i = 2; i < args.Count; i += 2)
            {
                availableRewards.Add(new Reward(Convert.ToInt64(args[i - 1]), Convert.ToInt64(args[i])));
            }

            a.Rewards = availableRewards;
        }
        else
        {
            Account.Log.writeLog($"Empty expeditionhalftime response: {expeditionhalftime}. Size: {args.Count}", LogWeight.Error, LogSource.Tavern);
        }
    }

    public void updateMonster(string expeditionmonster)
    {
        var args = SFTools.MakeList(expeditionmonster);
        if (args.Count >= 2)
        {
            var a = _Active ??= new Expedition();
            // An empty item field defaults to 3.
            var items = args[1] != "" ? Convert.ToInt32(args[1]) : 3;

            a.Boss = new ExpeditionBoss()
            {
                Id = Convert.ToInt64(args[0]),
                Items = items
            };
        }
        else
        {
            Account.Log.writeLog($"Short expeditionmonster response: {expeditionmonster}. Size: {args.Count}", LogWeight.Error, LogSource.Tavern);
        }
    }

    public void updateState(string expeditionstate)
    {
        var args = SFTools.MakeList(expeditionstate);
        // Needs at least 17 fields, since the busy times come from fields 15 and 16.
        if (args.Count >= 17)
        {
            var a = _Active ??= new();

            a.CurrentFloor = Convert.ToInt32(args[0]);
            a.FloorStage = Convert.ToInt32(args[2]);

            // An unknown target is logged and the previous TargetThing is left in place.
            var targetNum = Convert.ToInt32(args[3]);
            if (Enum.IsDefined(typeof(ExpeditionThing), targetNum))
            {
                a.TargetThing = (ExpeditionThing)targetNum;
            }
            else
            {
                Account.Log.writeLog("Invalid expedition target: " + args[3], LogWeight.Warn, LogSource.Tavern);
            }

            a.TargetCurrent = Convert.ToInt32(args[7]);
            a.TargetAmount = Convert.ToInt32(args[8]);
            a.Heroism = Convert.ToInt32(args[13]);

            a.BusyStart = Account.Server.GetLocalTime(Convert.ToInt32(args[15]));
            a.BusyUntil = Account.Server.GetLocalTime(Convert.ToInt32(args[16]));

            // Fields 9 to 12 are the four held items; unknown values become
            // ExpeditionThing.Unknown rather than being dropped, so the list keeps four entries.
            a.Items = args.Skip(9).Take(4).Select(item => Convert.ToInt32(item)).Select(item =>
            {
                if (Enum.IsDefined(typeof(ExpeditionThing), item))
                {
                    return (ExpeditionThing)item;
                }

                Account.Log.writeLog($"Invalid expedition item: {item}", LogWeight.Warn, LogSource.Tavern);
                return ExpeditionThing.Unknown;
            }).ToList();

            if (a.BusyUntil is {} busyUntil)
            {
                a.BusyUntil = busyUntil;
                // Only pushes the account's busy time later, never earlier.
                if (busyUntil > Account.BusyUntil)
                {
                    Account.BusyUntil = busyUntil;
                }
            }

            // Adds 10 heroism to each encounter whose required bounty is among the held items; the
            // bonus lands on the current encounter list, which updateCrossRoad replaces with fresh
            // values.
            foreach (var e in a.Encounters)
            {
                var possibleBounty = e.Type.RequiredBounty();
                if (possibleBounty is {} bounty && a.Items is {} items
                               && items.Any(item => item == bounty))
                {
                    e.Heroism += 10;
                }
            }

            // Only this update notifies account listeners; the other expedition updates change
            // state silently.
            Account.NotifyPropertyChanged(nameof(Account.Tavern));
        }
        else
        {
            Account.Log.writeLog($"Short expedition state: {expeditionstate}. Size: {args.Count}", LogWeight.Error, LogSource.Tavern);
        }
    }

    public void updateCrossRoad(string expeditioncrossroad)
    {
        var args = SFTools.MakeList(expeditioncrossroad);
        // An odd count only warns; the lone last field is then skipped inside the loop.
        if (args.Count % 2 != 0)
        {
            Account.Log.writeLog("weird encounters: " + expeditioncrossroad, LogWeight.Warn, LogSource.Tavern);
        }
        var a = _Active ??= new();
        // Always starts a new list, so the encounters of an earlier crossroad and any heroism
        // bonus added by updateState are dropped.
        a.Encounters = new List<ExpeditionEncounter>();
        for (var i = 0; i < args.Count; i += 2)
        {
            var e = args.Skip(i).Take(2).ToList();
            if (e.Count != 2)
            {
                Account.Log.writeLog("Short encounters: " + expeditioncrossroad, LogWeight.Warn, LogSource.Tavern);
                continue;
            }

            var encounterNum = Convert.ToInt32(e[0]);
            ExpeditionThing encounter;
            // Unknown encounter types are kept as Unknown so the encounter's position in the list
            // is preserved.
            if (!Enum.IsDefined(typeof(ExpeditionThing), encounterNum))
            {
                Account.Log.writeLog($"Invalid encounter on crossroad: {encounterNum}", LogWeight.Warn, LogSource.Tavern);
                encounter = ExpeditionThing.Unknown;
            }
            else
            {
                encounter = (ExpeditionThing)encounterNum;
            }

            a.Encounters.Add(new ExpeditionEncounter()
            {
                Type = encounter,
                Heroism = Convert.ToInt32(e[1]),
            });
        }
    }
}
