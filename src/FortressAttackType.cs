/*
 * Fortress attack variants by soldier count, with Normal as the zero default.
 */
namespace TorleLix.Common;

public enum FortressAttackType
{
    Normal,
    MoreSoldiers,
    LessSoldiers,
    OneSoldier
}
