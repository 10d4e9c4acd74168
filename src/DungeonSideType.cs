/*
 * A dungeon side, Light or Shadow, with None as the zero default.
 */
namespace TorleLix.Common;

public enum DungeonSideType
{
	None,
	Light,
	Shadow
}
