/*
 * Models a character's bag as an array of item slots whose length follows the treasury level and
 * grows when Update parses a longer server list. Update turns the raw bag string into items, swaps
 * changed slots under a lock and then raises a property change on the account. Free-slot queries
 * hold back the lowest-indexed empty slots that the settings ask to keep free. MakeFreeSlot falls
 * back to the Sell overloads, which pick candidates through GetSellableItems and IsAllowedToSell
 * and send each slot to the blacksmith, the witch or a store.
 */
using TorleLix.Properties;
namespace TorleLix.Common;
public class Bag : GameElement
{
    private const int BAG_SLOTS = 5; // 5 bag + 0 Treasure
    /// <summary>
    /// Number of list entries one item takes in the raw bag data; Update reads item i starting at
    /// entry 19 * i.
    /// </summary>
    private const int ITEM_LENGTH = 19;
    public Bag(Account acc) : base("Bag", acc, LogSource.Account)
        => Items = new Item[SlotCount()];
    private Item[] Items { get; set; }
    // Update replaces Items when the bag grows, so it locks this object instead.
    private readonly Lock itemsLock = new();
    /// <summary>
    /// ElementAtOrDefault returns null for any index outside the array, so a negative or too large
    /// position reads as an empty slot rather than throwing.
    /// </summary>
    public Item this[BagPosition i] => Items.ElementAtOrDefault(i.RawIndex);
    public IEnumerable<BagPosition> RealFreeSlots
    {
        get
        {
            // Index pairs each slot with its zero-based position (Item1), so empty slots can be
            // turned back into positions.
            return Items.Index()
                .Where(a => a.Item2 is null)
                .Select(a => new BagPosition(a.Item1));
        }
    }
    /// <summary>
    /// Holds back the first KeepFree empty slots in index order: with indexes 1, 3 and 4 empty and
    /// KeepFree 1, only 3 and 4 count as free.
    /// </summary>
    public IEnumerable<BagPosition> FreeSlots => RealFreeSlots.Skip(KeepFree);
    public BagPosition? FreeSlot =>
        FreeSlots
        .Select(a => (BagPosition?)a)
        .FirstOrDefault();
    /// <summary>
    /// The bag counts as full once no free slot is left beyond the reserved ones, even while
    /// reserved slots are still empty.
    /// </summary>
    public bool IsFull => FreeSlot is null;
    public int KeepFree => Account.Settings.KeepSlotsFree;
    /// <summary>
    /// Five base slots plus one per treasury level. Without a fortress the level counts as 0 and
    /// negative levels are clamped, so level 3 gives 8 slots.
    /// </summary>
    public int SlotCount()
    {
        int treasures = Account.Fortress?.Buildings[FortressBuildingType.Treasury].Level
                        ?? 0;

        return BAG_SLOTS + int.Max(treasures, 0);
    }
    /// <summary>
    /// Reports used over total slots, for example 3/8 when three of eight slots hold an item.
    /// </summary>
    public override string? ToString()
    {
        int space = Items.Length;
        int used = Items.Count(a => a is not null);
        return $"{used}/{space}";
    }
    public bool Update(string backpack)
    {
        List<string> b = SFTools.MakeList(backpack, false);
        // The entry count must be a whole number of items plus one. With 96 entries this passes as
        // 5 items, while 95 entries are rejected and leave the bag untouched. The extra entry is
        // never read, because the loop bound uses integer division.
        if ((b.Count - 1) % ITEM_LENGTH != 0)
            return false;
        List<Item?> list = [];
        for (int i = 0; i < b.Count / ITEM_LENGTH; i++)
        {
            Item? c = Item.parseItem(b, ITEM_LENGTH * i, null);
            // An item whose position is None is stored as an empty slot.
            list.Add(c?.Position is ItemType.None ? null : c);
        }
        bool changed = false;
        lock (itemsLock)
        {
            // The array only grows. Old items are copied to the same indexes and then overwritten
            // by the loop, while slots beyond a shorter list keep their contents.
            if (list.Count > Items.Length)
            {
                Item?[] items_new = new Item?[list.Count];
                Items.CopyTo(items_new, 0);
                Items = items_new;
            }
            foreach ((int i, Item? item) in list.Index())
            {
                // The slot is kept when both sides are null, or when both are set and Equals
                // holds. A null turning into an item, an item turning into null, or a different
                // item all replace the slot and mark the bag changed.
                if ((Items[i] is not null || item is null) &&
                    (Items[i] is null || item is not null) &&
                    (Items[i]?.Equals(item) ?? true))
                {
                    continue;
                }
                Items[i] = item;
                changed = true;
            }
        }
        // The notification is raised after the lock is released and only when at least one slot
        // changed, which is also the return value.
        if (changed)
            Account.NotifyPropertyChanged(nameof(Bag));
        return changed;
    }
    public void Sell(SellType sellType)
    {
        // f filters candidates and o gives the sort key. OrderBy sorts ascending, so LeastValuable
        // sells the cheapest first and MostValuable negates the profit to sell the dearest first.
        Func<(BagPosition, Item), bool> f = _ => true;
        Func<(BagPosition, Item), double> o;
        switch (sellType)
        {
            case SellType.LeastValuable:
                o = i => i.Item2.getCurrentMaxProfit(Account);
                break;
            case SellType.MostValuable:
                o = i => -1 * i.Item2.getCurrentMaxProfit(Account);
                break;
            case SellType.UnusedBottle:
                f = i => i.Item2 is Potion p && !p.IsUsefulFor(Account);
                o = i => i.Item2.getCurrentMaxProfit(Account);
                break;
            default:
                // Any other sell type orders by the item's boost, so items that add the least are
                // sold first.
                o = i => IItemEvaluator.Instance.CheckItemBoost(Account, i.Item2, ItemType.None, true);
                break;
        }
        // GetSellableItems returns a finished list, so selling slots during this loop does not
        // change the sequence being walked. The loop ends as soon as IsFull reports false;
        // otherwise every candidate is sold.
        foreach (BagPosition position in GetSellableItems()
            .Where(f)
            .OrderBy(o)
            .Select(i => i.Item1))
        {
            Sell(position);
            if (!IsFull)
                break;
        }
    }
    /// <summary>
    /// Lists slots holding items that the target can equip, that the evaluator finds useful against
    /// what is in that equipment position, and whose boost is positive.
    /// </summary>
    public BagPosition[] GetBetterItems(EquippableFighter target)
    {
        IItemEvaluator eval = IItemEvaluator.Instance;
        return GetItems<Item>(item => target.canEquipItem(item)
                                      && eval.IsUsefulFor(target, item, target.getItem(item.Position))
                                      && eval.CheckItemBoost(target, item, ItemType.None, true) > 0)
            .Select(kvp => kvp.Item1).ToArray();
    }
    /// <summary>
    /// Builds the list eagerly so callers can sell while iterating. When SellIgnoreBetter is set,
    /// any item that would help the account, or with EquipCompanion one of the three companions, is
    /// kept out.
    /// </summary>
    public IEnumerable<(BagPosition, Item)> GetSellableItems(bool forToilet = false, bool forWitch = false)
    {
        List<(BagPosition, Item)> ret = [];
        foreach ((BagPosition pos, Item? item) in GetItems<Item>(i => IsAllowedToSell(i, forToilet, forWitch)))
        {
            try
            {
                if (!Account.Settings.SellIgnoreBetter)
                {
                    ret.Add((pos, item));
                    continue;
                }

                IItemEvaluator itemEvaluator = IItemEvaluator.Instance;
                List<EquippableFighter> fighters = [Account];
                if (Account.Settings.EquipCompanion)
                {
                    fighters.AddRange([Account.CompanionWarrior, Account.CompanionMage, Account.CompanionScout]);
                }

                bool better = false;
                // OfType drops companions that are null.
                foreach (EquippableFighter fighter in fighters.OfType<EquippableFighter>())
                {
                    if (item is Gem g)
                    {
                        // A gem counts as better when its boost on any socketed equipped item
                        // reaches the setting read as a percentage, so a setting of 5 needs a
                        // boost of at least 0.05.
                        better = fighter.getItems().Any(equipedItem =>
                            equipedItem is not null &&
                            equipedItem.HasSocket &&
                            itemEvaluator.CheckGemBoost(fighter, equipedItem, g)
                            >= Account.Settings.EquipGemsReplaceMinDifference / 100.0);
                    }
                    else if (item.Position is not ItemType.None &&
                        fighter.canEquipItem(item) &&
                        itemEvaluator.IsUsefulFor(fighter, item, fighter.getItem(item.Position)))
                    {
                        // Non-gems compare the boost directly against MinItemBoostInPercent,
                        // without the division used for gems.
                        better = itemEvaluator.CheckItemBoost(fighter, item, ItemType.None, false)
                                 >= Account.Settings.MinItemBoostInPercent;
                    }

                    if (better)
                        break;
                }

                if (!better)
                    ret.Add((pos, item));
            }
            catch (NullReferenceException) // probably: item is deleted...
            {
                // When the slot is now empty, the scan restarts from the beginning against the
                // current slots.
                if (Items[pos.RawIndex] is not null) // .. nope it actually was something else!
                    throw;

                // pretty fugly, but not sure if there's another thread safe way of doing this...
                return GetSellableItems(forToilet, forWitch);
            }
        }

        return ret;
    }
    /// <summary>
    /// Checks run in order and the first rejection wins: witch and toilet use, epics, potions and
    /// pet items (always refused for the toilet), then Shard, QuickSandGlass, HeartOfDarkness and
    /// WheelOfFortuneV2 positions (never sold), then enchantments, then the gem rules.
    /// </summary>
    public bool IsAllowedToSell(Item item, bool forToilet = false, bool forWitch = false)
    {
        if (forWitch && !Account.Server.Witch.CanUseItem(item, Account.SubEvent))
            return false;

        if (forToilet && item.Stinks)
            return false;

        if (item.isEpic && Account.Settings.SellIgnoreEpics)
            return false;

        switch (item.Position)
        {
            case ItemType.Potion:
                if (Account.Settings.SellIgnoreBottles || forToilet)
                    return false;
                break;
            case ItemType.PetItem:
                if (Account.Settings.SellIgnorePets || forToilet)
                    return false;
                break;
            case ItemType.Shard:
            case ItemType.QuickSandGlass:
            case ItemType.HeartOfDarkness:
            case ItemType.WheelOfFortuneV2:
                return false;
        }

        if (item.Enchantment is not Enchantment.None && Account.Settings.SellIgnoreEnchanted)
            return false;

        if (item is not Gem gem)
            return true;

        if (gem.GemType is GemType.Legendary && Account.Settings.SellIgnoreOnlyLegendaryGems)
            return false;
        // For the toilet only the legendary rule applies to gems; SellIgnoreGems and the
        // SellIgnoreOnlyBlackGems rule are skipped.
        if (forToilet)
            return true;
        if (Account.Settings.SellIgnoreGems)
            return false;
        if (gem.GemType is GemType.All && Account.Settings.SellIgnoreOnlyBlackGems)
            return false;

        return true;
    }
    /// <summary>
    /// Returns a free slot at once if there is one. Otherwise it sells according to the settings
    /// and checks again, returning null when no free slot shows up afterwards.
    /// </summary>
    public BagPosition? MakeFreeSlot()
    {
        if (FreeSlot is BagPosition a)
            return a;
        Sell();
        if (FreeSlot is BagPosition b)
            return b;
        return null;
    }
    public void Sell()
    {
        if (!Account.Settings.SellItems)
            return;
        Sell(Account.Settings.SellMostExpensiveItem ? SellType.MostValuable : SellType.LeastValuable);
    }
    public void Sell(params Item[] item)
        => Sell(item.Select(i => new BagPosition(Array.IndexOf(Items, i))).ToArray());
    public void Sell(params BagPosition[] positions)
    {
        foreach (BagPosition position in positions)
        {
            Item? item = this[position];
            if (item is null)
                continue;
            // A failed dismantle only logs a warning and falls through to the witch and store
            // paths.
            if (Account.Blacksmith.IsAllowedToDismantle(item))
            {
                if (Account.Blacksmith.Dismantle(item, position))
                    continue;
                Warn(string.Format(Resources.ItemDismantleNotPossibleShop,
                               item.Position.ToLocalizedString()),
                     LogSource.Shop);
            }

            // The witch takes precedence over the stores when the account level allows it and she
            // accepts the item.
            if (Witch.IsWitchAvailable(Account.Level) && Account.Server.Witch.CanUseItem(item, Account.SubEvent))
            {
                Info(string.Format(Resources.HexeStattLaden, position), LogSource.Shop);

                Witch.DropItem(Account, [position]);
                continue;
            }

            // Even random numbers sell through the charm store and odd ones through the weapon
            // store, splitting sales about evenly.
            if (Random.Shared.Next() % 2 == 0)
                Account.CharmStore.Sell(position);
            else
                Account.WeaponStore.Sell(position);
        }
    }
    public Response Equip(BagPosition pos)
    {
        // An empty slot yields an error response without sending anything.
        if (this[pos] is not Item item)
            return Response.CreateErrorResponse(Account, "No item");
        return Account.Send(new EquipCommand(pos, item));
    }
    public IEnumerable<(BagPosition, T)> GetItems<T>(Predicate<T> predicate)
        where T : Item
    {
        // Each slot keeps its array index as its position. The as cast turns items of other types
        // into null, so the filter drops them along with empty slots. Slots are read lazily during
        // enumeration, from the array present when the method was called.
        return Items.Select<Item?, (BagPosition, T?)>((item, index) => (new(index), item as T))
            .Where(kv => kv.Item2 is T e && predicate(e))
            .Select(kv => (kv.Item1, kv.Item2!));
    }
    public IEnumerable<(BagPosition, T)> GetItems<T>()
        where T : Item
        => GetItems<T>(_ => true);
}
public readonly record struct BagPosition(int RawIndex)
{
    /// <summary>
    /// RawIndex is zero-based while the text is one-based, so RawIndex 0 prints as bag slot 1.
    /// </summary>
    public override string ToString() => $"bag slot {RawIndex + 1}";
}
