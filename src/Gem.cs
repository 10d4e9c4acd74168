/*
 * Represents a gem built either from a type, id and value or from an item's raw long array. The
 * numeric id maps to a GemType, and ToString picks a localized template depending on whether
 * Identifier is set.
 */
using System.Resources;
using TorleLix.Properties;

namespace TorleLix.Common;

public class Gem : Item
{
    private static readonly ResourceManager rm = Resources.ResourceManager;

    public Gem(GemType type, int id, int value)
    {
        GemType = type;
        GemIdentifier = id;
        Value = value;
    }

    public Gem(long[] data) : base(data)
    {
        // data[3] holds the gem id and data[16] its value; the id also forms the item Identifier.
        GemIdentifier = (int)data[3];
        GemType = IDtoGemType(GemIdentifier);
        Value = (int)data[16];
        Identifier = "itm15-" + GemIdentifier + "-1";
    }

    public GemType GemType { get; }

    public int GemIdentifier { get; }
    public int Value { get; }

    public override string ToString()
    {
        if (Identifier != null)
        {
            return string.Format(
                Resources.ThisisGem,
                Value, rm.GetString(GemType.ToString())
            );
        }

        return string.Format(
            Resources.ThisHasGem,
            rm.GetString(GemType.ToString()),
            Value
        );
    }

    public override bool Equals(object? obj)
    {
        // Equality ignores GemIdentifier, so gems with different ids but the same type and value
        // compare equal.
        return obj is Gem o && GemType == o.GemType && Value == o.Value;
    }

    public override int GetHashCode()
    {
        var hash = 527;
        // Only the two fields used by Equals feed the hash, so equal gems hash alike.
        hash = hash + GemType.GetHashCode();
        hash = hash * 31 + Value.GetHashCode();
        return hash;
    }

    /// <summary>
    /// The last digit picks the type within each tens group, so 21 and 31 both give Dexterity; any
    /// other id gives None.
    /// </summary>
    public static GemType IDtoGemType(int identifier) => identifier switch
    {
        10 or 20 or 30 => GemType.Strength,
        11 or 21 or 31 => GemType.Dexterity,
        12 or 22 or 32 => GemType.Intelligence,
        13 or 23 or 33 => GemType.Constitution,
        14 or 24 or 34 => GemType.Luck,
        15 or 25 or 35 => GemType.All,
        16 or 26 or 36 => GemType.Legendary,
        _ => GemType.None
    };
}
