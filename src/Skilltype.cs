namespace TorleLix.Common;

/// <summary>
/// The values 0 to 4 index the cost array in the Skills constructor, so keep this order.
/// </summary>
public enum Skilltype
{
    Strength,
    Dexterity,
    Intelligence,
    Endurance,
    Luck
}
