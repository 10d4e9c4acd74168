namespace TorleLix.Common;

/// <summary>
/// The kinds of price a fortress or underworld upgrade or training can have (keys of the cost maps).
/// </summary>
public enum CostType
{
    NextLevel,
    Wood,
    Stone,
    Time,
    Silver,
    Souls
}
