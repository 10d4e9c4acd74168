namespace TorleLix.Common;

/// <summary>
/// Members are numbered 0 to 3 by order, so reordering changes their values.
/// </summary>
public enum ClaimableMailType
{
    Coupon,
    SupermanDelivery,
    TwitchDrop,
    GenericDelivery
}
