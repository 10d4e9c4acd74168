namespace TorleLix.Common;

/// <summary>
/// The building and the step count go out in that order.
/// </summary>
public sealed record IdleIncreaseCommand(IdleGameBuildingType Building, int Steps) : Command(CommandTypes.IdleIncrease, Join(Building, Steps));
public sealed record IdlePrestigeCommand() : Command(CommandTypes.IdlePrestige, "");
