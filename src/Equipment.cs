/*
 * Holds the item in each equipment slot on top of an EnumMap keyed by slot. Update parses ten
 * items from a flat list, Item.Length entries apart. It rewrites only the slots that changed,
 * reporting each one to the callback before the write.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleLix.Common;

public sealed class Equipment : IEnumerable<(ItemEquipPos Slot, Item Item)>
{
    private readonly EnumMap<ItemEquipPos, Item> items = new();

    public Item this[ItemEquipPos key]
    {
        get => items[key];
        set => items[key] = value;
    }

    public Item[] Values => items.Values;

    public IEnumerator<(ItemEquipPos Slot, Item Item)> GetEnumerator() => items.GetEnumerator();


    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();


    public void Update(List<string> list, Action<string>? changeNotify = null)
    {
        var items = Enumerable.Range(0, 10)
                    .Select(i => Item.parseItem(list, i * Item.Length))
                    .ToArray();

        // A weapon parsed from the tenth block is re-typed as a shield before its slot is
        // resolved.
        if (items[9] is { } shield and Weapon) shield.SetItemPosition(ItemType.Shield);

        foreach (var (i, item) in items.Index())
        {
            // A null parse at index i clears slot value i + 1, and a parsed item whose position
            // gives no equip slot is skipped.
            if ((item is null ? (ItemEquipPos)(i + 1) : item.Position.EquipPosition()) is not { } pos) continue;

            if (item is null)
            {
                if (this.items[pos] != null)
                    changeNotify?.Invoke($"{pos}");

                this.items[pos] = null;
            }
            else if (!item.Equals(this.items[pos], true))
            {
                changeNotify?.Invoke($"{pos}");
                this.items[pos] = item;
            }
        }
    }

    public Equipment Clone()
    {
        var result = new Equipment();
        foreach (var (pos, item) in items) result.items[pos] = item;
        return result;
    }

    public int TotalRuneBonus(RuneType typ, bool applyLimit = true)
    {
        // Empty slots and runeless items drop out through OfType<Rune>, and the cap applies only
        // when applyLimit is true.
        var total = Values.Select(a => a?.Rune).OfType<Rune>().Where(a => a.RuneType == typ).Sum(a => a.Value);
        return applyLimit ? Math.Min(total, typ.MaxValue()) : total;
    }
}
