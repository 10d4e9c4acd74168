using System.Resources;

namespace TorleLix.Common;

/// <summary>
/// represents a person that is member of a guild
/// </summary>
public class GuildPlayer : Player
{

    public GuildPlayer(Server s)
            : base(s)
    {
    }

    /// <summary>
    /// marks wether the player exist or not.
    /// </summary>
    public bool NotExisting { get; set; }

    private bool _portalFought;

    /// <summary>
    /// true, if the player has already fought in the guild portal.
    /// </summary>
    public bool PortalFought
    {
        // The change notification fires only when the value actually differs.
        get => _portalFought;
        set
        {
            if (_portalFought == value) return;
            _portalFought = value;
            NotifyPropertyChanged(nameof(PortalFought));
        }
    }

    /// <summary>
    /// gets the value of the treasure skill
    /// </summary>
    public int OwnTreasureSkill { get; set; }
    /// <summary>
    /// gets the value of the master skill
    /// </summary>
    public int OwnMasterSkill { get; set; }
    /// <summary>
    /// what the name says.
    /// </summary>
    public DateTime LastOnline { get; set; }

    public enum AttackState
    {
        None,Fight,Defense,Both
    }
    /// <summary>
    /// if the player is allowed to attack and is attackable.
    /// </summary>
    public AttackState AttackStatus { get; set; }

    /// <summary>
    /// the rank a player in a guild if player is member of a guild
    /// </summary>
    public GuildRank GuildRank { get; set; }

    /// <summary>
    /// db use only! -> the name of the guild-rank computed by the database
    /// </summary>
    public string GuildRankComputed
    {
        // Looks up the localized name by the enum member's name; empty when there is no guild, and
        // null if no resource has that name.
        get
        {
            if (Guild == null)
                return "";
            return this != null ? rm.GetString(GuildRank.ToString()) : Guild.Member.Where(gm => gm.Name == Name).Select(gm => rm.GetString(gm.GuildRank.ToString())).FirstOrDefault();
        }
    }

    public long PlayerID { get; set; }

    public int PlayerGuildIndex { get; set; }

    private DateTime _joinedGuild;

    /// <summary>
    /// gets the time when the player joined the guild
    /// </summary>
    public DateTime JoinedGuild
    {
        get => _joinedGuild;
        set
        {
            // Same rule as PortalFought: no notification when the value is unchanged.
            if (_joinedGuild == value) return;
            _joinedGuild = value;
            NotifyPropertyChanged(nameof(JoinedGuild));
        }
    }

    /// <summary>
    /// gets the value of the fight with the guild-boss skill
    /// </summary>
    public long GuildPetSkill { get; internal set; }

    /// <summary>
    /// One resource manager, shared by all instances, for rank names.
    /// </summary>
    private static readonly ResourceManager rm = Properties.Resources.ResourceManager;
}
