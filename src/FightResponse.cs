/*
 * Writes the outcome of a finished fight to the account log as two entries for the arena or one
 * for a dungeon or portal. A FightResponse holds the reward, the rounds and the account, and its
 * log methods build text from the first and last rounds. Rounds must be non-empty, because
 * Rounds[0] and Last() throw on an empty array. LogDungeon rewrites the Foe of every round, and
 * the rest of that method reads the new value.
 */
using System;
using System.Linq;
using System.Text;
using TorleLix.Properties;

namespace TorleLix.Common
{
    public sealed record FightResponse(BattleReward Reward, FightRound[] Rounds, Account Acc)
    {
        /// <summary>
        /// Logs the stats line from GetStatsString as one entry, then both sides' life at the start
        /// and at the end of the fight as a second entry.
        /// </summary>
        public void LogArena()
        {
            Acc.Log.Info(GetStatsString(), LogSource.Arena);

            var sb = new StringBuilder();

            sb.AppendLine(string.Format(Resources.ArenaFightBegin, Rounds[0].YourStartLife.Pretty(), Rounds[0].FoeStartLife.Pretty()));
            sb.AppendLine(string.Format(Resources.ArenaFightEnd, Rounds.Length, Rounds.Last().YourNewLife.Pretty(), Rounds.Last().FoeNewLife.Pretty()));
            Acc.Log.Info(sb.ToString(), LogSource.Arena);
        }
        public void LogDungeon(Dungeon dungeon)
        {
            // After a win the message shows the step fought and the new step; for example, with
            // Progress 5 it shows 4 and 5.
            var progress = Reward.Won ? dungeon.Progress - 1 : dungeon.Progress;

            // Use the monster fought as the foe of every round before logging: after a win the
            // progress has moved on, so it is the previous one.
            if ((Reward.Won ? dungeon.PreviousMonster : dungeon.CurrentMonster) is Monster m)
            {
                foreach (var r in Rounds)
                    r.Foe = m;
            }

            var sb = new StringBuilder();

            if (Reward.Won && dungeon.Completed)
            {
                sb.AppendLine(string.Format(Resources.DungeonCompleted, dungeon.Type.ToLocalizedString()));
            }
            else
            {
                sb.AppendLine(string.Format(Reward.Won ? Resources.DungeonErfolg : Resources.DungeonNiederlage, dungeon.Type.ToLocalizedString(), progress, dungeon.Progress));
            }

            string you = "";

            foreach (var round in Rounds)
            {
                // A header with both names and start lives is written only when the fighter on
                // your side changes, so consecutive rounds with the same fighter share one header.
                if (you != round.You.getName())
                {
                    you = round.You.getName();
                    sb.AppendLine(round.You.getName() + " (" + round.YourStartLife.Pretty() + ") <=> " + round.Foe.getName() + " (" + round.FoeStartLife.Pretty() + ")");
                }
                sb.AppendLine(round.YourNewLife.Pretty() + " <=> " + round.FoeNewLife.Pretty());
            }

            var lastround = Rounds.Last();

            //Show how much life is left of the boss
            if (lastround.FoeNewLife < 0 || lastround.Foe.getLife() == 0)
                sb.AppendLine(Resources.Restleben + ": " + lastround.YourNewLife.Pretty() + " <=> " + lastround.FoeNewLife.Pretty());
            else
            {
                // For example, 2500 left of 10000 gives 25, rounded to two decimals.
                double bossPercLife = ((double)lastround.FoeNewLife / lastround.Foe.getLife()) * 100;
                bossPercLife = Math.Round(bossPercLife, 2);

                sb.AppendLine(Resources.Restleben + ": " + lastround.YourNewLife.Pretty() + " <=> " + lastround.FoeNewLife.Pretty() + " (" + bossPercLife + "%)");
            }

            // Portal dungeons log to the Portal source; every other type logs to Dungeon.
            var source = dungeon.Type switch
            {
                DungeonType.Portal => LogSource.Portal,
                _ => LogSource.Dungeon
            };

            Acc.Log.Info(sb.ToString(), source);
        }
        public string GetStatsString()
        {
            // Uses the first round's foe name and the localized result, followed by the standard
            // reward line with mushrooms hidden and zero values shown.
            return string.Format(Resources.Arenaattack, Rounds[0].Foe.getName(), Reward.LocalizedResultString) + Environment.NewLine
                + Reward.getStandardRewardLogString(showMushrooms: false, showZero: true);
        }
    }

    /// <summary>
    /// Stores one round's fighters, life before and after, and damage types; the setters stay
    /// public so that LogDungeon can replace Foe afterwards.
    /// </summary>
    public class FightRound : BaseClass
    {
        public FightRound() : base("FightRound")
        {
        }
        /// <summary>
        /// The arguments give the foe's damage before yours, which is the opposite order from the
        /// properties.
        /// </summary>
        public FightRound(IFighter you, long yourStartLife, long yourNewLife, IFighter foe, long foeStartLife, long foeNewLife, DamageType foeDamage, DamageType yourDamage) : base("FightRound")
    {
            You = you;
        YourStartLife = yourStartLife;
        YourNewLife = yourNewLife;
        Foe = foe;
        FoeStartLife = foeStartLife;
        FoeNewLife = foeNewLife;
        FoeDamage = foeDamage;
        YourDamage = yourDamage;
    }
        public long YourStartLife { get; set; }
        public long YourNewLife { get; set; }
        public IFighter Foe { get; set; }
        public long FoeStartLife { get; set; }
        public long FoeNewLife { get; set; }
        public IFighter You { get; set; }
        public DamageType FoeDamage { get; set; }
        public DamageType YourDamage { get; set; }
    }
}
