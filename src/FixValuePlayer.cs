namespace TorleLix.Common;

/// <summary>
/// A fighter whose values are fixed when it is made (guild fights, raids, class conversions).
/// Life can be lowered between the duels of a group fight.
/// </summary>
public class FixValuePlayer : IFighter
{
    /// <summary>
    /// Copies the values a fighter has now (guild member, raid monster or raid boss).
    /// </summary>
    public FixValuePlayer(IFighter f)
    {
        Name = f.getName();
        Class = f.GetClass();
        Level = f.getLevel();
        Armor = f.getArmor();
        Strength = f.getStrength();
        Dexterity = f.getDexterity();
        Intelligence = f.getIntelligence();
        Stamina = f.getStamina();
        Luck = f.getLuck();
        Life = f is EquippableFighter e ? e.getLife() : f.getLife();
        MinDamage = f.getMinDamage();
        MaxDamage = f.getMaxDamage();
        AverageWeaponDamage = f.getAverageWeaponDamage();
        PortalDamageModifier = f.getPortalDamageModifier();
        Enchantments = f.GetEnchantments();
        Skills = f.Skills;
    }

    /// <summary>
    /// The fighter as class ct, with the given potion and pet factors applied to its attributes.
    /// With pOverride the old class's main attribute becomes the new class's main attribute.
    /// Damage is scaled by damageFactor; life follows the new class's life multiplier.
    /// </summary>
    public static FixValuePlayer toClass(EquippableFighter f, ClassType ct, DSkillJar potionBoni, DSkillJar petBoni, bool pOverride = false, double damageFactor = 1d)
    {
        var s = f.getAllSkills(potionBoni, petBoni);
        var r = new FixValuePlayer(f)
        {
            Class = ct,
            Strength = (long)s.Strength,
            Dexterity = (long)s.Dexterity,
            Intelligence = (long)s.Intelligence,
            Stamina = (long)s.Endurance,
            Luck = (long)s.Luck,
            MinDamage = (long)(f.getMinDamage() * damageFactor),
            MaxDamage = (long)(f.getMaxDamage() * damageFactor),
            AverageWeaponDamage = f.getAverageWeaponDamage() * damageFactor
        };
        var from = f.GetClass().MainClassType();
        var to = ct.MainClassType();
        if (pOverride && from != to)
        {
            var main = r.Main(from);
            r.SetMain(from, r.Main(to));
            r.SetMain(to, main);
        }
        r.Life = (long)(r.Stamina * ct.LifeMultiplier() * (r.Level + 1) * (1 + f.getPortalLifeModifier() / 100d));
        return r;
    }

    private long Main(ClassType main) => main switch
    {
        ClassType.Mage => Intelligence,
        ClassType.Scout => Dexterity,
        _ => Strength
    };

    private void SetMain(ClassType main, long value)
    {
        switch (main)
        {
            case ClassType.Mage: Intelligence = value; break;
            case ClassType.Scout: Dexterity = value; break;
            default: Strength = value; break;
        }
    }

    public string Name { get; set; } = "";
    public ClassType Class { get; set; }
    public int Level { get; set; }
    public double Life { get; set; }
    public int Armor { get; set; }
    public long Strength { get; set; }
    public long Dexterity { get; set; }
    public long Intelligence { get; set; }
    public long Stamina { get; set; }
    public long Luck { get; set; }
    public long MinDamage { get; set; }
    public long MaxDamage { get; set; }
    public double AverageWeaponDamage { get; set; }
    public int PortalDamageModifier { get; set; }
    public Enchantment Enchantments { get; set; }
    public Skills Skills { get; set; }

    public ClassType GetClass() => Class;
    public int getArmor() => Armor;
    public long getDexterity(double? pPotionFactor = null, double? pPetFactor = null) => Dexterity;
    public long getIntelligence(double? pPotionFactor = null, double? pPetFactor = null) => Intelligence;
    public int getLevel() => Level;
    public long getLife(double? pPotionFactor = null, double? pPetFactor = null) => (long)Life;
    public long getLuck(double? pPotionFactor = null, double? pPetFactor = null) => Luck;
    public DSkillJar getAllSkills(DSkillJar pPotionFactor = default, DSkillJar pPetFactor = default) =>
        new(Strength, Dexterity, Intelligence, Stamina, Luck);
    public long getMaxDamage() => MaxDamage;
    public long getMinDamage() => MinDamage;
    public double getAverageWeaponDamage() => AverageWeaponDamage;
    public int getPortalDamageModifier() => PortalDamageModifier;
    public string getName() => Name;
    public long getStamina(double? pPotionFactor = null, double? pPetFactor = null) => Stamina;
    public long getStrength(double? pPotionFactor = null, double? pPetFactor = null) => Strength;
    public bool getCanSimulateFight() => Life > 1 && Level > 0;
    public Enchantment GetEnchantments() => Enchantments;
}
