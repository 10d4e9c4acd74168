namespace TorleLix.Common;

public sealed record UnderworldGatherCommand(UnderworldResourceType Item) : Command(CommandTypes.UnderworldGather, Join(Item))
{
    /// <summary>The older UnderworldItem passes its UnderworldItemType; the member of the same name is sent.</summary>
    public UnderworldGatherCommand(UnderworldItemType item) : this(Enum.Parse<UnderworldResourceType>(item.ToString())) { }
}
public sealed record UnderworldUpgradeUnitCommand(UnderworldUnitType Unit) : Command(CommandTypes.UnderworldUpgradeUnit, Join(Unit));
public sealed record UnderworldBuildStartCommand(UnderworldBuildingType Building) : Command(CommandTypes.UnderworldBuildStart, Join(Building));
public sealed record UnderworldBuildFinishedCommand(UnderworldBuildingType Building) : Command(CommandTypes.UnderworldBuildFinished, Join(Building));
public sealed record UnderworldStartPVPCommand(GuildPlayer Enemy) : Command(CommandTypes.UnderworldAttack, Enemy.Name);
