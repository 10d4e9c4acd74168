namespace TorleLix.Common;

/// <summary>
/// Snapshot of a character (the account, another player or a companion) for the round-by-round
/// Battle: its attributes with potions and pets, its equipment and the values its life needs.
/// </summary>
public sealed class UpgradeableFighter
{
    public UpgradeableFighter(EquippableFighter fighter)
    {
        Name = fighter.getName();
        Level = fighter.getLevel();
        Class = fighter.GetClass();
        Equipment = fighter.Equipment;
        PortalDamageBonus = fighter.getPortalDamageModifier();
        PortalLifeBonus = fighter.getPortalLifeModifier();
        IsCompanion = fighter is Companion;
        if (fighter is Player p && p.HasPotionEquipped(PotionType.Eternal_Life).potion != null)
            LifeFactor = 1.25;
        Attributes = new()
        {
            [Skilltype.Strength] = fighter.getStrength(),
            [Skilltype.Dexterity] = fighter.getDexterity(),
            [Skilltype.Intelligence] = fighter.getIntelligence(),
            [Skilltype.Endurance] = fighter.getStamina(),
            [Skilltype.Luck] = fighter.getLuck()
        };
    }

    public string Name { get; set; }
    public int Level { get; set; }
    public ClassType Class { get; set; }
    public Equipment Equipment { get; set; }
    public int PortalDamageBonus { get; set; }
    public int PortalLifeBonus { get; set; }
    public bool IsCompanion { get; set; }
    public int GladiatorLvl { get; set; }
    /// <summary>
    /// 1.25 with the eternal-life potion, as Player.getLife counts it.
    /// </summary>
    public double LifeFactor { get; set; } = 1;
    public Dictionary<Skilltype, long> Attributes { get; }

    public Dictionary<Skilltype, long> TotalAttributes() => new(Attributes);

    /// <summary>
    /// Life from constitution: constitution * class multiplier * (level + 1), plus the portal life
    /// bonus in percent.
    /// </summary>
    public long HitPoints(Dictionary<Skilltype, long> attributes) =>
        (long)(attributes.GetValueOrDefault(Skilltype.Endurance) * Class.LifeMultiplier() * (Level + 1)
               * (1 + PortalLifeBonus / 100d) * LifeFactor);
}
