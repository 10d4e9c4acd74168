namespace TorleLix.Common;

/// <summary>
/// Unit n has its tower block at 146 + (n - 1) * 148 (Underworld.UpdateTowerResponse).
/// </summary>
public enum UnderworldUnitType
{
    Goblin = 1,
    Troll = 2,
    Keeper = 3
}
