namespace TorleLix.Common;

/// <summary>
/// The album. From the save: index 438 the number of entries collected, 439 is 1 when the
/// character owns an album. "scrapbook" (rawScrapbook) is base64 of a bit field, one bit per entry,
/// highest bit of each byte first; a quest monster with id n is entry n.
/// </summary>
public class Scrapbook
{
    public const int TotalEntries = 2283;

    public Scrapbook(Account acc)
    {
        Account = acc;
    }

    public Scrapbook(List<string> save, Account acc) : this(acc)
    {
        Count = save.Count > 438 && int.TryParse(save[438], out var c) ? c : 0;
        Exists = save.Count > 439 && save[439] == "1";
    }

    public Account Account { get; }
    public int Count { get; private set; }
    public bool Exists { get; private set; }
    public string? rawScrapbook { get; private set; }
    public double Progress => Count * 100.0 / TotalEntries;

    public void UpdateScrapbook(string raw)
    {
        rawScrapbook = raw;
        Exists = true;
        var bits = Bits();
        if (bits != null)
            Count = bits.Sum(b => System.Numerics.BitOperations.PopCount(b));
    }

    public bool HasMonster(int monsterId)
    {
        var bits = Bits();
        return bits != null && monsterId >= 0 && monsterId / 8 < bits.Length && (bits[monsterId / 8] & (0x80 >> (monsterId % 8))) != 0;
    }

    private byte[]? Bits()
    {
        if (string.IsNullOrEmpty(rawScrapbook))
            return null;
        try { return Convert.FromBase64String(rawScrapbook); }
        catch (FormatException) { return null; }
    }

    public override bool Equals(object? obj) => obj is Scrapbook s && s.Count == Count && s.Exists == Exists && s.rawScrapbook == rawScrapbook;

    public override int GetHashCode() => HashCode.Combine(Count, Exists, rawScrapbook);
}
