namespace TorleLix.Common;

/// <summary>Hourglasses or the holy grail; the armor number holds how many.</summary>
public class QuickSandGlassOrGral : Item
{
    public QuickSandGlassOrGral(long[] data) : base(data)
    {
        Amount = Armor;
        Armor = 0;
    }

    public int Amount { get; }
}
