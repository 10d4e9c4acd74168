/*
 * Holds a monster's stats as settable properties. Getter methods return those values directly, and
 * every potion and pet factor parameter is accepted but ignored. getAllSkills packs the five
 * attributes into a DSkillJar, and Skills wraps that with an empty second jar and zero extras.
 * CanSimulateFight reports whether enough data is present to run a fight.
 */
namespace TorleLix.Common;

public class Monster : BaseClass, IFighter{
    public Monster() : base("Monster") { }

    public int DungeonLevel { get; set; }
    public MonsterRunes Runes = new MonsterRunes();

    public string Name { get; set; } = "";

    public ClassType ClassType { get; set; }

    public int Armor { get; set; }

    public long Dexterity { get; set; }

    public long Intelligence { get; set; }

    public int Level { get; set; }

    public long Life { get; set; }

    public long Luck { get; set; }

    public long MaxDamage { get; set; }

    public long MinDamage { get; set; }

    public double AverageWeaponDamage { get; set; }

    public int PortalDamageModifier { get; set; }

    public long Stamina { get; set; }

    public long Strength { get; set; }
    /// <summary>
    /// True only when every listed stat is non-zero. A monster with any of them at 0, for example
    /// Armor, is reported as not simulatable.
    /// </summary>
    public bool CanSimulateFight
        =>    getStrength() is not 0
           && getArmor() is not 0
           && getDexterity() is not 0
           && getIntelligence() is not 0
           && getLevel() is not 0
           && getLife()is not 0
           && getLuck() is not 0
           && getMaxDamage() is not 0
           && getMinDamage() is not 0
           && getStamina() is not 0;

    /// <summary>
    /// Builds a new Skills on every read from the current attributes, so later property changes
    /// show up on the next access.
    /// </summary>
    public Skills Skills => new Skills((SkillJar)getAllSkills(), SkillJar.Empty, 0, 0, 0, 0, 0);

    public ClassType GetClass() => ClassType;
    public int getArmor() => Armor;
    public long getDexterity(double? pPotionFactor = null, double? pPetFactor = null) => Dexterity;
    public long getIntelligence(double? pPotionFactor = null, double? pPetFactor = null) => Intelligence;
    public int getLevel() => Level;
    public long getLife(double? pPotionFactor = null, double? pPetFactor = null) => Life;
    public long getLuck(double? pPotionFactor = null, double? pPetFactor = null) => Luck;

    /// <summary>
    /// The factors are passed through to each getter, but the getters ignore them, so the result is
    /// the raw stats. Stamina is taken from the Endurance factor slot.
    /// </summary>
    public virtual DSkillJar getAllSkills(DSkillJar pPotionFactor = default, DSkillJar pPetFactor = default) =>
        new(

                   getStrength(pPotionFactor.Strength, pPetFactor.Strength),
                   getDexterity(pPotionFactor.Dexterity, pPetFactor.Dexterity),
                   getIntelligence(pPotionFactor.Intelligence, pPetFactor.Intelligence),
                   getStamina(pPotionFactor.Endurance, pPetFactor.Endurance),
                   getLuck(pPotionFactor.Luck, pPetFactor.Luck)
            );

    public long getMaxDamage() => MaxDamage;
    public long getMinDamage() => MinDamage;
    public double getAverageWeaponDamage() => AverageWeaponDamage;
    public int getPortalDamageModifier() => PortalDamageModifier;
    public string getName() => Name;
    public long getStamina(double? pPotionFactor = null, double? pPetFactor = null) => Stamina;
    public long getStrength(double? pPotionFactor = null, double? pPetFactor = null) => Strength;
    public bool getCanSimulateFight() => CanSimulateFight;
}
