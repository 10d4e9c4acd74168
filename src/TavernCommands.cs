namespace TorleLix.Common;

/// <summary>
/// Commands without parameters send an empty argument string.
/// </summary>
public sealed record BuyBeerCommand() : Command(CommandTypes.PlayerBeerBuy, "");
/// <summary>The quest's offer slot, 1 to 3.</summary>
public sealed record StartQuestCommand(int Index) : Command(CommandTypes.PlayerAdventureStart, Join(Index));
/// <summary>
/// SkipType.None asks for the free finish, which only works once the quest time is over or a skip
/// event is running.
/// </summary>
public sealed record FinishQuestCommand(SkipType Skip) : Command(CommandTypes.PlayerAdventureFinished, Join(Skip));
public sealed record ExpeditionSkipWaitCommand(SkipType Skip) : Command(CommandTypes.ExpeditionSkipWait, Join(Skip));
/// <summary>The index is 1-based.</summary>
public sealed record ExpeditionPickEncounterCommand(int Index) : Command(CommandTypes.ExpeditionPickEncounter, Join(Index));
/// <summary>The index is 1-based.</summary>
public sealed record ExpeditionStartCommand(int Index) : Command(CommandTypes.ExpeditionStart, Join(Index));
public sealed record LeaseMountCommand(Mount Mount) : Command(CommandTypes.PlayerMountBuy, Join(Mount));
public sealed record OpenToiletCommand() : Command(CommandTypes.ToiletOpen, "");
public sealed record PutWCCommand(BagPosition Pos) : Command(CommandTypes.ToiletDrop, Join(Pos));
public sealed record ToiletFlushCommand() : Command(CommandTypes.ToiletFlush, "");
public sealed record CollectDailyQuestCommand() : Command(CommandTypes.CollectDailyQuest, "");
public sealed record CollectDailyQuestReward(int ChestIndex) : Command(CommandTypes.CollectDailyQuestReward, Join(ChestIndex));
public sealed record CollectEventTaskReward(int ChestIndex) : Command(CommandTypes.CollectEventTaskReward, Join(ChestIndex));
public sealed record OpenCalendarCommand() : Command(CommandTypes.OpenCalendar, "");
/// <summary>
/// Hours arrives unchecked from the console command "cityguard".
/// </summary>
public sealed record StartWorkCommand(int Hours) : Command(CommandTypes.PlayerWorkStart, Join(Hours));
public sealed record FinishWorkCommand() : Command(CommandTypes.PlayerWorkFinished, "");
