/*
 * Weapon extends Item with a damage range read from slots 5 and 6 of the raw data array. It
 * formats a one-line summary whose first number is the integer mean of that range, and it adds the
 * gem when a socket holds one.
 */
using TorleLix.Properties;

namespace TorleLix.Common;

public class Weapon : Item
{
    public Weapon(long[] data) : base(data)
    {
        MinDmg = (int)data[5];
        MaxDmg = (int)data[6];
        // The long values above are truncated by the int casts, and armor is always zero for a
        // weapon.
        Armor = 0;
    }

    public int MinDmg { get; set; }
    public int MaxDmg { get; set; }

    public override string ToString()
    {
        if (HasSocket && Gem is { GemType: not GemType.None })
        {
            // Example: MinDmg 10 and MaxDmg 15 show 12, because integer division drops the half.
            return string.Format("{8}, {0}/{1}/{2}/{3}/{4}/{5}/{6} ({7}) {9} +{10} {11}",
                (MinDmg + MaxDmg) / 2, Strength, Dexterity, Intelligence, Stamina, Luck, EpicValue, SellPrice,
                Position.ToLocalizedString(), Resources.WithGem, Gem.Value,
                Gem.GemType.ToLocalizedString());
        }

        return string.Format("{8}, {0}/{1}/{2}/{3}/{4}/{5}/{6} ({7})",
            (MinDmg + MaxDmg) / 2, Strength, Dexterity, Intelligence, Stamina, Luck, EpicValue, SellPrice,
            Position.ToLocalizedString());
    }
}
