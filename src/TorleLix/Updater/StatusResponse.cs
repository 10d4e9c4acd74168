using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace TorleLix.Updater
{
    /// <summary>
    /// Integer fields missing from the JSON read 0, and strings read null.
    /// </summary>
    public class StatusResponse
    {
        [JsonPropertyName("notice")]
        public string? Notice { get; set; }
        [JsonPropertyName("user_agent")]
        public string? UserAgent { get; set; }
        [JsonPropertyName("latest_version_release")]
        public int LatestVersionRelease { get; set; }
        [JsonPropertyName("latest_version_beta")]
        public int LatestVersionBeta { get; set; }
        [JsonPropertyName("latest_version_alpha")]
        public int LatestVersionAlpha { get; set; }
        [JsonPropertyName("latest_version_nightly")]
        public int LatestVersionNightly { get; set; }
        /// <summary>
        /// Unlike the latest_version_* fields, this is a long.
        /// </summary>
        [JsonPropertyName("app_version")]
        public long AppVersion { get; set; }
        /// <summary>
        /// Stays null when "news" is absent from the JSON, whatever the declared type says.
        /// </summary>
        [JsonPropertyName("news")]
        public Dictionary<string, string> News { get; set; }
    }
}
