/*
 * Summarises a fighter's gear as weapon damage ranges with optional rune attacks, per-element
 * resistances, armor and boolean flags. Because SimWeapon is a record, == between weapons compares
 * damage values, not references. EquipmentEffects defines value equality and a matching hash over
 * these fields. Only the Lightning, Fire and Cold resistance entries are compared or hashed.
 */
using System;

namespace TorleLix.Common;

public sealed record SimWeapon {
   public int MaxDmg;
   public int MinDmg;
   /// <summary>
   /// Null when the weapon has no damage rune. Otherwise it holds the element and the extra damage.
   /// </summary>
   public (Element DamageType, int Damage)? RuneAtkBonus;
}

public sealed class EquipmentEffects {
   public EnumMap<Element, int> ElementRes   { get; set; } = new();
   public SimWeapon?              Weapon;
   public bool                  HasShield;
   public SimWeapon?              Offhand;
   public bool                  ReactionBoost { get; set; }
   public bool                  ExtraCritDmg  { get; set; }
   public int                   Armor         { get; set; }

   public override bool Equals(object? obj) =>
       obj is EquipmentEffects other
           && Weapon        == other.Weapon
           && Offhand       == other.Offhand
           && HasShield     == other.HasShield
           && ReactionBoost == other.ReactionBoost
           && ExtraCritDmg  == other.ExtraCritDmg
           && Armor         == other.Armor
           && ElementRes[Element.Lightning] == other.ElementRes[Element.Lightning]
           && ElementRes[Element.Fire]      == other.ElementRes[Element.Fire]
           && ElementRes[Element.Cold]      == other.ElementRes[Element.Cold];

   public override int GetHashCode() {
       var hash = new HashCode();
       hash.Add(Weapon);
       hash.Add(Offhand);
       hash.Add(ReactionBoost);
       hash.Add(ExtraCritDmg);
       hash.Add(Armor);
       hash.Add(ElementRes[Element.Lightning]);
       hash.Add(ElementRes[Element.Fire]);
       hash.Add(ElementRes[Element.Cold]);
       hash.Add(HasShield);
       return hash.ToHashCode();
   }
}
