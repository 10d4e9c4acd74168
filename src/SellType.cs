namespace TorleLix.Common;

/// <summary>Which bag items Bag.Sell(SellType) sells first.</summary>
public enum SellType
{
    LeastValuable,
    MostValuable,
    UnusedBottle
}
