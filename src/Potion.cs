namespace TorleLix.Common;

/// <summary>
/// A potion, in the bag or worn. Potion codes: 0 none, 1-5 small, 6-10 medium, 11-15 large
/// Strength/Dexterity/Intelligence/Constitution/Luck, 16 Eternal Life.
/// </summary>
public class Potion : Item
{
    public Potion(PotionType type, PotionSize size, DateTime expires = default)
    {
        PotionType = type;
        PotionSize = size;
        Expires = expires;
        SetItemPosition(ItemType.Potion);
    }

    /// <summary>A bag potion: the model number is the potion code.</summary>
    public Potion(long[] data) : base(data)
    {
        PotionType = GetPotionType(OrigModel.ToString());
        PotionSize = GetPotionSize(OrigModel.ToString());
    }

    public PotionType PotionType { get; }
    public PotionSize PotionSize { get; }

    /// <summary>When a worn potion runs out (default when unknown).</summary>
    public DateTime Expires { get; }

    public static PotionType GetPotionType(string code)
    {
        var c = code.ConvertToInt32();
        return c switch
        {
            >= 1 and <= 15 => (PotionType)((c - 1) % 5 + 1),
            16 => PotionType.Eternal_Life,
            _ => PotionType.None
        };
    }

    public static PotionSize GetPotionSize(string code) => code.ConvertToInt32() switch
    {
        >= 1 and <= 5 => PotionSize.Small,
        >= 6 and <= 10 => PotionSize.Medium,
        _ => PotionSize.XXL
    };

    /// <summary>
    /// Worth keeping for the account: Eternal Life, Constitution, Luck and the potion of the
    /// class's main attribute.
    /// </summary>
    public bool IsUsefulFor(Account acc) => PotionType switch
    {
        PotionType.Eternal_Life or PotionType.Constitution or PotionType.Luck => true,
        PotionType.Strength => acc.GetClass().MainClassType() == ClassType.Warrior,
        PotionType.Intelligence => acc.GetClass().MainClassType() == ClassType.Mage,
        PotionType.Dexterity => acc.GetClass().MainClassType() == ClassType.Scout,
        _ => false
    };

    public override bool Equals(object? obj) =>
        obj is Potion p && p.PotionType == PotionType && p.PotionSize == PotionSize && p.Expires == Expires;

    public override int GetHashCode() => HashCode.Combine(PotionType, PotionSize, Expires);

    public override string ToString() => $"{PotionType} +{(int)PotionSize}%";
}
