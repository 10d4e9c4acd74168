/*
 * Fortress unit kinds numbered from 1, so the default value 0 names no unit.
 */
namespace TorleLix.Common;

public enum FortressUnitType
{
    Soldier = 1,
    Magicians = 2,
    Archer = 3,
}
