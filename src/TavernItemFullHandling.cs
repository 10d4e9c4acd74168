namespace TorleLix.Common;

/// <summary>
/// Ignore is 0, the value an unset setting has.
/// </summary>
public enum TavernItemFullHandling
{
    Ignore,
    Wait,
    DoCityguardIfMirror,
    DoCityguard
}
