namespace TorleLix.Common;

/// <summary>
/// Faces of the dice game. The dice status carries these numbers; the dice reward counts them
/// from 1 (Response subtracts 1). None marks the end of a priority list and a die left out.
/// </summary>
public enum DiceType
{
    None = -1,
    RollAgain = 0,
    Gold = 1,
    Stone = 2,
    Wood = 3,
    Souls = 4,
    Splinter = 5,
    Hourglass = 6,
    FiveHourglass = 7
}
