/*
 * Holds an account's achievements keyed by type and counts how many exist and how many are
 * achieved.
 */
namespace TorleLix.Common;

public class Achievements(Account acc) : GameElement("Achievements", acc, LogSource.Account)
{
    public Dictionary<AchievementType, Achievement> AchievementList { get; } = [];

    public int TotalCount => AchievementList.Count;

    public int OwnedCount => AchievementList.Count(a => a.Value.Achieved);
}
