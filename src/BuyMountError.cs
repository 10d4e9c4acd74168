namespace TorleLix.Common;

/// <summary>Outcome of leasing a mount (MountTypeExtension.Lease).</summary>
public enum BuyMountError
{
    None,
    NotEnoughMushrooms,
    NotEnoughGold,
    Other
}
