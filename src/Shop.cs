using TorleLix.Properties;

namespace TorleLix.Common;

public readonly record struct ShopPosition(int RawIndex)
{
    public override string ToString() => $"shop slot {RawIndex + 1}";
}

/// <summary>
/// A shop of the city (weapon store, charm store): the items it offers (sent as runs of
/// Item.Length numbers), buying into the bag and selling from the bag.
/// </summary>
public abstract class Shop : GameElement
{
    private Item?[] items = [];

    protected Shop(Account acc) : base(nameof(Shop), acc, LogSource.Shop)
    {
    }

    protected Shop(Account acc, List<string> data) : this(acc) => UpdateShopData(data);

    /// <summary>The shop's number in the buy and sell commands (3 weapon store, 4 charm store).</summary>
    public abstract int ShopNumber { get; }

    protected Bag Bag => Account.Bag;

    public Item? this[ShopPosition pos] => items.ElementAtOrDefault(pos.RawIndex);

    public void UpdateShopData(List<string> data)
    {
        items = Enumerable.Range(0, data.Count / Item.Length)
            .Select(i => Item.parseItem(data, i * Item.Length)).ToArray();
        Account.NotifyPropertyChanged(GetType().Name);
    }

    public IEnumerable<(ShopPosition, Item)> GetItems(ItemType type) =>
        items.Select((item, i) => (pos: new ShopPosition(i), item))
            .Where(a => a.item is not null && a.item.Position == type)
            .Select(a => (a.pos, a.item!));

    /// <summary>Buys the item into a free bag slot (made if needed); the slot, or null when nothing was bought.</summary>
    public BagPosition? Buy(ShopPosition pos)
    {
        if (this[pos] is not Item item)
            return null;
        if (Bag.MakeFreeSlot() is not BagPosition slot)
            return null;
        var response = Account.Send(new BuyItemCommand(ShopNumber, pos, slot));
        if (response.IsError)
        {
            Warn($"{this}: {item} {response.ErrorString}");
            return null;
        }

        InfoFmt(Resources.ShopItemBought, item, this);
        return slot;
    }

    public bool Sell(BagPosition pos)
    {
        if (Bag[pos] is not Item item)
            return false;
        var profit = item.getCurrentMaxProfit(Account);
        var response = Account.Send(new SellItemCommand(ShopNumber, pos));
        if (response.IsError)
        {
            Warn($"{this}: {item} {response.ErrorString}");
            return false;
        }

        InfoFmt(Resources.ShopItemSold, item, profit.Pretty());
        return true;
    }

    public void BuyDungeonKey() => BuyFirst(ItemType.Dungeonkey);

    public void BuyEgg() => BuyFirst(ItemType.PetItem, i => i is PetItem { IsEgg: true });

    public void BuyGlass() => BuyFirst(ItemType.QuickSandGlass);

    public void BuyScrapbook() => BuyFirst(ItemType.Scrapbook);

    /// <summary>Buys the first offered item of the type that the gold and mushrooms above the reserves pay for.</summary>
    private void BuyFirst(ItemType type, Func<Item, bool>? filter = null)
    {
        foreach (var (pos, item) in GetItems(type).Where(a => filter?.Invoke(a.Item2) ?? true))
        {
            if (item.SellPrice > Account.EffectiveGold || item.MushroomPrice > Account.Mushrooms - Settings.MinMushrooms)
            {
                InfoFmt(Resources.ShopTooExpensive, item);
                continue;
            }

            Buy(pos);
            return;
        }
    }
}
