namespace TorleLix.Common;

/// <summary>Reward kinds of task chests and expedition halftime picks (id of an id/amount pair).</summary>
public enum RewardType
{
    Unknown = 0,
    Gold = 1,
    Mushrooms = 2,
    Experience = 3,
    Hourglasses = 4,
    Item = 5,
    Egg = 6,
    Wood = 7,
    Stone = 8,
    Souls = 9,
    Arcane = 10,
    Metal = 11,
    Fruit = 12,
    Honor = 13
}

public class Reward(long type, long amount)
{
    public RewardType Type { get; } = Enum.IsDefined(typeof(RewardType), (int)type) ? (RewardType)(int)type : RewardType.Unknown;
}
