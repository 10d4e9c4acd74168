/*
 * Builds an arena fight result from a battle reward and its rounds and sets You to the account.
 * When searchFoe is true, it fetches the foe's player data by sending a character lookup for the
 * first round's foe name. For fights that don't come from mail, it writes the stats line and a
 * begin/end life summary to the arena log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace TorleLix.Common {
    public class ArenaResponse : BaseResponse {

        #region Properties
        [JsonInclude]
        public BattleReward Reward { get; private set; }
        [JsonInclude]
        public bool IsMailResponse { get; }
        [JsonInclude]
        public bool SearchFoe { get; }
        [JsonInclude]
        public Player You { get; private set;}
        [JsonInclude]
        public Player Foe { get; private set;}
        [JsonInclude]
        public List<FightRound> Rounds { get; private set;}
        #endregion

        /// <summary>
        /// Needs at least one round whenever searchFoe is true or mail is false, since both paths
        /// read Rounds[0]. Example: with 3 rounds, the log shows the first round's start lives and
        /// the third round's end lives with a count of 3.
        /// </summary>
        public ArenaResponse(BattleReward reward, FightRound[] fight, Account acc, bool mail, ICommand  cmd, bool searchFoe = true) : 
            base(acc, cmd, "") {
            Rounds = fight.ToList();
            You = Account;
            Reward = reward;
            IsMailResponse = mail;
            SearchFoe = searchFoe;
            if (SearchFoe) {
                Foe = Account.Send(new CharacterCommand(Rounds[0].Foe.getName())).OtherPlayer;
            }
            if (!IsMailResponse) {
                Account.Log.writeLog(this.GetStatsString(), LogWeight.Info, LogSource.Arena);
                System.Text.StringBuilder sb = new();
                sb.AppendLine(String.Format(Properties.Resources.ArenaFightBegin, Rounds[0].YourStartLife.Pretty(), Rounds[0].FoeStartLife.Pretty()));
                sb.AppendLine(String.Format(Properties.Resources.ArenaFightEnd, Rounds.Count, Rounds.Last().YourNewLife.Pretty(), Rounds.Last().FoeNewLife.Pretty()));
                Account.Log.writeLog(sb.ToString(), LogWeight.Info, LogSource.Arena);

            }
        }
        /// <summary>
        /// Method corresponding to the Properties of the BattleReward class
        /// </summary>
        public string GetStatsString() {
            return string.Format(Properties.Resources.Arenaattack, Rounds[0].Foe.getName(), Reward.LocalizedResultString) + Environment.NewLine + Reward.getStandardRewardLogString(false, true);
        }
    }
}
