namespace TorleLix.Common;

/// <summary>
/// Whether warnings and errors are reported to the maker's API (GlobalSettings.SendErrorMessages).
/// </summary>
public enum SendErrorMessage
{
    NO,
    YES
}
