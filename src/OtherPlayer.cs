namespace TorleLix.Common;

/// <summary>
/// Another character as the server shows it ("otherplayer"): the same save layout as the own save
/// (Player.updatePlayerSave), index 1 is its player id. raw may be null (hall of fame rows).
/// </summary>
public class OtherPlayer : Player
{
    public OtherPlayer(string? raw, Account acc) : base(acc?.Server)
    {
        if (string.IsNullOrEmpty(raw))
            return;
        var data = raw.Split('/').ToList();
        updatePlayerSave(data, acc);
        PlayerID = data.Count > 1 && long.TryParse(data[1], out var id) ? id : 0;
    }

    /// <summary>The player id of this character.</summary>
    public long PlayerID { get; set; }

    /// <summary>The "soldieradvice" of its profile.</summary>
    public int SoldierAdvice { get; set; }
}
