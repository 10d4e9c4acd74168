namespace TorleLix.Common;

/// <summary>How a dice game is paid (the numbers of RollDiceType); None: no game to play.</summary>
public enum DiceGameType
{
    None = -1,
    Free = 0,
    Hourglass = 2
}
