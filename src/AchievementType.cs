namespace TorleLix.Common;

public enum AchievementType
{
    StNicholas
}
