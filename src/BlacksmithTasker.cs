/*
 * Runs one dismantling pass for an account, walking its sellable bag items from cheapest to most
 * valuable and handing each permitted item to the blacksmith.
 */
using TorleLix.Utilities;

namespace TorleLix.Common;

public class BlacksmithTasker : Tasker
{
    private readonly Account acc;

    public BlacksmithTasker(Account acc) : base(acc, LogSource.Core)
    {
        this.acc = acc;
    }

    public void DoDismantling()
    {
        var blacksmith = acc.Blacksmith;
        if (blacksmith == null || !blacksmith.DismantleAllowed)
            return;
        // Unless the setting permits it, dismantling waits until the bag is full.
        if (!Settings.BlackSmithDismantleOnNonFullInventory && !acc.Bag.IsFull)
            return;
        foreach (var (pos, pItem) in acc.Bag.GetSellableItems(false, false).OrderBy(a => a.Item2.SellPrice).ToArray())
        {
            if (pItem == null)
                continue;
            if (!blacksmith.DismantleAllowed)
                break;
            // The list is sorted by sell price, so once a valued item hits the daily maximum every
            // later item is valued too and the loop can stop.
            if (blacksmith.IsAllowedToDismantle(pItem))
                blacksmith.Dismantle(pItem, pos);
            else if (pItem.SellPrice > 0
                     && blacksmith.ValueDismantledToday >= Settings.BlackSmithDismantleMaxValueItems)
                break;
        }
    }
}
