using System.Text.Json;
using System.Text.Json.Serialization;
using TorleLix.Common;

namespace TorleLix.ServerCommunication.SSO;

/// <summary>
/// Reply of json/login and login-status.
/// </summary>
public class SFAccountLoginResponse
{
    [JsonPropertyName("success")]
    public bool Success { get; set; }

    [JsonPropertyName("data")]
    public SFAccountInformation Data { get; set; } = default!;
}

/// <summary>
/// Reply of json/client/characters.
/// </summary>
public class SFAccountClientCharactersResponse
{
    [JsonPropertyName("success")]
    public bool Success { get; set; }

    [JsonPropertyName("data")]
    public SFAccountLinkedCharacterData Data { get; set; } = default!;
}

/// <summary>
/// A game character linked to the SSO account.
/// </summary>
public class SFAccountLinkedCharacter
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = default!;

    [JsonPropertyName("name")]
    public string Name { get; set; } = default!;

    [JsonPropertyName("server_id")]
    public int ServerId { get; set; }

    [JsonPropertyName("order")]
    public int Order { get; set; }

    [JsonPropertyName("connected_since")]
    public int ConnectedSince { get; set; }
}

public class SFAccountSessionToken
{
    [JsonPropertyName("access_token")]
    public string AccessToken { get; set; } = default!;
}

public class SFAccount
{
    [JsonPropertyName("uuid")]
    public string Uuid { get; set; } = default!;
}

/// <summary>
/// The e-mail and password of an SSO account, stored as JSON in the CREDENTIALS key of its
/// "SSO:" ini section.
/// </summary>
public class SFAccountCredentials(string username, string password)
{
    [JsonPropertyName("username")]
    public string Username { get; } = username;

    [JsonPropertyName("password")]
    public string Password { get; } = password;

    /// <summary>
    /// Null when the text is no such JSON object or lacks the username or password.
    /// </summary>
    public static SFAccountCredentials? Parse(string? text)
    {
        if (string.IsNullOrEmpty(text))
            return null;
        try
        {
            var creds = JsonSerializer.Deserialize(text, SFSerializerContext.Default.SFAccountCredentials);
            return string.IsNullOrEmpty(creds?.Username) || string.IsNullOrEmpty(creds.Password) ? null : creds;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// The form SfAccountSsoInformationProvider.Login takes.
    /// </summary>
    public Dictionary<string, string> ToLoginDictionary() => new() { { "user", Username }, { "pass", Password } };
}
