namespace TorleLix.Common;

/// <summary>
/// represents the response of a server to a guild-portal battle
/// </summary>
public class GuildPortalResponse : BaseResponse
{
    public GuildPortalResponse(BattleReward reward, FightRound[] fight, Account acc, ICommand cmd) : base(acc, cmd)
    {
        Rounds = fight.ToList();
        Success = reward.Won;
        //get current monster and level(1 - 50)
        var curMonster = (Monster)Account.Guild.Portal.CurrentMonster;
        // The level is the one-based position: index 0 is level 1, and a monster not in the list
        // gives level 0.
        OldLevel = GuildPortal.Monster.IndexOf(curMonster) + 1;
        //set to to every round since we cant get the ids
        foreach (var r in Rounds)
            r.Foe = curMonster;
        //when you win, the next level is replaced
        NewLevel = Success ? OldLevel + 1 : OldLevel;
        // A win reports, e.g., level 7 to 8; a loss reports the same level twice.
        Account.Log.writeLog(string.Format(Success ? Properties.Resources.PortalErfolg : Properties.Resources.PortalNiederlage, OldLevel, NewLevel), LogWeight.Info, LogSource.Guild);
    }

    /// <summary>
    /// gets the rounds of the battle against a monster from the portal
    /// </summary>
    public List<FightRound> Rounds { get; }
    /// <summary>
    /// gets the level before the battle
    /// </summary>
    public int OldLevel { get;}

    /// <summary>
    /// gets the level after the battle
    /// </summary>
    public int NewLevel { get; }

    /// <summary>
    /// gets it you won against the monster
    /// </summary>
    public bool Success { get;}
}
