namespace TorleLix.Common;

public class Achievement
{
    public AchievementType Type { get; set; }
    public bool Achieved { get; set; }
}
