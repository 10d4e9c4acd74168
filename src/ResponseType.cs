namespace TorleLix.Common;

/// <summary>
/// Server error texts: each name is the server's error text in upper case, spaces as '_',
/// prefixed ERR_ (e.g. "too soon" -> ERR_TOO_SOON).
/// </summary>
public enum ResponseType
{
    ERR_SESSION_ID_EXPIRED,
    ERR_PASS_SEC_OUT,
    ERR_LOGIN_FAILED_OR_PLAYERNOTFOUND,
    ERR_TOO_SOON,
    ERR_NO_MORE_DISMANTLE_TODAY,
    ERR_TOO_EXPENSIVE_GOLD,
    ERR_GUILD_ALREADY_UNDER_ATTACK,
    ERR_GUILD_ALREADY_UNDER_ATTACK_OLD,
    ERR_GUILD_FIGHT_TOO_EXPENSIVE,
    ERR_GUILD_ATTACK_NOT_FOUND,
    ERR_GUILD_ATTACK_3000_POINTS,
    ERR_ONLY_ONE_PORTALGUILDFIGHT,
    ERR_GUILD_PORTAL_FINISHED,
}

public static class ResponseTypeParser
{
    /// <summary>Maps a server error text to its ResponseType; null for texts without one.</summary>
    public static ResponseType? FromErrMsg(string errMsg)
    {
        if (string.IsNullOrWhiteSpace(errMsg))
            return null;
        var name = new string(errMsg.Trim().ToUpperInvariant().Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
        if (!name.StartsWith("ERR_"))
            name = "ERR_" + name;
        return Enum.TryParse<ResponseType>(name, false, out var type) && Enum.IsDefined(type) ? type : null;
    }
}
