/*
 * Session reply payload mapped from JSON: the access token, the account record and the raw sso
 * list.
 */
namespace TorleLix.ServerCommunication.SSO;

using System.Text.Json.Serialization;

public class SFAccountInformation
{
    [JsonPropertyName("token")]
    public SFAccountSessionToken Token { get; set; } = default!;

    [JsonPropertyName("account")]
    public SFAccount Account { get; set; } = default!;

    [JsonPropertyName("sso")]
    public List<object> Sso { get; set; } = default!;
}
