namespace TorleLix.Common;

/// <summary>
/// Kind of a game server in the server list ("t"); absent means Normal.
/// </summary>
public enum ServerType
{
    Normal
}
