namespace TorleLix.Common;

public enum CalendarRewardType
{
    Unknown = 0
}

public sealed class CalendarReward
{
    public int Tier { get; set; }
    public CalendarRewardType Type { get; set; }
}

/// <summary>The rewards behind the calendar doors ("calenderinfo" type/tier pairs).</summary>
public sealed class Calendar
{
    public List<CalendarReward> Rewards { get; } = [];
}
