namespace TorleLix.Common;

/// <summary>
/// Character classes with the game's class numbers (1 Warrior, 2 Mage, 3 Scout, ...). None is an
/// item that any class may wear; All is a fighter that may wear every item.
/// </summary>
public enum ClassType
{
    All = -1,
    None = 0,
    Warrior = 1,
    Mage = 2,
    Scout = 3,
    Assassin = 4,
    WarMage = 5,
    Berserker = 6,
    DemonHunter = 7,
    Druid = 8,
    Bard = 9,
    Necromancer = 10,
    Paladin = 11,
    PlagueDoctor = 12
}

public static class ClassTypeExtension
{
    /// <summary>
    /// The base class whose main attribute a class uses: Strength (Warrior), Intelligence (Mage) or
    /// Dexterity (Scout), as FightSimulator.CalculateAttributeReduction groups them.
    /// </summary>
    public static ClassType MainClassType(this ClassType ct) => ct switch
    {
        ClassType.Warrior or ClassType.WarMage or ClassType.Berserker or ClassType.Paladin => ClassType.Warrior,
        ClassType.Mage or ClassType.Druid or ClassType.Bard or ClassType.Necromancer => ClassType.Mage,
        ClassType.Scout or ClassType.Assassin or ClassType.DemonHunter or ClassType.PlagueDoctor => ClassType.Scout,
        _ => ct
    };

    /// <summary>Hit points per point of constitution and level.</summary>
    public static int LifeMultiplier(this ClassType ct) => ct switch
    {
        ClassType.Mage or ClassType.Bard => 2,
        ClassType.Warrior or ClassType.WarMage or ClassType.Druid => 5,
        ClassType.Paladin => 6,
        _ => 4
    };

    /// <summary>Weapon damage per level of the class (unarmed and pet base damage).</summary>
    public static double WeaponMultiplier(this ClassType ct) => ct.MainClassType() switch
    {
        ClassType.Mage => 4.5,
        ClassType.Scout when ct != ClassType.Assassin => 2.5,
        _ => 2
    };

    /// <summary>
    /// Armor per level that reaches the class's damage reduction cap (the caps of
    /// FightSimulator.CalculateDamageReduction), e.g. 50 for a Warrior: level 100 needs 5000.
    /// </summary>
    public static int MaxDamageReductionVal(this ClassType ct) => ct switch
    {
        ClassType.Warrior or ClassType.DemonHunter => 50,
        ClassType.Paladin => 45,
        ClassType.Necromancer => 20,
        ClassType.Mage or ClassType.WarMage => 10,
        _ => 25
    };

    /// <summary>The arena exclusion flag of a class; null for None and All.</summary>
    public static ExcludeClass? AsExludeClass(this ClassType ct) =>
        Enum.TryParse(ct.ToString(), out ExcludeClass e) && e != ExcludeClass.None ? e : null;

    /// <summary>Pets take Warrior, Mage and Scout in turn by their index (1 Warrior, 2 Mage, 3 Scout, 4 Warrior, ...).</summary>
    public static ClassType FromPetIndex(int index) => (ClassType)((index - 1) % 3 + 1);
}
