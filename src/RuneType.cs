namespace TorleLix.Common;

/// <summary>Rune kinds with the game's rune numbers (40-42 are also the monster rune numbers of DungeonCollection).</summary>
public enum RuneType
{
    None = 0,
    GoldBonus = 31,
    EpicChance = 32,
    ItemQuality = 33,
    ExperienceBonus = 34,
    HealthBonus = 35,
    FireResistance = 36,
    ColdResistence = 37,
    LightningResistance = 38,
    TotalResistence = 39,
    FireDamage = 40,
    ColdDamage = 41,
    LightningDamage = 42
}

/// <summary>The rune of an item: its kind and value (percent, or quality steps).</summary>
public sealed record Rune(RuneType RuneType, int Value);

public static class RuneTypeExtensions
{
    /// <summary>The most that the runes of one kind count for when summed over the equipment.</summary>
    public static int MaxValue(this RuneType type) => type switch
    {
        RuneType.GoldBonus or RuneType.EpicChance => 50,
        RuneType.ItemQuality => 5,
        RuneType.ExperienceBonus => 10,
        RuneType.HealthBonus => 15,
        RuneType.FireResistance or RuneType.ColdResistence or RuneType.LightningResistance => 75,
        RuneType.TotalResistence => 25,
        RuneType.FireDamage or RuneType.ColdDamage or RuneType.LightningDamage => 60,
        _ => 0
    };
}
