/*
 * Quest locations numbered implicitly, None 0 then SprawlingJungle 1 through RottenLands 21, so
 * reordering would change every later value.
 */
namespace TorleLix.Common;

public enum QuestLocation
{
	None,
	SprawlingJungle,
	SkullIsland,
	EvernightForest,
	StumbleSteppe,
	ShadowrockMountain,
	SplitCanyon,
	BlackWaterSwamp,
	FloodedCaldwell,
	TuskMountain,
	MoldyForest,
	Nevermoor,
	BustedLands,
	Erogenion,
	Magmaron,
	SunburnDesert,
	Gnarogrim,
	Northrunt,
	BlackForest,
	Maerwynn,
	PlainsOfOzKorr,
	RottenLands
}
