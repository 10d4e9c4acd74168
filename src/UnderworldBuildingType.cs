namespace TorleLix.Common;

/// <summary>
/// Building n has its level at tower index 447 + n and its prices at (n - 1) * 3 of "underworldprice".
/// </summary>
public enum UnderworldBuildingType
{
    None,
    HeartOfDarkness,
    Gate,
    GoldPit,
    SoulExtractor,
    GoblinPit,
    TortureChamber,
    GladiatorTrainer,
    TrollBlock,
    TimeMachine,
    Keeper
}

/// <summary>How the next underworld building is chosen (Settings.UnderworldBuildingOrder).</summary>
public enum BuildingOrder
{
    Even,
    Custom
}

public static class UnderworldBuildingTypeExtensions
{
    /// <summary>The unit a building recruits, or null for the other buildings.</summary>
    public static UnderworldUnitType? RecruitableUnitType(this UnderworldBuildingType type) => type switch
    {
        UnderworldBuildingType.GoblinPit => UnderworldUnitType.Goblin,
        UnderworldBuildingType.TrollBlock => UnderworldUnitType.Troll,
        UnderworldBuildingType.Keeper => UnderworldUnitType.Keeper,
        _ => null
    };

    /// <summary>The resource a building produces, or None.</summary>
    public static UnderworldResourceType ProducedResource(this UnderworldBuildingType type) => type switch
    {
        UnderworldBuildingType.SoulExtractor => UnderworldResourceType.Souls,
        UnderworldBuildingType.GoldPit => UnderworldResourceType.Gold,
        UnderworldBuildingType.TimeMachine => UnderworldResourceType.ALU,
        _ => UnderworldResourceType.None
    };
}
