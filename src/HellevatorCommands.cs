namespace TorleLix.Common;

/// <summary>
/// The auto-fight flag is the only argument.
/// </summary>
public sealed record HellevatorFightCommand(bool autoFight) : Command(CommandTypes.HellevatorFight, Join(autoFight));
public sealed record JoinHellevatorCommand() : Command(CommandTypes.HellevatorJoin, "");
public sealed record ClaimFinalHellevatorRewardCommand() : Command(CommandTypes.HellevatorClaimFinal, "");
