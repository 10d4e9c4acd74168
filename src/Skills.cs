namespace TorleLix.Common;

/// <summary>One attribute of a Skills set: the trained base, the bonus on top and the price of the next point.</summary>
public sealed class Skill
{
    public long BaseValue { get; set; }
    public long BonusValue { get; set; }
    public double Cost { get; set; }

    public Skill Copy() => (Skill)MemberwiseClone();

    public override bool Equals(object? obj) =>
        obj is Skill o && BaseValue == o.BaseValue && BonusValue == o.BonusValue && Cost == o.Cost;

    public override int GetHashCode() => HashCode.Combine(BaseValue, BonusValue, Cost);
}

/// <summary>
/// The five attributes of a fighter: base values (bought or fixed), bonus values (items, calculated
/// boni) and the price of the next point, plus the attribute boni of the pets.
/// </summary>
public class Skills
{
    private readonly Dictionary<Skilltype, Skill> skills = [];
    private readonly Dictionary<Skilltype, long> petSkills = [];

    public Skills(SkillJar baseSkills) : this(baseSkills, SkillJar.Empty)
    {
    }

    public Skills(SkillJar baseSkills, SkillJar bonusSkills, double cost = 0)
        : this(baseSkills, bonusSkills, cost, cost, cost, cost, cost)
    {
    }

    public Skills(SkillJar baseSkills, SkillJar bonusSkills, double strengthCost, double dexterityCost,
        double intelligenceCost, double enduranceCost, double luckCost)
    {
        double[] costs = [strengthCost, dexterityCost, intelligenceCost, enduranceCost, luckCost];
        foreach (var type in Enum.GetValues<Skilltype>())
        {
            skills[type] = new Skill { BaseValue = baseSkills[type], BonusValue = bonusSkills[type], Cost = costs[(int)type] };
            petSkills[type] = 0;
        }
    }

    /// <summary>True while every base and bonus value is still 0 (no save data read yet).</summary>
    public bool NullInitialized => skills.Values.All(s => s.BaseValue == 0 && s.BonusValue == 0);

    /// <summary>
    /// The attributes. With copy the caller gets a snapshot; without, the live entries, whose
    /// BaseValue may be changed.
    /// </summary>
    public Dictionary<Skilltype, Skill> getSkillList(bool copy) =>
        copy ? skills.ToDictionary(kv => kv.Key, kv => kv.Value.Copy()) : skills;

    /// <summary>Base plus bonus of every attribute.</summary>
    public Dictionary<Skilltype, long> getTotalSkills() =>
        skills.ToDictionary(kv => kv.Key, kv => kv.Value.BaseValue + kv.Value.BonusValue);

    public void changeBaseValue(Skilltype type, long value) => skills[type].BaseValue = value;

    /// <summary>
    /// Stores a calculated total: value is base, items and potion bonus, multiplier the pet part on
    /// top. The bonus becomes what the total adds to the base, so base + bonus is the total.
    /// </summary>
    public void changeCalcedBoni(Skilltype type, long value, long multiplier)
    {
        var s = skills[type];
        s.BonusValue = value + multiplier - s.BaseValue;
    }

    /// <summary>Takes the pet attribute boni (the base values of the pet skills).</summary>
    public void mergePetSkills(Skills pet)
    {
        foreach (var type in Enum.GetValues<Skilltype>())
            petSkills[type] = pet.skills[type].BaseValue;
    }

    /// <summary>Takes the base values, bonus values and prices of other, each when its switch is on.</summary>
    public void mergeCharacterSkills(Skills other, bool mergeBase, bool mergeBonus = true, bool mergeCost = true)
    {
        foreach (var (type, s) in skills)
        {
            var o = other.skills[type];
            if (mergeBase) s.BaseValue = o.BaseValue;
            if (mergeBonus) s.BonusValue = o.BonusValue;
            if (mergeCost) s.Cost = o.Cost;
        }
    }

    public override bool Equals(object? obj) =>
        obj is Skills o && skills.All(kv => kv.Value.Equals(o.skills[kv.Key]))
                        && petSkills.All(kv => kv.Value == o.petSkills[kv.Key]);

    public override int GetHashCode() =>
        skills.Values.Aggregate(17, (h, s) => h * 31 + s.GetHashCode());
}
