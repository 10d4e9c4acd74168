namespace TorleLix.Common;

/// <summary>
/// One item as the game server sends it: a run of <see cref="Length"/> numbers (bag, equipment,
/// shops, quest rewards). The layout is written down in parseItem.
/// </summary>
public class Item : IItem
{
    /// <summary>Numbers per item.</summary>
    public const int Length = 19;

    private const int STINKS_FLAG = 1;

    private long[] data = new long[Length];

    public Item()
    {
    }

    /// <summary>
    /// Layout: 0 type (ItemType number), 1 socket (0 none, 1 empty, 10-36 id of the gem in it),
    /// 2 enchantment (Enchantment flags), 3 model (OrigModel), 4 class (ClassType number, 0 any),
    /// 5 armor (weapon: min damage; pet item: unix time; resource, hourglass, grail: amount),
    /// 6 weapon max damage, 7-9 attribute codes (1 Strength, 2 Dexterity, 3 Intelligence,
    /// 4 Constitution, 5 Luck, 6 all five = epic) with their values at 10-12, 13 price in silver,
    /// 14 price in mushrooms, 15 rune type (RuneType number), 16 gem value (gem item or socketed
    /// gem), 17 rune value, 18 flags (1 = stinks: not allowed into the toilet).
    /// </summary>
    public Item(long[] data)
    {
        this.data = (long[])data.Clone();
        Position = (ItemType)data[0];
        HasSocket = data[1] != 0;
        if (data[1] >= 10)
            Gem = new Gem(Gem.IDtoGemType((int)data[1]), (int)data[1], (int)data[16]);
        Enchantment = (Enchantment)data[2];
        OrigModel = (int)data[3];
        Class = (ClassType)data[4];
        Armor = (int)data[5];
        for (var i = 7; i <= 9; i++)
        {
            var value = (int)data[i + 3];
            switch (data[i])
            {
                case 1: Strength += value; break;
                case 2: Dexterity += value; break;
                case 3: Intelligence += value; break;
                case 4: Stamina += value; break;
                case 5: Luck += value; break;
                case 6: EpicValue += value; break;
            }
        }

        SellPrice = data[13] / 100.0;
        MushroomPrice = (int)data[14];
        if (Enum.IsDefined((RuneType)data[15]) && data[15] != 0)
            Rune = new Rune((RuneType)data[15], (int)data[17]);
        Stinks = (data[18] & STINKS_FLAG) != 0;
    }

    /// <summary>The item's text id, e.g. "itm15-24-1" for a gem (set by the kinds that know one).</summary>
    public string? Identifier { get; set; }

    public ItemType Position { get; private set; }
    public int OrigModel { get; }
    public ClassType Class { get; }
    public int Armor { get; set; }
    public Enchantment Enchantment { get; set; }
    public int Strength { get; private set; }
    public int Dexterity { get; private set; }
    public int Intelligence { get; private set; }
    public int Stamina { get; private set; }
    public int Luck { get; private set; }

    /// <summary>The bonus an epic adds to each of the five attributes.</summary>
    public int EpicValue { get; private set; }

    public bool isEpic => EpicValue > 0;
    public bool HasSocket { get; }
    public Gem? Gem { get; private set; }
    public Rune? Rune { get; private set; }

    /// <summary>Gold the shop pays for the item (in a shop: the gold it costs).</summary>
    public double SellPrice { get; }

    /// <summary>Mushrooms the item costs in a shop.</summary>
    public int MushroomPrice { get; }

    /// <summary>Items with this flag may not be thrown into the toilet.</summary>
    public bool Stinks { get; }

    /// <summary>True for the kinds that a fighter wears (weapon, shield and the eight armor slots).</summary>
    public bool CanEqip => Position.EquipPosition() is not null;

    /// <summary>
    /// Reads the item that starts at offset; null when the list ends before the item or the slot is
    /// empty (type 0). The type number picks the kind. server is taken for callers that know it.
    /// </summary>
    public static Item? parseItem(List<string> list, int offset, Server? server = null)
    {
        if (offset < 0 || list.Count < offset + Length)
            return null;
        var d = list.Skip(offset).Take(Length).Select(s => s.ConvertToInt64()).ToArray();
        return (ItemType)d[0] switch
        {
            ItemType.None => null,
            ItemType.Weapon => new Weapon(d),
            ItemType.Shield => new Shield(d),
            ItemType.Potion => new Potion(d),
            ItemType.Gem => new Gem(d),
            ItemType.PetItem => new PetItem(d),
            ItemType.Shard or ItemType.Dungeonkey or ItemType.ToiletKey => new ShardOrKey(d),
            ItemType.Resource => new ResourceItem(d),
            ItemType.QuickSandGlass or ItemType.Gral => new QuickSandGlassOrGral(d),
            _ => new Item(d)
        };
    }

    public void SetItemPosition(ItemType position) => Position = position;

    /// <summary>
    /// The gold that selling the item brings now: its price, but no more than the account can still
    /// hold below the server's gold cap.
    /// </summary>
    public double getCurrentMaxProfit(Account acc) =>
        Math.Max(0, Math.Min(SellPrice, acc.Server.GetMaxGold() - acc.Gold));

    /// <summary>
    /// With allValues every number of the item counts (a new gem, enchantment or price is a
    /// change); without, the kind, position, model, class, armor and attributes.
    /// </summary>
    public bool Equals(Item? other, bool allValues)
    {
        if (other is null || other.GetType() != GetType())
            return false;
        if (allValues)
            return Position == other.Position && data.SequenceEqual(other.data)
                   && Equals(Gem, other.Gem) && Enchantment == other.Enchantment;
        return Position == other.Position && OrigModel == other.OrigModel && Class == other.Class
               && Armor == other.Armor && Strength == other.Strength && Dexterity == other.Dexterity
               && Intelligence == other.Intelligence && Stamina == other.Stamina && Luck == other.Luck
               && EpicValue == other.EpicValue;
    }

    public override bool Equals(object? obj) => obj is Item i && Equals(i, true);

    public override int GetHashCode() => HashCode.Combine(Position, OrigModel, Class, Armor, SellPrice, Strength + Dexterity + Intelligence + Stamina + Luck, EpicValue);

    public void changeGem(Gem pGem) => Gem = pGem;

    public Gem? getGem() => Gem;

    /// <summary>A copy; with toZero the copy keeps its kind and position but adds nothing (no stats, armor, damage, gem or rune).</summary>
    public IItem Clone(bool toZero = false)
    {
        var c = (Item)MemberwiseClone();
        if (!toZero)
            return c;
        c.Armor = c.Strength = c.Dexterity = c.Intelligence = c.Stamina = c.Luck = c.EpicValue = 0;
        c.Gem = null;
        c.Rune = null;
        c.Enchantment = Enchantment.None;
        if (c is Weapon w)
            w.MinDmg = w.MaxDmg = 0;
        return c;
    }

    public string ToShortString() =>
        $"{Position.ToLocalizedString()} {Strength}/{Dexterity}/{Intelligence}/{Stamina}/{Luck}/{EpicValue}";

    public override string ToString() => string.Format("{0}, {1}/{2}/{3}/{4}/{5}/{6}/{7} ({8})",
        Position.ToLocalizedString(), Armor, Strength, Dexterity, Intelligence, Stamina, Luck, EpicValue, SellPrice);
}
