namespace TorleLix.Common;

/// <summary>
/// Kind of one hit in the server's fight log (the field after the attacker's name); codes the enum
/// does not know are read as Normal.
/// </summary>
public enum DamageType
{
    Normal = 0,
    Critical = 1,
    Blocked = 2,
    Evaded = 3
}
