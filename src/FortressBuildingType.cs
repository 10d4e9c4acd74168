/*
 * Fortress building kinds numbered implicitly from None 0 to GroupBonus 13; GemSearch is pinned to
 * 15, so 14 has no member.
 */
namespace TorleLix.Common;

public enum FortressBuildingType
{
    None,
    Fortress,
    Worker,
    Wooder,
    Stoner,
    GemMine,
    Academy,
    Guild,
    Barracks,
    MagicTower,
    Treasury,
    Forge,
    Wall,
    GroupBonus,
    GemSearch = 15,
}
