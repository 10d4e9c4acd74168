/*
 * A companion fighter tied to an account. It gets its class and display name when constructed,
 * stores a level, and overrides the fighter's attribute, life and damage calculations. Each
 * attribute getter fills any omitted potion or pet factor from the owning account's bonuses and
 * then defers to the base calculation, so a caller can pass explicit factors to override them.
 * Damage starts from the main weapon, or from the base damage properties when there is no weapon,
 * adds any off-hand weapon, and is then scaled by DamageFactor and the main stat.
 */
using System;
using TorleLix.Properties;
using System.ComponentModel;
using System.Linq;

namespace TorleLix.Common;

public class Companion : EquippableFighter, INotifyPropertyChanged {
    #region fields

    private readonly ClassType _class;
    private int _level = 0;

    private readonly string name = "";

    #endregion

    #region ctor

    public Companion(Account acc, ClassType type)
        : base("Companion") {
        this.Account = acc;
        this._class = type;
        // Class types other than the three listed keep the empty initial name.
        name = type switch {
            ClassType.Mage => Resources.Begleiter_Magier,
            ClassType.Scout => Resources.Begleiter_Kundschafter,
            ClassType.Warrior => Resources.Begleiter_Krieger,
            _ => name
        };
    }

    #endregion

    #region properties

    public Account Account { get; }

    /// <summary>
    /// The setter raises the change notification only when the value actually differs.
    /// </summary>
    public int Level {
        get => _level;
        set {
            if (_level == value) {
                return;
            }

            _level = value;
            NotifyPropertyChanged("Level");
        }
    }

    /// <summary>
    /// Companions are simulated against the enemies configured for their owning account.
    /// </summary>
    public override IFighter[] SimulatorEnemies => Account.SimulatorEnemies;

    public int MinDamageBase { get; set; }

    public int MaxDamageBase { get; set; }

    #endregion

    #region methods
    public override int getWeaponGemFactor()
    {
        return 1;
    }
    public override int getLevel() {
        return Level;
    }

    public override string getName() {
        return name;
    }

    public override ClassType GetClass() {
        return _class;
    }

    /// <summary>
    /// Shields are refused on top of whatever the base equipment rules forbid.
    /// </summary>
    public override bool canEquipItem(Item item) {
        return base.canEquipItem(item)
            && item.Position != ItemType.Shield;
    }

    /// <summary>
    /// Because ?? only replaces null, an explicit factor of 0 is kept rather than falling back to
    /// the account bonus.
    /// </summary>
    public override long getDexterity(double? pPotionFactor = null, double? pPetFactor = null)
        => base.getDexterity(pPotionFactor ?? Account.getPotionBonus(PotionType.Dexterity),
            pPetFactor ?? Account.getPetBonus(Skilltype.Dexterity));

    public override long getIntelligence(double? pPotionFactor = null, double? pPetFactor = null)
        => base.getIntelligence(pPotionFactor ?? Account.getPotionBonus(PotionType.Intelligence),
            pPetFactor ?? Account.getPetBonus(Skilltype.Intelligence));

    public override long getLuck(double? pPotionFactor = null, double? pPetFactor = null)
        => base.getLuck(pPotionFactor ?? Account.getPotionBonus(PotionType.Luck), pPetFactor ?? Account.getPetBonus(Skilltype.Luck));

    public override long getStamina(double? pPotionFactor = null, double? pPetFactor = null)
        => base.getStamina(pPotionFactor ?? Account.getPotionBonus(PotionType.Constitution), pPetFactor ?? Account.getPetBonus(Skilltype.Endurance));

    public override long getStrength(double? pPotionFactor = null, double? pPetFactor = null)
        => base.getStrength(pPotionFactor ?? Account.getPotionBonus(PotionType.Strength), pPetFactor ?? Account.getPetBonus(Skilltype.Strength));

    /// <summary>
    /// Life gains a quarter more when any of the three potion slots holds an eternal life potion;
    /// empty slots are skipped by the null-conditional. For example, a base life of 10000 becomes
    /// 10000 + 2500 = 12500, truncated to a whole number.
    /// </summary>
    public override long getLife() {
        double result = base.getLife(Account.getPotionBonus(PotionType.Constitution),
            Account.getPetBonus(Skilltype.Endurance));
        bool hasEternalLifePotion = new[] { Account.Potion1, Account.Potion2, Account.Potion3 }
            .Any(p => p?.PotionType == PotionType.Eternal_Life);

        double lifeMultiplier = 0;
        if (hasEternalLifePotion) {
            lifeMultiplier += result * 0.25;
        }

        return (long)(result + lifeMultiplier);
    }

    public override long getMaxDamage() {
        double result = 0;
        // Without a weapon, MaxDamageBase stands in for the weapon's maximum damage.
        result = Weapon == null ? result + MaxDamageBase : result + Weapon.MaxDmg;
        if (OffHand is Weapon offHandWeapon) {
            result += offHandWeapon.MaxDmg;
        }

        // Clamped to at least 1 so that a missing or zero-damage weapon still produces damage.
        result = Math.Max(1, result);
        result *= DamageFactor;
        // Only a main stat of exactly 0 is replaced by 1 here.
        var str = MainStat == 0 ? 1 : MainStat;
        // For example, damage 100 with DamageFactor 1 and main stat 500 gives 100 × (1 + 50) =
        // 5100; fractions are dropped before returning.
        result = (long)(result * (1 + (str / 10.0)));
        return (long)result;
    }

    public override long getMinDamage() {
        double result = Weapon?.MinDmg ?? MinDamageBase;

        if (OffHand is Weapon offHandWeapon) {
            result += offHandWeapon.MinDmg;
        }

        result = Math.Max(1, result);
        result *= DamageFactor;
        // Any main stat of zero or below counts as 1.
        var str = MainStat <= 0 ? 1 : MainStat;
        result = (long)(result * (1 + (str / 10.0)));

        return (long)result;
    }

    /// <summary>
    /// Only the main weapon is averaged; off-hand damage is not included here.
    /// </summary>
    public override double getAverageWeaponDamage() {
        if (Weapon is { } weapon) {
            return (weapon.MinDmg + weapon.MaxDmg) / 2.0;
        }

        return (MinDamageBase + MaxDamageBase) / 2.0;
    }

    /// <summary>
    /// Companions get no portal damage or life bonus.
    /// </summary>
    public override int getPortalDamageModifier() {
        return 0;
    }

    public override int getPortalLifeModifier() {
        return 0;
    }
    #endregion
}
