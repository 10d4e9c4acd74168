/*
 * Pet classes, None 0, then Shadow through Water numbered 1 to 5.
 */
namespace TorleLix.Common;

public enum PetClass
{
	None,
	Shadow,
	Light,
	Earth,
	Fire,
	Water
}
