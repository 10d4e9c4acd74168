/*
 * Potion sizes whose values are 10, 15 and 25 rather than ordinals.
 */
namespace TorleLix.Common;

public enum PotionSize
{
	Small = 10,
	Medium = 15,
	XXL = 25
}
