namespace TorleLix.Common;

/// <summary>
/// A command with an empty argument string is sent as the bare name followed by ':'.
/// </summary>
public sealed record OpenDungeonCommand() : Command(CommandTypes.PlayerDungeonOpen, "");
public sealed record StoreLastFightCommand() : Command(CommandTypes.StoreLastFight, "");
public sealed record UnlockFeatureCommand(UnlockableFeatureType Type, int SubType) : Command(CommandTypes.UnlockFeature, Join(Type, SubType));

/// <summary>
/// Light and shadow dungeons send the game id, not the enum number, with Mush as 1 or 0.
/// </summary>
public sealed record EnterLightDungeonCommand(DungeonType Dungeon, bool Mush) : Command(CommandTypes.PlayerDungeonBattle, Join(Dungeon.GetGameId(), Mush)), EnterBaseDungeonCommand
{
    public DungeonType Name() => Dungeon;
}

public sealed record EnterShadowDungeonCommand(DungeonType Dungeon, bool Mush) : Command(CommandTypes.PlayerShadowBattle, Join(Dungeon.GetGameId(), Mush)), EnterBaseDungeonCommand
{
    public DungeonType Name() => Dungeon;
}

/// <summary>
/// The tower sends the progress value where other dungeons send an id.
/// </summary>
public sealed record EnterTowerCommand(int Progress, bool Mush) : Command(CommandTypes.PlayerTowerBattle, Join(Progress, Mush)), EnterBaseDungeonCommand
{
    public DungeonType Name() => DungeonType.Tower;
}

public sealed record PlayerPortalBattleCommand() : Command(CommandTypes.PlayerPortalBattle, ""), EnterBaseDungeonCommand
{
    public DungeonType Name() => DungeonType.Portal;
}
