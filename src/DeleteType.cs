namespace TorleLix.Common;

public enum DeleteType
{
    /// <summary>
    /// Numbered 0 to 6 by order; inserting a member shifts the later numbers.
    /// </summary>
    All,
    AllFights,
    WonFights,
    LostFights,
    GuildInvites,
    Read,
    AllSF
}
