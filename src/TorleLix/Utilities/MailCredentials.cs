using System.Text.Json.Serialization;

namespace TorleLix.Utilities;

/// <summary>
/// SMTP account the notification mails are sent with (GlobalSettings.Settings.MailCredentials).
/// </summary>
public struct MailCredentials
{
    /// <summary>
    /// When true, MailHelper.send returns before connecting.
    /// </summary>
    [JsonPropertyName("blocked")]
    public bool Blocked { get; set; }
    [JsonPropertyName("host")]
    public string Host { get; set; }
    /// <summary>
    /// Kept as text. MailHelper.send parses it and uses 25 when it is not a number.
    /// </summary>
    [JsonPropertyName("port")]
    public string Port { get; set; }
    [JsonPropertyName("user")]
    public string User { get; set; }
    [JsonPropertyName("password")]
    public string Password { get; set; }
    [JsonPropertyName("usertitle")]
    public string UserTitle { get; set; }
}
