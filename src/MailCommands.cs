namespace TorleLix.Common;

public sealed record ViewMailCommand(long Index) : Command(CommandTypes.PlayerMessageView, Join(Index));
public sealed record DeleteMailCommand(long Index) : Command(CommandTypes.PlayerMessageDelete, Join(Index));
/// <summary>
/// The receiver's name goes first, then the subject, then the message.
/// </summary>
public sealed record SendMailCommand(Player Receiver, string Subject, string Message) : Command(CommandTypes.PlayerMessageSend, Join(Receiver.Name, Subject, Message));
/// <summary>
/// The index and the saved flag are sent in that order.
/// </summary>
public sealed record MarkCombatLogCommand(long Index, bool Saved) : Command(CommandTypes.PlayerMessageMark, Join(Index, Saved));
public sealed record ReliveFightCommand(long Index) : Command(CommandTypes.PlayerMessageReliveFight, Join(Index));
/// <summary>OtherGuild (the opponent of the logged guild fight) is not sent; the reply handling reads it.</summary>
public sealed record ReliveGuildFightCommand(long Index, Guild OtherGuild) : Command(CommandTypes.GroupReliveFight, Join(Index));
public sealed record ClaimRewardsMail(long MsgId) : Command(CommandTypes.ClaimRewardsMail, Join(MsgId));
