namespace TorleLix.Utilities;

/// <summary>
/// One period of ACCOUNT_HISTORY, or the difference between now and such a period.
/// </summary>
public class AccountProgress
{
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public long Xp { get; set; }
    public int AccountLevelGained { get; set; }
    public long AttributeLevelBought { get; set; }
    public int DungeonLevelFinished { get; set; }
    public long FortressHonorGained { get; set; }
    public long HonorGained { get; set; }
    public int PetLevelGained { get; set; }
}
