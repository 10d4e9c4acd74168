using System.Text.Json.Serialization;

namespace TorleLix.Updater
{
    /// <summary>
    /// The empty parameter list makes the initializers run on new ScrapBookAdviceArgs();
    /// default(ScrapBookAdviceArgs) skips them and leaves both strings null.
    /// </summary>
    public struct ScrapBookAdviceArgs()
    {
        [JsonPropertyName("server")]
        public string Server { get; set; } = string.Empty;
        [JsonPropertyName("raw_scrapbook")]
        public string Scrapbook { get; set; } = string.Empty;
        [JsonPropertyName("max_attrs")]
        public long MaxAttrs { get; set; } = 0L;
    }
}
