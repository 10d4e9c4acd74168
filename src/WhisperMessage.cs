/*
 * Represents a guild-chat message addressed to one player. It is built directly from players, from
 * stored fields or by parsing a raw chat line. Real whispers show a ">>> receiver: " prefix in
 * Message. Parsed fortress-fight reports are marked as not real, and their text is returned
 * unchanged.
 */
namespace TorleLix.Common;

using System;
using TorleLix.Properties;

[Serializable]
public class WhisperMessage : GuildMessage
{
    public WhisperMessage(Player author, Player receiver, string message) : base(author, message)
    {
        Receiver = receiver.Name;
        isRealWhisper = true;
    }

    public WhisperMessage(string author, string message, string guildName, string date, string time, string receiver, bool realWhisper) : base(author, message, guildName, date, time)
    {
        Date = date;
        Time = time;
        Author = author;
        Message = message;
        GuildName = guildName;
        Receiver = receiver;
        isRealWhisper = realWhisper;
    }

    public WhisperMessage(string guildChat, Guild g, Player receiver) : base(guildChat, g)
    {
        try
        {
            // The raw line must start with a time token followed by an author token that ends in a
            // colon; for example, "10:15 Name: ..." gives Time 10:15 and Author Name.
            Time = guildChat.Split(' ')[0];
            Author = guildChat.Split(' ')[1].Split(':')[0];

            Receiver = receiver.Name;

            // The body is the text after ¦ when present, otherwise the text after "§ ".
            var s = guildChat.Split('¦');
            isRealWhisper = true;


            if (s.Length > 1)
            {
                Message = SFTools.GetSFDecString(s[1]);
            }
            else if (guildChat.Contains('§'))
            {
                Message = SFTools.GetSFDecString(guildChat.Split(["§ "], StringSplitOptions.None)[1]);
            }
            else if (guildChat.StartsWith('#'))
            {
                // A line starting with # holds /-separated entries. Each entry becomes one
                // localized line built from its second field (f+ or not) and the two tokens of its
                // third field, and Time ends up as the last entry's time.
                isRealWhisper = false;
                Author = AuthorSF;
                Message = "";
                foreach (var e in guildChat.Split('/'))
                {
                    var fields = e.Split('#');
                    Time = fields[2].Split(' ')[0];
                    Message += string.Format(Resources.FortressFightChat, fields[2].Split(' ')[1],
                        fields[1] == "f+" ? Resources.verloren : Resources.gewonnen, Receiver) + Environment.NewLine;
                }

                // Drops the newline left after the last entry.
                Message = Message.TrimEnd(Environment.NewLine.ToCharArray());
            }
        }
        catch (Exception e)
        {
            // Any parse failure, such as a missing split index, is logged and swallowed, and the
            // fields assigned up to that point are kept.
            Log.GeneralLog.writeLog("WhisperMessage couldn't be processed: " + e.Message + ", Message was: " + guildChat,
                LogWeight.Error, LogSource.Guild);
        }
    }

    public override string Message
    {
        // Example: receiver Name with text hi gives ">>> Name: hi"; a null receiver gives only the
        // text.
        get => !isRealWhisper? _message : (Receiver != null? ">>> " + Receiver + ": " : "") + _message;
        protected set => _message = value;
    }

    private string? _message;

    public string? Receiver { get; private set; }

    public bool isRealWhisper { get; private set; }
}
