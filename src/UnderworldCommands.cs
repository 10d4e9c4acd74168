namespace TorleLix.Common;

public sealed record UnderworldGatherCommand(UnderworldResourceType Item) : Command(CommandTypes.UnderworldGather, Join(Item));
public sealed record UnderworldUpgradeUnitCommand(UnderworldUnitType Unit) : Command(CommandTypes.UnderworldUpgradeUnit, Join(Unit));
/// <summary>
/// The building is named only by its type. The level is not sent.
/// </summary>
public sealed record UnderworldBuildStartCommand(UnderworldBuildingType Building) : Command(CommandTypes.UnderworldBuildStart, Join(Building));
public sealed record UnderworldBuildFinishedCommand(UnderworldBuildingType Building) : Command(CommandTypes.UnderworldBuildFinished, Join(Building));
/// <summary>
/// Only the enemy's name is sent. A null Enemy throws while the command is built.
/// </summary>
public sealed record UnderworldStartPVPCommand(GuildPlayer Enemy) : Command(CommandTypes.UnderworldAttack, Enemy.Name);
