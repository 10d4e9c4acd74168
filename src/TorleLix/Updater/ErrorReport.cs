using System.Text.Json.Serialization;

namespace TorleLix.Updater;

/// <summary>
/// Body of the error report that TorleLixUpdater.reportError posts to the API server.
/// </summary>
public struct ErrorReport
{
    [JsonPropertyName("stacktrace")]
    public string StackTrace { get; set; }
    [JsonPropertyName("version")]
    public int Version { get; set; }
    [JsonPropertyName("additional_info")]
    public string AdditionalInfo { get; set; }
    [JsonPropertyName("os")]
    public string OperatingSystem { get; set; }
    [JsonPropertyName("arch")]
    public string Arch { get; set; }
    [JsonPropertyName("error_text")]
    public string ErrorText { get; set; }
    [JsonPropertyName("hwid")]
    public string HWID { get; set; }
}
