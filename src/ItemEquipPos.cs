/*
 * Equipment slot codes from Helmet 1 to Shield 10; Potion is 12 and no member has 11.
 */
namespace TorleLix.Common;


public enum ItemEquipPos {
	Helmet = 1,
	Torso = 2,
	Hand = 3,
	Shoes = 4,
	Amulet = 5,
	Belt = 6,
	Ring = 7,
	Talisman = 8,
	Weapon = 9,
	Shield = 10,
	Potion = 12
}
