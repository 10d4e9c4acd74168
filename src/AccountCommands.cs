namespace TorleLix.Common;

/// <summary>
/// Join packs the fields into the command's argument string.
/// </summary>
public sealed record LoginCommand(string Name, string Password) : Command(CommandTypes.AccountLogin, Join(Name, Password));
/// <summary>
/// Logout and poll carry no arguments.
/// </summary>
public sealed record LogoutCommand() : Command(CommandTypes.AccountLogout, "");
public sealed record SFAccountCharLoginCommand(string AccountUuid, string CharId, string AccessToken) : Command(CommandTypes.SFAccountCharLogin, Join(AccountUuid, CharId, AccessToken));
public sealed record PollCommand() : Command(CommandTypes.Poll, "");
/// <summary>Looks up another player by name or id.</summary>
public sealed record CharacterCommand(string NameOrId) : Command(CommandTypes.PlayerLookAt, NameOrId);
public sealed record UserSettingsUpdateCommand(AdventureSetting Setting) : Command(CommandTypes.UserSettingsUpdate, Join(Setting));
/// <summary>Cancels the character's current action (quest, city guard, expedition).</summary>
public sealed record CancelActionCommand(ActionType Action) : Command(CommandTypes.CancelAction, Join(Action));
public sealed record IncreaseAttributeCommand(Skilltype Skill) : Command(CommandTypes.IncreaseAttribute, Join(Skill));
