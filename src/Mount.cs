/*
 * Mounts numbered Cow 1 to Dragon 4, so 0 matches no member.
 */
namespace TorleLix.Common;

public enum Mount {
	Cow = 1,
	Horse,
	Tiger,
	Dragon
}
