/*
 * Hellevator tournament kinds; LustAnger is the only one besides the zero default None.
 */
namespace TorleLix.Common;

public enum HellevatorTournamentType
{
    None,
    LustAnger
}
