namespace TorleLix.Common;

/// <summary>
/// Outcome of starting a guild raid or a guild fight (Guild.StartRaid / Guild.StartGuildFight).
/// </summary>
public enum StartFightResult
{
    Ok,
    OtherError,
    ERR_NO_PERMISSION,
    ERR_GUILD_ALREADY_UNDER_ATTACK,
    ERR_GUILD_FIGHT_TOO_EXPENSIVE,
    ERR_GUILD_NOT_FOUND,
    ERR_3000_POINTS
}
