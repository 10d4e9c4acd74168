namespace TorleLix.Common;

/// <summary>
/// represents a response to a fight against another guild (you win/loose and the honor you get).
/// </summary>
public class GuildPetFightResponse : BaseResponse
{
    /// <summary>
    /// Damage is the first round's remaining life minus the last round's, e.g. 900 − 600 = 300; an
    /// empty fight throws.
    /// </summary>
    public GuildPetFightResponse(BattleReward reward, FightRound[] fight, Account acc, ICommand cmd) : base(acc, cmd)
    {
        Rounds = fight.ToList();
        Account.Log.writeLog(
            string.Format(Properties.Resources.HydraAttackResponse,
                Rounds[0].FoeStartLife,
                Rounds[0].FoeNewLife - Rounds.Last().FoeNewLife,
                Rounds.Last().FoeNewLife),
            LogWeight.Info,
            LogSource.Guild);
    }
    
    /// <summary>
    /// the rounds (usually 10)
    /// </summary>
    public List<FightRound> Rounds { get; }
}
