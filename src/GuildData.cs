namespace TorleLix.Common;

/// <summary>
/// representative class for a guild 
/// </summary>
public class GuildData
{
    /// <summary>
    /// rank of the guild
    /// </summary>
    public int Rank { get; set; }

    /// <summary>
    /// honor of the guild
    /// </summary>
    public int Honor { get; set; }

    /// <summary>
    /// number of people in guild
    /// </summary>
    public int Member { get; set; }

    /// <summary>
    /// name of the guild
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// leader of the guild
    /// </summary>
    public string Leader { get; set; }

    /// <summary>
    /// No logic here reads or sets this flag; it holds whatever the caller assigns and defaults to
    /// false.
    /// </summary>
    public bool UnderAttack { get; set; }
}
