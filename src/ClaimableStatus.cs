namespace TorleLix.Common;

/// <summary>
/// Numbered 0 Unread, 1 Read, 2 Claimed by order; reordering changes the numbers.
/// </summary>
public enum ClaimableStatus
{
    Unread,
    Read,
    Claimed
}
