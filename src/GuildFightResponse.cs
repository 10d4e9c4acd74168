namespace TorleLix.Common;

/// <summary>
/// represents a response to a fight against another guild (you win/loose and the honor you get).
/// </summary>
public class GuildFightResponse : BaseResponse
{
    /// <summary>
    /// Reads result fields 0, 6, 7 and 8 from raw, so raw must yield at least nine values or the
    /// indexing throws.
    /// </summary>
    public GuildFightResponse(FightRound[] fight, Guild other, Account acc,bool mail, string raw, ICommand cmd) : base(acc, cmd, raw)
    {
        var values = MakeList(raw);
        YourPlayer = [];
        ForeignPlayer = [];
        //select all rounds in a list
        Rounds = fight.ToList();
        YourGuild = acc.Guild;
        ForeignGuild = other;
        IsMailResponse = mail;
        // Both guilds are updated before their member lists are read below.
        YourGuild.update();
        ForeignGuild.update();

        //convert results to ints
        var ints = values.Select(value => value.ConvertToInt32()).ToArray();

        //win/loose
        Win = ints[0] == 1;
        //old rank
        OldRank = ints[7];
        //new rank
        NewRank = ints[8];
        //the honor change
        HonorChange = ints[6];

        //collect the players that fought on both sides
        foreach (var round in Rounds)
        {
            //player that fought
            if (!YourPlayer.Contains(round.You.getName()))
                YourPlayer.Add(round.You.getName());
            //enemy player that fought
            if (!ForeignPlayer.Contains((round.Foe.getName()))) 
                ForeignPlayer.Add(round.Foe.getName());
        }
        var guildMembers = YourGuild.Member;
        //compile a nice text to log
        var text = "";

        // On a loss the honor change is shown without its sign, e.g. -25 is written as 25.
        text = Win ? text + string.Format(Properties.Resources.GildeGewinnt, ForeignGuild, HonorChange) : text + string.Format(Properties.Resources.GildeVerliert, ForeignGuild, Math.Abs(HonorChange));
        
        //Get only Guildmates, which have not fought **and** are members (no invites).
        var noWarStrings = YourGuild.Member.Where(m => !YourPlayer.Contains(m.Name, StringComparer.OrdinalIgnoreCase)
                                                  && !(m.GuildRank == GuildRank.Invited)).Select(m => " " + m.Name + " ").ToArray();
        
        // The refusers line is added only when at least one member neither fought nor is merely
        // invited.
        if (noWarStrings.Length > 0)
            text += "\n\n" + string.Format(Properties.Resources.Kampfverweigerer, noWarStrings.ToString('/'));

        Text = text;
        // Mail responses keep the text but never write it to any log.
        if (IsMailResponse)
            return;
        // Each member that is an account of this program gets the same text.
        foreach (var member in guildMembers.OfType<Account>())
            member.Log.writeLog(Text,LogWeight.Info,LogSource.Guild);
    }

    /// <summary>
    /// your guild
    /// </summary>
    public Guild YourGuild { get; }

    /// <summary>
    /// names of players, which have fought for your guild
    /// </summary>
    public List<string> YourPlayer { get; }

    /// <summary>
    /// the other guild you fought against
    /// </summary>
    public Guild ForeignGuild { get; }

    /// <summary>
    /// true, if this is not a response to a command, but to an E-Mail
    /// </summary>
    public bool IsMailResponse { get; }

    /// <summary>
    /// names of players, which have been fought against
    /// </summary>
    public List<string> ForeignPlayer { get; }

    /// <summary>
    /// the honor you get/loose
    /// </summary>
    public int HonorChange { get; }

    /// <summary>
    /// Guild ranks before and after the fight, taken from result fields 7 and 8.
    /// </summary>
    public int OldRank { get; private set; }
    public int NewRank { get; private set; }

    /// <summary>
    /// true, if you won the guildwar
    /// </summary>
    public bool Win { get; }

    /// <summary>
    /// the rounds (usually 10)
    /// </summary>
    public List<FightRound> Rounds { get; }

    /// <summary>
    /// the final text
    /// </summary>
    public string Text { get; }
}
