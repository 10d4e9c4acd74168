namespace TorleLix.Updater;

/// <summary>
/// Remote JSON files kept in resources/; file names and URLs are in RemoteResourceExtensions.
/// </summary>
public enum RemoteResource
{
    Dungeons,
    Pets,
    SFConfig,
    BotStatus,
    GuildPortal
}
