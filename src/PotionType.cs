/*
 * Potion kinds: five attributes at 1 to 5 and Eternal_Life at 16.
 */
namespace TorleLix.Common;

public enum PotionType {
	None = 0,
	Strength = 1,
	Dexterity = 2,
	Intelligence = 3,
	Constitution = 4,
	Luck = 5,
	Eternal_Life = 16
}
