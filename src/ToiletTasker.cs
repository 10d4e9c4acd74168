/*
 * Runs the toilet routine for one account while the toilet is available and enabled in settings.
 * DoToilet refreshes the state, flushes when full, and then picks one bag item to sacrifice. It
 * picks a gem when gems are preferred, otherwise a non-epic item, and an epic only after 23:00
 * server time when that is allowed. Every sacrifice goes through ThrowInToilet, which may sell the
 * item and then tries flushing again.
 */
using System;
using System.Linq;
using TorleLix.Properties;

namespace TorleLix.Common;

public sealed class ToiletTasker : Tasker
{
    private readonly Account _acc;

    public ToiletTasker(Account acc) : base(acc, LogSource.Tavern)
    {
        _acc = acc;
    }

    public Toilet Toilet => _acc.Toilet;

    private Bag Bag => _acc.Bag;

    public void DoToilet()
    {
        if (!Toilet.Available || !Settings.Toilet)
        {
            return;
        }

        Toilet.update();

        TryFlushing();

        if (!Toilet.HasSacrificesLeft || Toilet.Full)
        {
            return;
        }

        // do not use equipment with sell value 0

        var sellableItems = Bag.GetSellableItems(forToilet: true).Where(kv => kv.Item2.SellPrice != 0).ToList();

        // The order is ascending, so this yields the sellable gem with the lowest sell price, or
        // null when the bag has none.
        var bestMaxSellPriceItemGem =
            sellableItems.Where(kv => kv.Item2 is Gem).OrderBy(i => i.Item2.SellPrice).Select(i => (BagPosition?)i.Item1)
                .FirstOrDefault();

        if (bestMaxSellPriceItemGem.HasValue)
        {
            if (Settings.ToiletPreferGems)
            {
                // Passes false so a gem that is put in is never sold afterwards.
                ThrowInToilet(bestMaxSellPriceItemGem.GetValueOrDefault(), false);
                return;
            }
        }
        else
        {
            // With no gem in the bag and the wait setting on, non-gem items are held back until
            // 23:00 server time.
            if (Settings.ToiletWaitNonGemUntil23)
            {
                if (_acc.Server.CurrentTime.TimeOfDay < new TimeSpan(23, 00, 00))
                {
                    return;
                }
            }
        }


        // Takes the non-epic item with the lowest current max profit; when gems are not preferred,
        // a gem can be chosen here as well.
        var bestMaxSellPriceItem = sellableItems.Where(kv => !kv.Item2.isEpic)
            .OrderBy(item => item.Item2.getCurrentMaxProfit(_acc)).Select(item => (BagPosition?)item.Item1)
            .FirstOrDefault();

        if (bestMaxSellPriceItem.HasValue)
        {
            ThrowInToilet(bestMaxSellPriceItem.GetValueOrDefault());
            return;
        }

        // Epic items are used only strictly after 23:00 server time and only with their setting
        // on.
        if (_acc.Server.CurrentTime.TimeOfDay <= new TimeSpan(23, 00, 00) || !Settings.ToiletSellEpicAfter23)
        {
            return;
        }

        var bestMaxSellPriceItemIsEpic = sellableItems.Where(kv => kv.Item2.isEpic)
            .OrderBy(i => i.Item2.getCurrentMaxProfit(_acc)).Select(i => (BagPosition?)i.Item1)
            .FirstOrDefault();

        if (!bestMaxSellPriceItemIsEpic.HasValue)
        {
            return;
        }

        ThrowInToilet(bestMaxSellPriceItemIsEpic.GetValueOrDefault());
    }

    private void TryFlushing()
    {
        if (!Toilet.Full || !Settings.ToiletFlush)
        {
            return;
        }

        // Flushing needs a free bag slot; after the flush that slot is read, and an epic item
        // found there is sold when ToiletFlushSell is on.
        var emptySlot = Bag.MakeFreeSlot();

        if (emptySlot.HasValue)
        {
            var slot = emptySlot.GetValueOrDefault();
            Toilet.flush();
            if (Settings.ToiletFlushSell)
            {
                var poppedIn = Bag[slot];
                if (poppedIn != null && poppedIn.isEpic)
                {
                    Bag.Sell([slot]);
                }
            }
        }
        else
        {
            Warn(Resources.inventarVollFlush);
        }
    }

    private void ThrowInToilet(BagPosition position, bool checkSell = true)
    {
        Toilet.use(position);

        if (checkSell && Settings.ToiletSell)
        {
            Bag.Sell([position]);
        }

        TryFlushing();
    }
}
