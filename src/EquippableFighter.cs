/*
 * Abstract base for a fighter that derives its combat stats from the items in Equipment. Each stat
 * getter sums item values, gems and epic values, scales them by a class bonus, adds the base skill
 * value and then potion and pet bonuses, and records the split back into Skills. Subclasses supply
 * level, damage, name, weapon gem factor and portal modifiers, and GetClass drives main stat,
 * damage factor, life multiplier and which items may be equipped. Equality and the 64-bit hash are
 * built from these derived values, not from identity or the items themselves. Simulation copies
 * made by Clone or Copy suppress PropertyChanged notifications.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TorleLix.Common;

public abstract class EquippableFighter : 
    BaseClass, IEquippableFighter
{
    /// <summary>
    /// Drives MainStat, DamageFactor, life, the class bonus factor and the equip rules in
    /// canEquipItem.
    /// </summary>
    public abstract ClassType GetClass();

    public virtual IFighter[] SimulatorEnemies => [];
    /// <summary>
    /// Public field: Clone shares this instance with the original, while Copy gives the copy its
    /// own clone.
    /// </summary>
    public Equipment Equipment = new();

    protected EquippableFighter(string className) : base(className)
    {
        // Goes through the Skills setter, so Skills is non-null from construction; getSkills calls
        // changeCalcedBoni on it without a null check.
        Skills = new Skills(default(SkillJar), default(SkillJar), 0d, 0d, 0d, 0d, 0d);
    }

    /// <summary>
    /// Picks the stat of the base class type that MainClassType maps to; any other mapping gives 0.
    /// </summary>
    public long MainStat => GetClass().MainClassType() switch
    {
        ClassType.Warrior => getStrength(),
        ClassType.Mage => getIntelligence(),
        ClassType.Scout => getDexterity(),
        _ => 0
    };

    /// <summary>
    /// An empty slot gives null; an item there that is not a Weapon makes the cast throw
    /// InvalidCastException.
    /// </summary>
    public Weapon Weapon => (Weapon)Equipment[ItemEquipPos.Weapon];

    public Item OffHand => Equipment[ItemEquipPos.Shield];

    /// <summary>
    /// Per-class multiplier; for example an Assassin gets 0.625 and every class not listed gets
    /// 1.0.
    /// </summary>
    public double DamageFactor => GetClass() switch
    {
        ClassType.Druid => 0.3333333333333333,
        ClassType.Assassin => 0.625,
        ClassType.Necromancer => 0.5556,
        _ => 1.0
    };


    /// <summary>
    /// True only when every one of the ten values is nonzero; each stat call recomputes from the
    /// items and also writes into Skills.
    /// </summary>
    public bool CanSimulateFight => getStrength() != 0
                                    && getArmor() != 0
                                    && getDexterity() != 0
                                    && getIntelligence() != 0
                                    && getLevel() != 0
                                    && getLife() != 0
                                    && getLuck() != 0
                                    && getMaxDamage() != 0
                                    && getMinDamage() != 0
                                    && getStamina() != 0;

    public bool IsSimulation { get; set; }

    public abstract int getLevel();
    public abstract long getMaxDamage();
    public abstract long getMinDamage();
    public abstract double getAverageWeaponDamage();
    public abstract int getPortalDamageModifier();
    public abstract string getName();
    public abstract int getWeaponGemFactor();
    public abstract int getPortalLifeModifier();

    private Skills _skills;

    /// <summary>
    /// The first assignment always stores the value; later ones store and notify only when Equals
    /// reports a different value.
    /// </summary>
    public Skills Skills
    {
        get => _skills;
        set { if (_skills == null || ! _skills.Equals(value)) { _skills = value; NotifyPropertyChanged(nameof(Skills)); } }
    }

    /// <summary>
    /// Shallow copy: Equipment and Skills stay shared with the original, so equipping on the copy
    /// also changes the original's slots.
    /// </summary>
    public IEquippableFighter Clone(bool isSimulation = false)
    {
        var copy = (EquippableFighter)MemberwiseClone();
        // Drops the original's subscribers so changes on the copy never reach them.
        copy.PropertyChanged = null;
        copy.IsSimulation = isSimulation;
        return copy;
    }

    /// <summary>
    /// Ignores anything that is not an Item or that canEquipItem rejects, and does nothing when no
    /// slot can be found.
    /// </summary>
    public void equipItem(IItem pItem, ItemType overridePosition = ItemType.None)
    {
        if (pItem is not Item item || !canEquipItem(item)) return;

        // The override position wins whenever it maps to a slot; otherwise the item's own position
        // decides.
        var pos = overridePosition.EquipPosition() ?? item.Position.EquipPosition();
        if (pos == null) return;
        var eqPos = pos.Value;
        // Re-equipping an equal item is a no-op, so no notification is raised.
        if (Equals(Equipment[eqPos], item)) return;

        // Replaces whatever was in the slot and then notifies with the slot name as the property
        // name.
        Equipment[eqPos] = item;
        NotifyPropertyChanged($"{eqPos}");
    }

    public IItem getIItem(ItemType position)
    {
        return getItem(position);
    }

    /// <summary>
    /// Builds the fighter through FixValuePlayer.toClass and then shifts its level by the global
    /// relative level, clamped to at least 1; level 5 with a setting of -10 gives -5 and then 1.
    /// </summary>
    public IFighter convertToClass(ClassType ct, DSkillJar potionBoni, DSkillJar petBoni, bool pOverride = false,
        double damageFactor = 1d)
    {
        var r = FixValuePlayer.toClass(this, ct, potionBoni, petBoni, pOverride, damageFactor);
        r.Level += GlobalSettings.Settings.SimulationRelativeLevel;
        r.Level = Math.Max(1, r.Level);
        return r;
    }

    /// <summary>
    /// Same as the other overload but with DSkillJar.Empty for both the potion and the pet bonuses.
    /// </summary>
    public IFighter convertToClass(ClassType ct, bool pOverride = false, double damageFactor = 1d)
    {
        var r = FixValuePlayer.toClass(this, ct, DSkillJar.Empty, DSkillJar.Empty, pOverride, damageFactor);
        r.Level += GlobalSettings.Settings.SimulationRelativeLevel;
        r.Level = Math.Max(1, r.Level);
        return r;
    }


    /// <summary>
    /// Sums armor over every equipped item except those whose position is Shield.
    /// </summary>
    public virtual int getArmor()
    {
        var arm = 0;
        foreach( var a in getItems())
        {
            if (a.Position != ItemType.Shield)
                arm += a.Armor;
        }
        return arm;
    }

    /// <summary>
    /// A null factor counts as 0, so calling with no arguments gives the stat without potion or pet
    /// bonus.
    /// </summary>
    public virtual long getStrength(double? pPotionFactor = null, double? pPetFactor = null)
    {
        return getSkills(Skilltype.Strength, GemType.Strength, pPotionFactor ?? 0d, pPetFactor ?? 0d);
    }
    public virtual long getDexterity(double? pPotionFactor = null, double? pPetFactor = null)
    {
        return getSkills(Skilltype.Dexterity, GemType.Dexterity, pPotionFactor ?? 0d, pPetFactor ?? 0d);
    }
    public virtual long getIntelligence(double? pPotionFactor = null, double? pPetFactor = null)
    {
        return getSkills(Skilltype.Intelligence, GemType.Intelligence, pPotionFactor ?? 0d, pPetFactor ?? 0d);
    }

    public virtual long getStamina(double? pPotionFactor = null, double? pPetFactor = null)
    {
        return getSkills(Skilltype.Endurance, GemType.Constitution, pPotionFactor ?? 0d, pPetFactor ?? 0d);
    }
    public virtual long getLuck(double? pPotionFactor = null, double? pPetFactor = null)
    {
        return getSkills(Skilltype.Luck, GemType.Luck, pPotionFactor ?? 0d, pPetFactor ?? 0d);
    }

    /// <summary>
    /// Passes each stat's own component of the potion and pet jars to the matching getter.
    /// </summary>
    public virtual DSkillJar getAllSkills(DSkillJar pPotionFactor = default, DSkillJar pPetFactor = default)
    {
        return new DSkillJar(getStrength(pPotionFactor.Strength, pPetFactor.Strength),
            getDexterity(pPotionFactor.Dexterity, pPetFactor.Dexterity),
            getIntelligence(pPotionFactor.Intelligence, pPetFactor.Intelligence),
            getStamina(pPotionFactor.Endurance, pPetFactor.Endurance),
            getLuck(pPotionFactor.Luck, pPetFactor.Luck));
    }

    /// <summary>
    /// Stamina times the class life multiplier times (level + 1), scaled by the portal life
    /// percentage and truncated by the long cast; stamina 1000, multiplier 5, level 99 and portal
    /// 10 give 1000*5*100*1.1 = 550000.
    /// </summary>
    public virtual long getLife(double? pPotionFactor = null, double? pPetFactor = null)
    {
        return (long)(getStamina(pPotionFactor ?? 0d, pPetFactor ?? 0d) * GetClass().LifeMultiplier() * (getLevel() + 1) * (1 + getPortalLifeModifier() / 100d));
    }

    Enchantment IFighter.GetEnchantments()
    {
        var items = getItems();
        // ORs the enchantment flags of all items; the Any check is needed because Aggregate
        // without a seed throws on an empty sequence.
        return items.Any() ? items.Select(v => v.Enchantment).Aggregate((a, b) => a | b) : Enchantment.None;
    }

    /// <summary>
    /// Unlike Clone, it gives the copy its own Equipment and keeps the PropertyChanged subscribers;
    /// with isSimulation true NotifyPropertyChanged suppresses them anyway.
    /// </summary>
    public IEquippableFighter Copy(bool isSimulation = false) 
    {
        var copy = (EquippableFighter)MemberwiseClone();
        copy.Equipment = Equipment.Clone();
        copy.IsSimulation = isSimulation;
        return copy;
    }

    public bool getCanSimulateFight()
    {
        return CanSimulateFight;
    }

    /// <summary>
    /// Hashes the same derived values that Equals compares, joined by dashes, so fighters that
    /// compare equal get equal hashes.
    /// </summary>
    public virtual long Get64HashCode()
    {
        return HashGen.GetHashCodeInt64(
            $"{getLevel()}-{getPortalDamageModifier()}-{getLife()}-{getMaxDamage()}-{getStrength()}-{getIntelligence()}-{getDexterity()}-{getStamina()}-{getLuck()}-{getArmor()}-{getAverageWeaponDamage()}-{((IFighter)this).GetEnchantments()}-{getName()}");
    }
    public override int GetHashCode()
    {
        return (int)Get64HashCode();
    }

    /// <summary>
    /// Equality by derived stats: two fighters with different items but the same totals, name and
    /// enchantments compare equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is not EquippableFighter) return false;
        if (ReferenceEquals(this, obj)) return true;
        var o = (EquippableFighter)obj;
        return
            getLevel() == o.getLevel() &&
            getPortalDamageModifier() == o.getPortalDamageModifier() &&
            getLevel() == o.getLevel() &&
            getPortalDamageModifier() == o.getPortalDamageModifier() &&
            getLife() == o.getLife() &&
            getMaxDamage() == o.getMaxDamage() &&
            getStrength() == o.getStrength() &&
            getIntelligence() == o.getIntelligence() &&
            getDexterity() == o.getDexterity() &&
            getStamina() == o.getStamina() &&
            getLuck() == o.getLuck() &&
            getArmor() == o.getArmor() &&
            getAverageWeaponDamage() == o.getAverageWeaponDamage() &&
            ((IFighter)this).GetEnchantments() == ((IFighter)o).GetEnchantments() &&
            getName() == o.getName();
    }

    public event PropertyChangedEventHandler PropertyChanged;
    public virtual void NotifyPropertyChanged(string propertyName)
    {
        // Simulation copies never raise PropertyChanged.
        if (IsSimulation)
        {
            return;
        }
        this.PropertyChanged?.InvokeEvent(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Items that cannot be equipped are refused first; items with no class fit every fighter.
    /// </summary>
    public virtual bool canEquipItem(Item item)
    {
        if (!item.CanEqip)
        {
            return false;
        }

        if (item.Class == ClassType.None)
        {
            return true;
        }

        var fighterClass = GetClass();
        // Hybrid classes take the weapon from one base class and all other items from another: an
        // Assassin needs a Warrior weapon and Scout gear, and a DemonHunter needs a Scout weapon,
        // Warrior gear and no shield; a class not listed throws SwitchExpressionException.
        return fighterClass switch
        {
            ClassType.All => true,
            ClassType.Warrior or ClassType.Paladin => item.Class is ClassType.Warrior,
            ClassType.Mage or ClassType.Necromancer => item.Class is ClassType.Mage,
            ClassType.Scout => item.Class is ClassType.Scout,
            ClassType.Berserker => item.Class is ClassType.Warrior && item is not Shield,
            ClassType.Assassin => (item is Weapon ? ClassType.Warrior : ClassType.Scout) == item.Class,
            ClassType.WarMage => (item is Weapon ? ClassType.Warrior : ClassType.Mage) == item.Class,
            ClassType.PlagueDoctor => (item is Weapon ? ClassType.Warrior : ClassType.Mage) == item.Class,
            ClassType.DemonHunter => (item is Weapon ? ClassType.Scout : ClassType.Warrior) == item.Class && item is not Shield,
            ClassType.Druid or ClassType.Bard => (item is Weapon ? ClassType.Mage : ClassType.Scout) == item.Class,
            _ => throw new SwitchExpressionException(fighterClass)
        };
    }

    /// <summary>
    /// Returns null when the position has no equipment slot.
    /// </summary>
    public Item getItem(ItemType position)
    {
        var pos = position.EquipPosition();
        return pos == null ? null : getItem(pos.Value);
    }

    public Item getItem(ItemEquipPos position)
    {
        return Equipment[position];
    }

    /// <summary>
    /// Clears the slot without raising PropertyChanged, unlike equipItem.
    /// </summary>
    public void DeleteItem(ItemType position)
    {
        var pos = position.EquipPosition();
        if (pos == null) return;
        Equipment[pos.Value] = null;
    }


    /// <summary>
    /// WarMage and Berserker get an 11 percent bonus on item stats; all other classes get 1.0.
    /// </summary>
    public virtual double getClassBonusFactor()
    {
        return GetClass() is not (ClassType.WarMage or ClassType.Berserker) ? 1.0 : 1.11;
    }

    /// <summary>
    /// Computes one stat: for items totalling 100, class factor 1.0, base 50, potion 0.25 and pet
    /// 0.1, a = 150, flat = round(37.5) = 38, pet = floor(188 * 0.1) = 18, and the result is 206.
    /// </summary>
    private long getSkills(Skilltype sk, GemType gt, double PotionFactor = 0d, double PetFactor = 0d)
    {
        double a = 0;

        foreach (var item in getItems())
        {
            switch (sk)
            {
                case Skilltype.Strength:
                    a += item.Strength;
                    break;
                case Skilltype.Dexterity:
                    a += item.Dexterity;
                    break;
                case Skilltype.Intelligence:
                    a += item.Intelligence;
                    break;
                case Skilltype.Endurance:
                    a += item.Stamina;
                    break;
                case Skilltype.Luck:
                    a += item.Luck;
                    break;
            }

            // hacky, but every ench would be added even on different skills
            a += item.EpicValue;

            // A gem counts only if its type matches this stat or is GemType.All.
            if (item.Gem is { GemType: var t } && (t == gt || t == GemType.All))
            {
                // Only the weapon's gem is scaled by the subclass's weapon gem factor.
                a += item.Position == ItemType.Weapon ? item.Gem.Value * getWeaponGemFactor() : item.Gem.Value;
            }
        }

        // The class bonus scales only the item part; the base value added next is not scaled.
        a *= getClassBonusFactor();

        {
            a += Skills?.getSkillList(false)[sk]?.BaseValue ?? 0;
            // The potion bonus rounds halves away from zero, so 37.5 becomes 38.
            var skillFlat = (long)Math.Round(a * PotionFactor, MidpointRounding.AwayFromZero);
            // The pet bonus applies to the value already raised by the potion bonus and always
            // rounds down.
            var skillMultiplier = (long)Math.Floor((a + skillFlat) * PetFactor);
            // Every stat read writes this split into Skills, so even Equals and hash calls update
            // it.
            Skills.changeCalcedBoni(sk, skillFlat + (long)a, skillMultiplier);

            // The cast truncates any fraction left by the class factor, for example 150.9 becomes
            // 150.
            return (long)a + skillFlat + skillMultiplier;
        }
    }

    public virtual long getLife()
    {
        return getLife(0d, 0d);
    }

    /// <summary>
    /// Deferred query over the non-null slots, re-evaluated on every enumeration.
    /// </summary>
    public IEnumerable<Item> getItems()
    {
        return Equipment.Values.Where(a => a != null).Select(a => a);
    }
}
