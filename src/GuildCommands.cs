namespace TorleLix.Common;

/// <summary>Looks up a guild by id or by name.</summary>
public sealed record GuildCommand : Command
{
    /// <summary>
    /// The id is turned into text by Join; the name overload sends the name unchanged. Both go out
    /// under the same lookup command type.
    /// </summary>
    public GuildCommand(long id) : base(CommandTypes.GroupLookAt, Join(id)) { }
    public GuildCommand(string name) : base(CommandTypes.GroupLookAt, name) { }
}
/// <summary>
/// Commands with no arguments send an empty argument string.
/// </summary>
public sealed record GuildPollCommand() : Command(CommandTypes.GroupPoll, "");
public sealed record SendGuildMessageCommand(string Message) : Command(CommandTypes.GroupChat, Message);
/// <summary>
/// The target's name goes first, then the message.
/// </summary>
public sealed record SendWhisperMessageCommand(string Message, Player Target) : Command(CommandTypes.PlayerWhisper, Join(Target.Name, Message));
public sealed record SetGuildInfoCommand(string Description, string Emblem) : Command(CommandTypes.GroupSetDescription, Join(Description, Emblem));
public sealed record AttackGuildCommand(Guild Target) : Command(CommandTypes.GroupAttackDeclare, Target.Name);
/// <summary>Sends the building and its current level.</summary>
public sealed record IncreaseGuildSkillCommand(GuildBuildingType Building, int Level) : Command(CommandTypes.GroupIncreaseBuilding, Join(Building, Level));
public sealed record InvitePlayerCommand(Player Player) : Command(CommandTypes.GroupInviteMember, Player.Name);
/// <summary>
/// Account is kept on the record but is not part of the wire text; only the player's name and the
/// officer flag are sent.
/// </summary>
public sealed record ToggleOfficerCommand(GuildPlayer Player, Account Account, bool Officer) : Command(CommandTypes.GroupSetOfficer, Join(Player.Name, Officer));
public sealed record SetMasterCommand(GuildPlayer Player) : Command(CommandTypes.GroupSetLeader, Player.Name);
public sealed record KickPlayerCommand(GuildPlayer Player) : Command(CommandTypes.GroupRemoveMember, Player.Name);
public sealed record GuildPortalBattleCommand() : Command(CommandTypes.GroupPortalBattle, "");
public sealed record AttackHydraCommand() : Command(CommandTypes.GroupPetBattle, "");
