/*
 * On construction, looks up the dungeon the command entered and writes the fight result under the
 * dungeon log source.
 */
namespace TorleLix.Common;

public sealed class MainDungeonFightResponse : BaseDungeonFightResponse
{
    public MainDungeonFightResponse(BattleReward reward, FightRound[] fight, Account acc, EnterBaseDungeonCommand c) : base(reward, fight, acc, c)
    {
        Dungeon d = Account.DungeonCollection[CalledDungeon];
        WriteDungeonToLog(d, LogSource.Dungeon);
    }
}
