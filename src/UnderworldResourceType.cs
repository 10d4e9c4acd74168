namespace TorleLix.Common;

/// <summary>
/// Underworld resources in the order of the tower list (souls, gold, ALU). None is left out of
/// Underworld.Resources.
/// </summary>
public enum UnderworldResourceType
{
    None,
    Souls,
    Gold,
    ALU
}
