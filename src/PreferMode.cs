/*
 * Preference modes numbered 0 to 8 in declared order, with MonsterforSA as the default.
 */
namespace TorleLix.Common;

public enum PreferMode
{
	MonsterforSA,
	BetterItem,
	EpicItem,
	Normal,
	PlayEvents,
	KeysAndShards,
	ItemForWitch,
	RedQuests,
	MissingPet
}
