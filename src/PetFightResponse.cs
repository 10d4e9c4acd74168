/*
 * Stores the reward and opponent of a pet PvP fight and logs a win or loss line naming the pet
 * class from the command and the opponent.
 */
namespace TorleLix.Common;

public class PetFightResponse : BaseResponse
{
    public BattleReward Reward { get; private set; }

    public string Opponent { get; }
    public PetFightResponse(BattleReward reward, Account acc, string opponent, ICommand cmd) : base(acc, cmd, "")
    {
        Reward = reward;
        Opponent = opponent;
        Account.Log.writeLog(string.Format(Reward.Won ? Properties.Resources.PetAttackSuccess : Properties.Resources.PetAttackLost, ((PetPVPFightCommand)Command).PetClass.LocalizedName(), Opponent), LogWeight.Info, LogSource.Pet);
    }
}
