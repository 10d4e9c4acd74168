/*
 * Reads an underworld fight result from the raw response through BattleReward, storing XPChange as
 * souls and MushChange as bonus souls, then logs a won or lost line naming the enemy.
 */
using System.Collections.Generic;
using TorleLix.Properties;

namespace TorleLix.Common;

public class UnderworldFightResponse : BaseResponse
{
    public List<FightRound> Rounds { get; }
    public double GoldChange { get; private set; }
    public int SoulChange { get; private set; }
    public bool Won { get; private set; }
    public int BonusSouls { get; private set; }

    public UnderworldFightResponse(Account acc, string raw, ICommand cmd) : base(acc, cmd, raw)
    {
        BattleReward reward = new(raw, null);
        Won = reward.Won;
        GoldChange = reward.GoldChange;
        SoulChange = reward.XPChange;
        BonusSouls = reward.MushChange;

        // The cast needs Command to be an UnderworldStartPVPCommand; any other command type throws
        // here.
        var msg = string.Format(Resources.Arenaattack, ((UnderworldStartPVPCommand)Command).Enemy.Name, Won ? Resources.gewonnen : Resources.verloren);
        // The bonus part is appended only when BonusSouls is positive.
        msg += Environment.NewLine + Resources.UnderworldSouls + ": " + SoulChange.Pretty() + (BonusSouls > 0 ? " (+" + BonusSouls.Pretty() + ")" : "");
        Account.Log.writeLog(msg, LogWeight.Info, LogSource.Underworld);
    }
}
