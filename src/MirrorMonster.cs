/*
 * Copies an account's stats, name, class and portal bonus onto a new plain Monster. The account
 * can then be fought like a monster, with this instance's DungeonLevel attached.
 */
namespace TorleLix.Common;

public class MirrorMonster : Monster {
    public Monster initMirrorMonster(Account acc) =>
        new Monster
        {
            Armor = acc.Armor,
            ClassType = acc.Class,
            Dexterity = acc.getDexterity(),
            Intelligence = acc.getIntelligence(),
            Level = acc.Level,
            Life = acc.getLife(),
            Luck = acc.getLuck(),
            MaxDamage = acc.getMaxDamage(),
            MinDamage = acc.getMinDamage(),
            AverageWeaponDamage = acc.getAverageWeaponDamage(),
            PortalDamageModifier = acc.PortalDamageBonus,
            Name = acc.Name,
            Stamina = acc.getStamina(),
            Strength = acc.getStrength(),
            DungeonLevel = DungeonLevel,
        };
}
