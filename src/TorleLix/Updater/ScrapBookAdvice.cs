using System.Text.Json.Serialization;

namespace TorleLix.Updater;

/// <summary>
/// One opponent suggested by the scrapbook advice service and how many new items it brings.
/// </summary>
public struct ScrapBookAdvice
{
    [JsonPropertyName("player_name")]
    public string PlayerName { get; set; }
    [JsonPropertyName("new_count")]
    public long NewCount { get; set; }
}
