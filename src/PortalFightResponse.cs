/*
 * On construction, looks up the dungeon the command entered and writes the fight result under the
 * portal log source.
 */
namespace TorleLix.Common;

public sealed class PortalFightResponse : BaseDungeonFightResponse
{
    public PortalFightResponse(BattleReward reward, FightRound[] fight, Account Account, EnterBaseDungeonCommand c) : base(reward, fight, Account, c)
    {
        Dungeon d = Account.DungeonCollection[CalledDungeon];
        WriteDungeonToLog(d, LogSource.Portal);
    }
}
