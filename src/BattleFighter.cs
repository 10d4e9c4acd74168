/*
 * Turns either a monster or an upgradeable fighter into one flat combat snapshot for the fight
 * simulation: name, level, class, attributes, hit points, portal damage multiplier and an
 * EquipmentEffects summary. Both constructors fill the same properties, and neither sets
 * ClassEffect, which starts null. Equals and GetHashCode use the same fields, and neither uses
 * Name, so fighters with different names but identical stats and state compare equal. ClassEffect
 * subclasses hold per-class fight state. Reset clears that state and refills hit points, so one
 * snapshot can run several fights.
 */
using System;
using System.Collections.Generic;

namespace TorleLix.Common;

public sealed class BattleFighter {
   /// <summary>
   /// Monsters never count as companions. They get no offhand and no enchantment flags, and
   /// GladiatorLvl stays at its default 0.
   /// </summary>
   public BattleFighter(Monster monster) {
       Name = monster.Name;

       (Element DamageType, int Damage)? runeAtk = null;

       var elementRes = new EnumMap<Element, int>();
       var runes      = monster.Runes;
       // Runes is initialised on Monster but is a public field and can be set to null. In that
       // case the weapon gets no rune attack and resistances stay an empty map.
       if (runes != null) {
           runeAtk    = (runes.DamageType, runes.Damage);
           elementRes = runes.Resistences;
       }

       IsCompanion  = false;
       Level        = monster.Level;
       Class        = monster.ClassType;
       Attributes   = monster.Skills.getTotalSkills();
       MaxHp        = monster.Life;
       CurrentHp    = MaxHp;
       Equip        = new EquipmentEffects {
           ElementRes = elementRes,
           Weapon = new SimWeapon { MinDmg = (int)monster.MinDamage, MaxDmg = (int)monster.MaxDamage, RuneAtkBonus = runeAtk },
           Offhand        = null,
           ReactionBoost  = false,
           ExtraCritDmg   = false,
           Armor          = monster.Armor,
       };
       // 1.0 is the neutral multiplier, so monsters get no portal bonus. Fighters built from
       // UpgradeableFighter derive theirs from a percentage.
       PortalDmgBonus = 1.0;
       ClassEffect       = null;

   }

   /// <summary>
   /// HitPoints is given the totalled attributes, so Attributes must be set before MaxHp. Equip
   /// starts with only an empty resistance map, and the loop below fills it.
   /// </summary>
   public BattleFighter(UpgradeableFighter fighter) {
       Name = fighter.Name;
       Attributes  = fighter.TotalAttributes();
       MaxHp       = fighter.HitPoints(Attributes);
       CurrentHp   = MaxHp;
       GladiatorLvl = fighter.GladiatorLvl;
       Equip       = new EquipmentEffects {
           ElementRes = new()
       };
       // Weapon and Offhand are set only inside this loop, so they stay null if no Weapon or
       // Shield entry is listed in Equipment.
       foreach (var (position, item) in fighter.Equipment) {
           if (item is null) {
               // An empty weapon slot gets unarmed damage. An empty shield slot gets unarmed
               // offhand damage only for an Assassin. Any other empty slot adds nothing.
               switch (position) {
               case ItemEquipPos.Weapon:
                   var (minDmg, maxDmg) = CalcUnarmedBaseDmg(position, fighter.Level, fighter.Class);
                   Equip.Weapon = new SimWeapon { MinDmg = minDmg, MaxDmg = maxDmg };
                   break;
               case ItemEquipPos.Shield when fighter.Class is ClassType.Assassin:
                   var (minDmg2, maxDmg2) = CalcUnarmedBaseDmg(position, fighter.Level, fighter.Class);
                   Equip.Offhand = new SimWeapon { MinDmg = minDmg2, MaxDmg = maxDmg2 };
                   break;
               }
               continue;
           }

           // Armor is summed over every equipped item of any kind, not just armour pieces.
           Equip.Armor += item.Armor;
           switch (item.Enchantment) {
               case Enchantment.SwordOfVengeance:
                   Equip.ExtraCritDmg = true;
                   break;
               case Enchantment.ShadowOfTheCowboy:
                   Equip.ReactionBoost = true;
                   break;
           }

           (Element DamageType, int Damage)? runeAtk = null;
           // Resistance runes add to Equip.ElementRes straight away. A damage rune is only kept in
           // runeAtk, which is attached only if this item turns out to be a weapon in the Weapon
           // or Shield slot.
           var rune = item.Rune;
           if (rune != null) {
               switch (rune.RuneType) {
                   case RuneType.FireResistance:
                       processeRune(Element.Fire);
                       break;
                   case RuneType.ColdResistence:
                       processeRune(Element.Cold);
                       break;
                   case RuneType.LightningResistance:
                       processeRune(Element.Lightning);
                       break;
                   case RuneType.TotalResistence:
                       // Adds the rune value to every Element value, e.g. a value of 5 raises
                       // Fire, Cold and Lightning by 5 each.
                       foreach (var el in Enum.GetValues<Element>()) {
                           Equip.ElementRes[el] += rune.Value;
                       }
                       break;
                   case RuneType.FireDamage:
                       runeAtk = (Element.Fire, rune.Value);
                       break;
                   case RuneType.ColdDamage:
                       runeAtk = (Element.Cold, rune.Value);
                       break;
                   case RuneType.LightningDamage:
                       runeAtk = (Element.Lightning, rune.Value);
                       break;
               }

               void processeRune(Element element) {
                   Equip.ElementRes[element] += rune.Value;
               }
           }

           if (item is Weapon weapon) {
               switch (position) {
               case ItemEquipPos.Weapon:
                   Equip.Weapon = new SimWeapon { MinDmg = weapon.MinDmg, MaxDmg = weapon.MaxDmg, RuneAtkBonus = runeAtk };
                   break;
               case ItemEquipPos.Shield:
                   Equip.Offhand = new SimWeapon { MinDmg = weapon.MinDmg, MaxDmg = weapon.MaxDmg, RuneAtkBonus = runeAtk };
                   break;
               // A weapon in any other slot is skipped, and continue also stops it from reaching
               // the shield check.
               default:
                   continue;
               }
               continue;
           }

           if (item is Shield) {
               Equip.HasShield = true;
           }
       }
       // The bonus is a percentage turned into a multiplier, e.g. PortalDamageBonus 25 gives 1.25.
       PortalDmgBonus = 1.0 + (fighter.PortalDamageBonus / 100.0);
       IsCompanion = fighter.IsCompanion;
       Class       = fighter.Class;
       Level       = fighter.Level;
   }


   public string                      Name           { get; set; }
   public bool                        IsCompanion    { get; set; }
   public int Level             { get; set; }
   public ClassType                   Class          { get; set; }
   public Dictionary<Skilltype, long> Attributes     { get; set; }
   public long                        MaxHp          { get; set; }
   public long                        CurrentHp      { get; set; }
   public EquipmentEffects            Equip          { get; set; }
   public double                      PortalDmgBonus { get; set; }
   public ClassEffect?                ClassEffect    { get; set; }

   public override string ToString() => $"{Name} - ({CurrentHp}/{MaxHp})";

   /// <summary>
   /// Attributes is a dictionary, so it is compared by content through DictionaryUtils rather than
   /// by reference. Equip and ClassEffect rely on their own Equals overrides.
   /// </summary>
   public override bool Equals(object? obj) {
       if (obj is BattleFighter other
           && IsCompanion    == other.IsCompanion
           && Level    == other.Level
           && Class          == other.Class
           && PortalDmgBonus.Equals(other.PortalDmgBonus)
           && MaxHp          == other.MaxHp
           && CurrentHp      == other.CurrentHp
           && Equals(ClassEffect, other.ClassEffect)
           && GladiatorLvl   == other.GladiatorLvl
           && Equals(Equip, other.Equip)) {
           return DictionaryUtils.DictionaryEquals(Attributes, other.Attributes);
       }
       return false;
   }

   /// <summary>
   /// Hashes exactly the fields Equals compares, with Name left out, so equal fighters get equal
   /// hashes.
   /// </summary>
   public override int GetHashCode() {
       HashCode hash = new HashCode();
       hash.Add(IsCompanion);
       hash.Add(Level);
       hash.Add(Class);
       hash.Add(PortalDmgBonus);
       hash.Add(MaxHp);
       hash.Add(CurrentHp);
       hash.Add(ClassEffect);
       hash.Add(GladiatorLvl);
       hash.Add(Equip);
       DictionaryUtils.AddDictionaryToHash(Attributes, ref hash);
       return hash.ToHashCode();
   }

   public int GladiatorLvl;

   /// <summary>
   /// At level 10 or below the result is always (1, 2). Above that, damage is (level − 9) × slot
   /// factor × class WeaponMultiplier. The slot factor is 1.25 for an Assassin's main hand, 0.875
   /// for an Assassin's offhand and 0.7 for everyone else.
   /// </summary>
   private static (int minBaseDmg, int maxBaseDmg) CalcUnarmedBaseDmg(ItemEquipPos slot, int level, ClassType ct) {
       if (level <= 10) {
           return (1, 2);
       }
       float levelDmgBonus = level - 9;
       double weaponCategory = ct == ClassType.Assassin && slot == ItemEquipPos.Weapon ? 1.25 : ct == ClassType.Assassin ? 0.875 : 0.7;
       double damageMulti = levelDmgBonus * weaponCategory * ct.WeaponMultiplier();
       // Truncation with floors of 1 and 2. For example, at level 19 for an Assassin main hand, if
       // WeaponMultiplier were 2: 10 × 1.25 × 2 = 25, giving min trunc(16.67) = 16 and max
       // trunc(33.33) = 33.
       var minBase = Math.Max(Math.Truncate(damageMulti * 2.0 / 3.0), 1.0);
       var maxBase = Math.Max(Math.Truncate(damageMulti * 4.0 / 3.0), 2.0);
       return ((int)minBase, (int)maxBase);
   }

   /// <summary>
   /// Only ClassEffect and CurrentHp change. Attributes, Equip and the other stats stay as built.
   /// </summary>
   public void Reset() {
       ClassEffect = null;
       CurrentHp   = MaxHp;
   }
}

public abstract class ClassEffect {
   /// <summary>
   /// Returns the swoop count when the effect is a DruidClassEffect, and 0 for any other effect
   /// type.
   /// </summary>
   public int DruidSwoops() => this is DruidClassEffect de ? de.Swoops : 0;
}

sealed class DruidClassEffect : ClassEffect {
   public bool Bear;
   public int  Swoops;

   public override bool Equals(object? obj)
       => obj is DruidClassEffect other && Bear == other.Bear && Swoops == other.Swoops;

   public override int GetHashCode() => HashCode.Combine(Bear, Swoops);
}

sealed class BardClassEffect : ClassEffect {
   public HarpQuality Quality;
   public int         Remaining;

   public override bool Equals(object? obj)
       => obj is BardClassEffect other && Quality == other.Quality && Remaining == other.Remaining;

   public override int GetHashCode() => HashCode.Combine(Quality, Remaining);
}

sealed class NecromancerClassEffect : ClassEffect {
   public int     Remaining;
   public int     Revived;
   public Minion  Typ;

   public override bool Equals(object? obj)
       => obj is NecromancerClassEffect other
          && Typ       == other.Typ
          && Revived   == other.Revived
          && Remaining == other.Remaining;

   public override int GetHashCode() => HashCode.Combine(Typ, Revived, Remaining);
}

/// <summary>
/// Has no fields and no Equals override, so two separate instances compare by reference and are not
/// equal.
/// </summary>
sealed class WarMageClassEffect : ClassEffect;

sealed class DemonHunterClassEffect : ClassEffect {

   public int Revived;

   public override bool Equals(object? obj)
       => obj is DemonHunterClassEffect other && Revived == other.Revived;

   public override int GetHashCode() => Revived.GetHashCode();
}
