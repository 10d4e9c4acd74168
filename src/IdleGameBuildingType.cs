/*
 * Idle game building kinds numbered from None 0 to Toilet 10.
 */
namespace TorleLix.Common;

public enum IdleGameBuildingType
{
    None,
    Seat,
    PopcornStand,
    ParkingLot,
    Trap,
    Drinks,
    DeadlyTrap,
    VIPSeat,
    Snacks,
    StrayingMonsters,
    Toilet,
}
