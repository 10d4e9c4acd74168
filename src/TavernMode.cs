namespace TorleLix.Common;

/// <summary>
/// None is 0. Smart chooses between the two modes of a SmartType.
/// </summary>
public enum TavernMode
{
    None,
    Gold,
    XP,
    Time,
    Smart
}
