/*
 * Holds one dungeon fight result: the rounds, the reward, and the dungeon level before and after
 * the fight. The levels are read from the account's dungeon collection for the dungeon named by
 * the command. The constructor also swaps each round's foe for the dungeon's previous monster and
 * may send a store command. WriteDungeonToLog turns that data into a round-by-round log entry.
 */
using System;
using System.Linq;
using System.Text.Json.Serialization;

namespace TorleLix.Common {
    public class BaseDungeonFightResponse : BaseResponse {
        #region Properties

        [JsonInclude]
        public virtual FightRound[] Rounds { get; protected set; }
        [JsonInclude]
        public virtual int OldLevel { get; protected set; }
        [JsonInclude]
        public virtual int NewLevel { get; protected set; }
        [JsonInclude]
        public virtual BattleReward Reward { get; protected set; }
        protected DungeonType CalledDungeon { get; private set;}
        #endregion

        public BaseDungeonFightResponse(BattleReward reward, FightRound[] fight, Account acc, EnterBaseDungeonCommand c) : base(acc, c, "") {
            Rounds = fight.ToArray();
            Reward = reward;
            this.CalledDungeon = c.Name();

            Dungeon dungeon = Account.DungeonCollection[CalledDungeon];
            // With no dungeon entry, the constructor stops here, leaving both levels at 0 and the
            // rounds' foes as sent.
            if (dungeon == null)
                return;
            NewLevel = dungeon.Progress;
            // Progress is read after the fight, so a win means one level was gained: progress 7
            // after a win gives 6 to 7, and after a loss gives 7 to 7.
            OldLevel = Reward.Won ? NewLevel - 1 : NewLevel;

            if (dungeon.PreviousMonster is Monster m)
                foreach (FightRound f in Rounds)
                    f.Foe = m;

            if (Reward.Won && Account.Settings.DungeonSaveFightReport)
                Account.Send(new StoreLastFightCommand());
        }

        protected virtual void WriteDungeonToLog(Dungeon dungeonData, LogSource ls) {

            System.Text.StringBuilder log = new();

            if (Reward.Won && dungeonData.Completed)
                log.AppendLine(String.Format(Properties.Resources.DungeonCompleted, dungeonData.Type.ToLocalizedString()));
            else
                log.AppendLine(String.Format(Reward.Won ? Properties.Resources.DungeonErfolg : Properties.Resources.DungeonNiederlage,
                    dungeonData.Type.ToLocalizedString(), OldLevel, NewLevel));

            // A null in any round's data ends the per-round lines with a missing-data note; lines
            // already written stay in the log.
            try {
                string rememberName = "";
                foreach (FightRound rInfo in Rounds) {
                    // A name line is written only when the attacking character changes between
                    // rounds; every round adds its two remaining lives.
                    if (rememberName != rInfo.You.getName()) {
                        rememberName = rInfo.You.getName();
                        log.AppendLine(rInfo.You.getName() + " (" + rInfo.YourStartLife.Pretty() + ") <=> " + rInfo.Foe.getName() + " (" + rInfo.FoeStartLife.Pretty() + ")");
                    }
                    log.AppendLine(rInfo.YourNewLife.Pretty() + " <=> " + rInfo.FoeNewLife.Pretty());
                }
                FightRound lastRound = Rounds.Last();
                // The percentage is skipped when the foe's life went negative or getLife() is 0,
                // which would divide by zero. Example: 250 left of 1000 logs 25%.
                if (lastRound.FoeNewLife < 0 || lastRound.Foe.getLife() == 0) {
                    log.AppendLine(Properties.Resources.Restleben + ": " + lastRound.YourNewLife.Pretty() + " <=> " + lastRound.FoeNewLife.Pretty());
                }
                else {
                    double percent = (Convert.ToDouble(lastRound.FoeNewLife) / Convert.ToDouble(lastRound.Foe.getLife()) * 100);
                    percent = Math.Round(percent, 2);
                    log.AppendLine(Properties.Resources.Restleben + ": " + lastRound.YourNewLife.Pretty() + " <=> " + lastRound.FoeNewLife.Pretty() + " (" + percent + "%)");
                }
            }
            catch (NullReferenceException) { log.AppendLine(Properties.Resources.DungeonMissingEnemyData); }

            Account.Log.writeLog(log.ToString(), LogWeight.Info, ls);
        }
    }
}
