namespace TorleLix.Common;

/// <summary>
/// How ArenaTasker picks its opponent.
/// </summary>
public enum ArenaMode
{
    Disabled,
    Favorized,
    FavorizedRows,
    Scrapbook,
    Suggestions
}
