/*
 * Races numbered Human 1 through Demon 8, with None 0 as the default.
 */
namespace TorleLix.Common;

public enum RaceType
{
	None,
	Human,
	Elf,
	Dwarf,
	Gnome,
	Orc,
	Dark_Elf,
	Goblin,
	Demon
}
