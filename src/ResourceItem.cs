namespace TorleLix.Common;

/// <summary>
/// A bag item that hands out a resource when used. The model number is the resource (1 gold,
/// 2 mushrooms, 3 experience, 4 wood, 5 stone, 6 souls, 7 metal splinters), the armor number the amount.
/// </summary>
public class ResourceItem : Item
{
    public ResourceItem(long[] data) : base(data)
    {
        Amount = Armor;
        Armor = 0;
    }

    public long Amount { get; }

    /// <summary>The resource key of the resource's name.</summary>
    public string GetName() => OrigModel switch
    {
        1 => nameof(Properties.Resources.Gold),
        2 => nameof(Properties.Resources.Mushrooms),
        3 => nameof(Properties.Resources.XP),
        4 => nameof(Properties.Resources.FortressWood),
        5 => nameof(Properties.Resources.FortressStone),
        6 => nameof(Properties.Resources.UnderworldSouls),
        7 => nameof(Properties.Resources.BlacksmithSplinters),
        _ => nameof(Properties.Resources.None)
    };
}
