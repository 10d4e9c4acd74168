namespace TorleLix.Common;

public sealed record AttackCommand(string Name) : Command(CommandTypes.PlayerArenaFight, Name);
public sealed record PollScrapbookCommand() : Command(CommandTypes.PlayerPollScrapbook, "");
