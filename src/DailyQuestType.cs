namespace TorleLix.Common;

public enum DailyQuestType
{
    /// <summary>
    /// Nothing is an alias of None: both are 0 and compare equal.
    /// </summary>
    None = 0,
    Nothing = None
}
