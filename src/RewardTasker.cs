namespace TorleLix.Common;

/// <summary>
/// Collects what the game hands out: reward mails (Settings.OpenRewardMail), the daily reward
/// (Settings.CollectDailyReward), the daily and event task chests (Settings.OpenTaskRewards) and
/// the wheel of fortune (Settings.LuckyTurn). The routines live in SingleTimeTasker.
/// </summary>
public class RewardTasker : Tasker
{
    private readonly SingleTimeTasker chores;

    public RewardTasker(Account acc) : base(acc, LogSource.Core)
    {
        chores = new SingleTimeTasker(acc);
    }

    public void DoRewards()
    {
        chores.OpenRewardMail();
        if (Settings.CollectDailyReward)
        {
            chores.CollectDailyReward();
        }

        chores.CollectTaskRewards();
        chores.TurnWheelOfFortune();
    }
}
