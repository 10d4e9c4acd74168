/*
 * Modes for choosing a dungeon, with None as the zero default.
 */
namespace TorleLix.Common;

public enum DungeonChooseMode {
	None,
	Level,
	WinChance,
	WinChanceNew
}
