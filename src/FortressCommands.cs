namespace TorleLix.Common;

/// <summary>
/// The item type is sent as FortressItem.getIntFromEnum's number, not as the enum value.
/// </summary>
public sealed record FortressGatherCommand(FortressItemType Type) : Command(CommandTypes.FortressGather, Join(FortressItem.getIntFromEnum(Type)));
public sealed record FortressBuildUnitStartCommand(FortressUnitType Unit, int Count) : Command(CommandTypes.FortressBuildUnitStart, Join(Unit, Count));
public sealed record FortressUpgradeUnitCommand(FortressUnitType Unit) : Command(CommandTypes.FortressUpgradeUnit, Join(Unit));
/// <summary>
/// The argument order is the order sent to the server.
/// </summary>
public sealed record FortressBuildFinishedCommand(FortressBuildingType Building, bool Mush) : Command(CommandTypes.FortressBuildFinished, Join(Building, Mush));
/// <summary>
/// The command takes no arguments, so the argument string is empty.
/// </summary>
public sealed record FortressGemStoneSearchStartCommand() : Command(CommandTypes.FortressGemStoneSearchStart, "");
public sealed record FortressGemStoneSearchFinishedCommand(bool Mush) : Command(CommandTypes.FortressGemStoneSearchFinished, Join(Mush));
/// <summary>Takes the sender of the combat-log entry (its mail index) as the next fortress enemy.</summary>
public sealed record FortressSetCAEnemyCommand(long MailIndex) : Command(CommandTypes.FortressSetCAEnemy, Join(MailIndex));
public sealed record FortressAttackCommand(int Soldiers) : Command(CommandTypes.FortressAttack, Join(Soldiers));
