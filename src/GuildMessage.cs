/*
 * GuildMessage holds one guild chat entry as display strings (date, time, author, text, guild
 * name) and can be built three ways: as an outgoing message stamped with the local clock, from
 * explicit fields, or from a raw server line. The raw path unescapes and decodes the line, then
 * hands it to GuildMessageElementContainer, whose prepare either splits a plain "HH:mm author:
 * text" line or rewrites '#'-coded guild events into localized sentences from resource format
 * strings. formatDate then pads the time and fills a missing date. The override of Equals compares
 * raw server text only, while the two-argument overload compares the displayed fields.
 */
namespace TorleLix.Common;

[Serializable]
public class GuildMessage : BaseClass
{
    /// <summary>
    /// Used as the author of server restart entries by checkServerRestart.
    /// </summary>
    public const string AuthorSF = "S&F";
    // ReSharper disable once MemberCanBePrivate.Global
    // ReSharper disable once NotAccessedField.Local
    private readonly string _rawData;
        
    /// <summary>
    /// Creates a new instance
    /// Should only be called only for outgoing messages.
    /// </summary>
    /// <param name="author">message author</param>
    /// <param name="message">message</param>
    public GuildMessage(Player author, string message) : base("GuildMessage")
    {
        // Outgoing messages all carry the same empty raw text, so under the overridden Equals and
        // GetHashCode they match one another.
        _rawData = "";
        // Local clock in the same dd.MM.yyyy and HH:mm shapes that formatDate produces for parsed
        // messages.
        Date = DateTime.Now.ToString("dd.MM.yyyy");
        Time = DateTime.Now.ToString("HH:mm");
        Author = author.Name;
        Message = message;
        // Reads author.Guild.Name, so the author must belong to a guild or this line throws.
        GuildName = author.Guild.Name;
    }
        

    /// <summary>
    /// Creates a new instance
    /// </summary>
    /// <param name="author">message author</param>
    /// <param name="message">message</param>
    /// <param name="guildName">guild name</param>
    /// <param name="date">date</param>
    /// <param name="time">time</param>
    public GuildMessage(string author, string message, string guildName, string date, string time) : base("GuildMessage")
    {
        // Values are stored as given; no padding or date filling through formatDate happens here.
        Date = date;
        Time = time;
        Author = author;
        Message = message;
        GuildName = guildName;
    }

    /// <summary>
    /// Creates a new instance
    /// </summary>
    /// <param name="gildenchat">message as serialized string</param>
    /// <param name="g">guild</param>
    public GuildMessage(string gildenchat, Guild g) : base("GuildMessage")
    {
        // Kept before unescaping, so equality rests on the exact server text.
        _rawData = gildenchat;
        // "##" is collapsed first, so "x##}y" becomes "x#}y" and then "x;y"; the other order would
        // leave "x#;y".
        gildenchat = gildenchat.Replace("##", "#").Replace("#}", ";").Replace("#{", "/").GetSFDecString();
        // Date has not been assigned yet in this constructor, so the container starts with a null
        // date unless a server restart entry sets one.
        GuildMessageElementContainer container = new GuildMessageElementContainer(gildenchat, Date);
        try
        {
            // A parse failure is logged and construction goes on with whatever the container had
            // already filled, the rest staying "".
            container.prepare();
        }
        catch (Exception e)
        {
            Exception ex = new Exception("Fehler bei Gildennachricht \"" + container.gildenchat + "\"", e);
            Log.GeneralLog.writeLog(ex);
        }
        Time = container.gildenuhrzeit;
        Author = container.author;
        // Must follow the Time assignment because formatDate reads and pads Time; it also writes
        // Date itself, and its return value then overwrites Date again.
        Date = formatDate(container);
        Message = container.gildenchat;
        // A null guild gives an empty guild name instead of an exception.
        GuildName = g != null ? g.Name : "";
    }

    public string Date { get; set; }

    public string Time { get; set; }

    /// <summary>
    /// Gets the author ("Server" for Server messages)
    /// </summary>
    public string Author { get; set; }

    /// <summary>
    /// Gets the message
    /// </summary>
    // ReSharper disable once VirtualMemberNeverOverridden.Global
    public virtual string Message { get; protected set; }

    /// <summary>
    /// Gets the name of the guild this message was written for
    /// </summary>
    // ReSharper disable once VirtualMemberNeverOverridden.Global
    public virtual string GuildName { get; protected set; }

    /// <summary>
    /// Equality and GetHashCode both rest on the raw server text only; the explicit-field constructor
    /// leaves it null.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj is GuildMessage a && _rawData == a._rawData;
    }

    /// <summary>
    /// Ignores GuildName and the raw text; with cmpDate false, two messages match on time, text and
    /// author alone.
    /// </summary>
    public bool Equals(object obj,bool cmpDate)
    {
        return obj is GuildMessage a 
               && Time == a.Time 
               && Message == a.Message 
               && Author == a.Author 
               && (!cmpDate || Date == a.Date);
    }

    public override int GetHashCode()
    {
        // Null raw text, as left by the explicit-field constructor, hashes to 0.
        return _rawData?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// Pads each time part to two digits: "9:5" becomes "09:5" and then, inserting at index 3 after
    /// the colon, "09:05".
    /// </summary>
    private string formatDate(GuildMessageElementContainer c)
    {
        Date = c.Date;
        // "--:--" is the placeholder prepare writes for coded lines with no colon, so it is left
        // untouched.
        if(Time != "" && Time != "--:--")
        {
            var timeElems = Time.Split(':');
            if(timeElems.Length >= 2)
            {
                if (timeElems[0].Length == 1)
                    Time = "0" + Time;
                if (timeElems[1].Length == 1)
                    Time = Time.Insert(3, "0");
            
                // With no date, a time later than now is taken as yesterday: at 08:00 a message
                // stamped 23:30 gets yesterday's date, one stamped 07:15 today's.
                if(string.IsNullOrEmpty(Date))
                    Date = (DateTime.Parse(Time, System.Globalization.CultureInfo.InvariantCulture).TimeOfDay.TotalSeconds > DateTime.Now.TimeOfDay.TotalSeconds ?  DateTime.Now.AddDays(-1) : DateTime.Now ).ToString("dd.MM.yyyy");
            }
        }

        // Returns the placeholder "--.--.----" when no date could be found.
        return string.IsNullOrEmpty(Date) ? "--.--.----" : Date;
    }
}

/// <summary>
/// Carries the pieces prepare extracts from one decoded chat line; every piece defaults to "" so
/// unmatched lines still yield usable strings.
/// </summary>
public class GuildMessageElementContainer
{
    public string chatkampfart { get; private set; } = "";

    public string chatkampfend { get; private set; } = "";

    public string gildenuhrzeit { get; private set; } = "";

    public string author { get; private set; } = "";

    public string gildenchat { get; private set; } = "";

    public string Date { get; private set; } = "";

    /// <summary>
    /// Fills only the fight fields and author, leaving text and date empty.
    /// </summary>
    public GuildMessageElementContainer(string pChatkampfart, string pchatkampfend, string pgildenuhrzeit, string pauthor)
    {
        chatkampfart = pChatkampfart;
        chatkampfend = pchatkampfend;
        gildenuhrzeit = pgildenuhrzeit;
        author = pauthor;
    }

    /// <summary>
    /// The constructor GuildMessage uses; prepare must be called afterwards to split the line.
    /// </summary>
    public GuildMessageElementContainer(string pGildenChat, string pDate)
    {
        gildenchat = pGildenChat;
        Date = pDate;
    }

    /// <summary>
    /// Lines containing '#' are coded events; all others are plain chat lines.
    /// </summary>
    public void prepare()
    {
        if (gildenchat.Contains('#'))
        {
            if (gildenchat.Contains(':') == false)
            {
                gildenuhrzeit = "--:--";
            }
            else
            {
                var tmp = gildenchat.Split('#');
                // Takes the first five characters of the third '#' segment as the time; a shorter
                // segment throws, which the GuildMessage constructor catches and logs.
                if (tmp.Length > 2) gildenuhrzeit = tmp.GetValue(2).ToString()[..5];
            }
            resolveShortcuts();
        }
        else
        {
            // An empty line keeps every default; a non-empty line under five characters throws at
            // the slice.
            if (gildenchat != "")
            {
                // For "12:34 Bob: hi" the time is "12:34"; IndexOf(':', 5) skips the colon inside
                // the time and finds index 9, so the author is "Bob" and the text "hi".
                gildenuhrzeit = gildenchat[..5];
                if (gildenchat.IndexOf(':', 5) >= 0)
                {
                    author = gildenchat.Substring(6, gildenchat.IndexOf(':', 5) - 6);
                    gildenchat = gildenchat[(gildenchat.IndexOf(':', 5) + 2)..].Trim();
                        
                }
                else
                {
                    // With no colon after the time there is no author; everything after the first six
                    // characters is the text.
                    if (gildenchat.Length > 6) gildenchat = gildenchat[6..];
                }
            }
        }
    }

    /// <summary>
    /// Checks run in this fixed order on the current text; a check that matches replaces
    /// gildenchat, so later checks test the rewritten sentence, not the server line.
    /// </summary>
    private void resolveShortcuts()
    {
        checkFightResult();
        checkRaidResult();
        checkGuildAction();
        checkLevelUp();
        checkServerRestart();
        checkDungeonProgress();
        checkGoldDonor();
        checkMushDonor();
        checkPortalDamage();
        checkPortalDone();
        checkHydraDone();
        checkGuildEnter();
        checkGuildLeave();
        checkGuildKick();
        checkRankChange();
        checkIconProposed();
    }

    private void checkFightResult()
    {
        // The marker may sit anywhere in the line, but the outcome comes from segment 1; if that
        // segment is none of the four codes, kind and result stay "".
        if (new[] { "#d-", "#d+", "#a-", "#a+" }.Any(c => gildenchat.Contains(c)))
        {
            author = Properties.Resources.Gildenkampf;
            switch (gildenchat.Split('#').GetValue(1).ToString())
            {
                case "a-":
                    chatkampfart = Properties.Resources.denAngriff;
                    chatkampfend = Properties.Resources.verloren;
                    break;
                case "a+":
                    chatkampfart = Properties.Resources.denAngriff;
                    chatkampfend = Properties.Resources.gewonnen;
                    break;
                case "d-":
                    chatkampfart = Properties.Resources.dieVerteidigung;
                    chatkampfend = Properties.Resources.verloren;
                    break;
                case "d+":
                    chatkampfart = Properties.Resources.dieVerteidigung;
                    chatkampfend = Properties.Resources.gewonnen;
                    break;
            }

            {
                var tmp = gildenchat.Split('#');
                // Segments 2 and 3 fill the second and fourth placeholders of the fight sentence.
                gildenchat = string.Format(Properties.Resources.GildenkampfString, chatkampfart, tmp.GetValue(2), chatkampfend,
                    tmp.GetValue(3));
            }
        }
    }

    private void checkRaidResult()
    {
        // Segment 1 selects won or lost; segment 2 is the only other value in the sentence.
        if (!new[] { "#r-", "#r+" }.Any(c => gildenchat.Contains(c))) return;
        switch (gildenchat.Split('#').GetValue(1).ToString())
        {
            case "r-":
                chatkampfend = Properties.Resources.verloren; break;
            case "r+":
                chatkampfend = Properties.Resources.gewonnen; break;
        }
        gildenchat = string.Format(Properties.Resources.RaidkampfString, gildenchat.Split('#').GetValue(2), chatkampfend);
    }

    private void checkGuildAction()
    {
        if (gildenchat.Contains("#bd#"))
        {
            var tmp = gildenchat.Split('#');
            // Segment 2 passes through tryGetFirstValue and becomes both the author and the first
            // placeholder.
            var aktion = tryGetFirstValue(tmp.GetValue(2).ToString());
            var aktionstyp = tmp.GetValue(3).ToString();
            // Codes 0 to 3 become localized names; any other code is shown as the raw digit.
            switch (aktionstyp)
            {
                case "1": aktionstyp = Properties.Resources.Festung; break;
                case "2": aktionstyp = Properties.Resources.Goldschatz; break;
                case "3": aktionstyp = Properties.Resources.Lehrmeister; break;
                case "0": aktionstyp = Properties.Resources.Katapult; break;
            }
            author = aktion;
            gildenchat = string.Format(Properties.Resources.gildenAktion, aktion, aktionstyp);
        }
    }

    private void checkLevelUp()
    {
        if (gildenchat.Contains("#lu#"))
        {
            // Segment 2 is the player and segment 3 the level reached.
            var tmp = gildenchat.Split('#');
            var user = tmp.GetValue(2).ToString();
            var level = tmp.GetValue(3).ToString();
            author = user;
            gildenchat = string.Format(Properties.Resources.levelup, user, level);
        }
    }

    private void checkServerRestart()
    {
        if (gildenchat.Contains("#sr#"))
        {
            var tmp = gildenchat.Split('#');
            // Segment 2 is read as Unix seconds, so date and time come from the server and
            // formatDate keeps this date instead of guessing one.
            var t = Convert.ToInt64(tmp.GetValue(2)).TimeReturnUnix2DateUtc();
            Date = t.ToString("dd.MM.yyyy");
            // Uses the current culture's short time pattern, which may differ from HH:mm.
            gildenuhrzeit = t.ToShortTimeString();
            author = GuildMessage.AuthorSF;
            gildenchat = Properties.Resources.ServerNeustart;
        }

    }

    private void checkDungeonProgress()
    {
        if (gildenchat.Contains("#du#"))
        {
            var tmp = gildenchat.Split('#');
            var name = tmp.GetValue(2).ToString();
            var dungeon = tmp.GetValue(3).ToString();
            var level = tmp.GetValue(4).ToString();
            // Codes without a case here, such as "15", stay in the sentence as the bare number.
            switch (dungeon)
            {
                case "1":
                    dungeon = Properties.Resources.Desecrated_Catacombs;
                    break;
                case "2":
                    dungeon = Properties.Resources.Mines_of_Gloria;
                    break;
                case "3":
                    dungeon = Properties.Resources.Ruins_of_Gnark;
                    break;
                case "4":
                    dungeon = Properties.Resources.Cutthroat_Grotto;
                    break;
                case "5":
                    dungeon = Properties.Resources.Emerald_Scale_Altar;
                    break;
                case "6":
                    dungeon = Properties.Resources.Toxic_Tree;
                    break;
                case "7":
                    dungeon = Properties.Resources.Magma_Stream;
                    break;
                case "8":
                    dungeon = Properties.Resources.Frost_Blood_Temple;
                    break;
                case "9":
                    dungeon = Properties.Resources.Pyramids_of_Madness;
                    break;
                case "10":
                    dungeon = Properties.Resources.Black_Skull_Fortress;
                    break;
                case "11":
                    dungeon = Properties.Resources.Circus_of_Horror;
                    break;
                case "12":
                    dungeon = Properties.Resources.Hell;
                    break;
                case "13":
                    dungeon = Properties.Resources.The_13th_Floor;
                    break;
                case "14":
                    dungeon = Properties.Resources.Osteros;
                    break;
                case "17":
                    dungeon = Properties.Resources.Hemorridor;
                    break;
                case "19":
                    dungeon = Properties.Resources.Nordic;
                    break;
                case "20":
                    dungeon = Properties.Resources.Mount_Olympus;
                    break;
                case "100":
                    dungeon = Properties.Resources.Tower;
                    break;
            }
            author = name;
            gildenchat = string.Format(Properties.Resources.DungeonFortschritt, name, level, dungeon);
        }
    }

    private void checkGoldDonor()
    {
        if (gildenchat.Contains("#dg#"))
        {
            var tmp = gildenchat.Split('#');
            var user = tryGetFirstValue(tmp.GetValue(2).ToString());
            author = user;
            // The amount is divided by 100, so "12345" is shown as 123.45.
            gildenchat = string.Format(Properties.Resources.goldDonation, user, Convert.ToDouble(tmp.GetValue(3)) / 100D);

        }
    }

    private void checkIconProposed()
    {
        if (gildenchat.Contains("#?"))
        {
            // Like the plain-line path, the first five characters are taken as the time and the
            // name runs from index 6 to the first colon at or after index 5.
            gildenuhrzeit = gildenchat[..5];
            if (gildenchat.Contains(':') == true)
            {
                author = gildenchat.Substring(6, gildenchat.IndexOf(':', 5) - 6);
                gildenchat = string.Format(Properties.Resources.GildeWappenVorgeschlagen, author);
            }
            else
            {
                if (gildenchat.Length > 6) gildenchat = gildenchat[6..];
            }
        }
    }
    

    private void checkMushDonor()
    {
        if (gildenchat.Contains("#dm#"))
        {
            var tmp = gildenchat.Split('#');
            var user = tryGetFirstValue(tmp.GetValue(2).ToString());
            author = user;
            // Unlike gold, the mushroom count is shown unscaled.
            gildenchat = string.Format(Properties.Resources.pilzSpende,user,Convert.ToDouble(tmp.GetValue(3)));
        }
    }

    private void checkPortalDamage()
    {
        if (gildenchat.Contains("#po#"))
        {
            var tmp = gildenchat.Split('#');
            var user = tryGetFirstValue(tmp.GetValue(2).ToString());
            author= user;
            var damage = tmp.GetValue(4).ToString();
            var userLife = tmp.GetValue(3).ToString();
            var monsterLife = tmp.GetValue(5).ToString();
            // Segment 4 is the damage, 3 the player's life and 5 the monster's life; they enter
            // the sentence in the order damage, player life, monster life.
            gildenchat = string.Format(Properties.Resources.gildenPortal, author, damage, userLife, monsterLife);
        }
    }

    private void checkPortalDone()
    {
        if (gildenchat.Contains("#pw#"))
        {
            var tmp = gildenchat.Split('#');
            var user = tryGetFirstValue(tmp.GetValue(2).ToString());
            author = user;
            var C = tmp.GetValue(3).ToString();
            // Segment 3 is shown as given after the player name.
            gildenchat = string.Format(Properties.Resources.gildenPortalErledigt, author, C);
        }
    }
    
    private void checkHydraDone()
    {
        if(gildenchat.Contains("#p+#"))
        {
            var tmp = gildenchat.Split('#');
            var user = tryGetFirstValue(tmp.GetValue(2).ToString());
            author = user;
            var c = tmp.GetValue(3).ToString();
            // Segment 3 is shown as given after the player name.
            gildenchat = string.Format(Properties.Resources.GuildHydraKilled, author, c);
        }
    }

    private void checkGuildEnter()
    {
        if (gildenchat.Contains("#in#"))
        {
            var tmp = gildenchat.Split('#');
            var user = tryGetFirstValue(tmp.GetValue(2).ToString());
            author = user;
            // Only segment 2, the name, enters the sentence.
            gildenchat = string.Format(Properties.Resources.gildenBeitritt, user);
        }
    }

    private void checkGuildLeave()
    {
        if (gildenchat.Contains("#ou#"))
        {
            var tmp = gildenchat.Split('#');
            var user = tryGetFirstValue(tmp.GetValue(2).ToString());
            author = user;
            // Only segment 2, the name, enters the sentence.
            gildenchat = string.Format(Properties.Resources.gildenAustritt, user);
        }
    }

    private void checkGuildKick()
    {
        if (gildenchat.Contains("#ko#"))
        {
            System.Array tmp = gildenchat.Split('#');
            var user = tryGetFirstValue(tmp.GetValue(2).ToString());
            author = user;
            // Only segment 2, the name, enters the sentence.
            gildenchat = string.Format(Properties.Resources.GuildKick, user);
        }
    }

    private void checkRankChange()
    {
        if(gildenchat.Contains("#ra#"))
        {
            var tmp = gildenchat.Split('#');
            var player = tryGetFirstValue(tmp.GetValue(2).ToString());
            var guildRank = tmp.GetValue(4).ToString();
            // Segment 3 picks one of three sentences and segment 4 supplies the rank shown; any
            // other code leaves the text unchanged while the author is still set.
            switch( tmp.GetValue(3).ToString())
            {
                case "1": gildenchat = string.Format(Properties.Resources.befoerderungLeiter, player,guildRank); break;
                case "2": gildenchat = string.Format(Properties.Resources.befoerderungOffizier, player,guildRank); break;
                case "3": gildenchat = string.Format(Properties.Resources.degradierung, player,guildRank); break;
            }
            author = player;
        }
    }

    private string tryGetFirstValue(string value)
    {
        // A value containing a colon is cut to its first five characters, so "12:34 Bob" yields
        // "12:34"; a value shorter than five characters with a colon throws.
        if (value.Contains(":")) return value[..5];
        return value;
    }

   
}
