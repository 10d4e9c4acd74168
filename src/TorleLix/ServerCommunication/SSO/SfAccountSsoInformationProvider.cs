/*
 * Logs an SF account in against the SSO service named in the global settings, then uses that
 * session to list the account's linked characters and to build a character login command. Every
 * call goes through SendApiRequest, which builds the URL from BaseUri, adds headers, refreshes the
 * shared proxy from settings and returns the raw body for the caller to deserialize. The
 * HttpClient, its bearer Authorization header and SfAccountInformation are static, so a successful
 * Login on any instance serves all instances. GetUniqueAccountIdentifier and GetSsoLoginCommand
 * return null until such a login exists.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using TorleLix.Common;

namespace TorleLix.ServerCommunication.SSO;

public class SfAccountSsoInformationProvider : ISsoInformationProvider
{
    /// <summary>
    /// Shared by every instance; Login sets its default Authorization header, which then goes with
    /// every later request.
    /// </summary>
    private static readonly HttpClient _httpClient;
    private static readonly HttpClientHandler _httpClientHandler;
    private static readonly WebProxy _webProxy = new();
    /// <summary>
    /// Built anew on each use, so a changed SsoUrl applies to the next request; a malformed URL
    /// throws UriFormatException here.
    /// </summary>
    private static Uri BaseUri => new(GlobalSettings.Settings.SsoUrl);

    /// <summary>
    /// Static and set only on a successful Login; while it is null, CheckLoginValid answers false
    /// without contacting the server.
    /// </summary>
    public static SFAccountInformation? SfAccountInformation { get; private set; }

    /// <summary>
    /// Holds the dictionary last passed to Login once it passes the argument checks, even if that
    /// login then fails.
    /// </summary>
    public Dictionary<string, string> Credentials { get; set; } = default!;
    /// <summary>
    /// Per instance, unlike the static session, and nothing in this class sets it back to false.
    /// </summary>
    public bool IsLoggedIn { get; private set; }

    // Get HttpClient ready
    static SfAccountSsoInformationProvider()
    {
        var httpClientHandler = new HttpClientHandler
        {
            AutomaticDecompression = DecompressionMethods.All,
            // Set once before the first request (a handler's proxy cannot change afterwards); SetProxy
            // changes this WebProxy's address, and no address means a direct connection.
            Proxy = _webProxy,
            UseProxy = true
        };
        _httpClientHandler = httpClientHandler;
        // Passing true makes the client dispose the handler along with itself.
        _httpClient = new HttpClient(httpClientHandler, true); // Recommendation states there should be a single instance of HttpClient..
    }

    public async Task<bool> Login(Dictionary<string, string>? credentials = null)
    {
        // A still-valid static session returns early, so the credentials are neither checked nor
        // stored then; a null result falls through to a fresh login just like false.
        var isLoggedInAlready = await CheckLoginValid().ConfigureAwait(false);
        if (isLoggedInAlready == true)
        {
            IsLoggedIn = true;
            return true;
        }

        if (credentials == null)
        {
            throw new ArgumentException("credentials must be non-null for SFAccounts");
        }
        
        // Only the count is checked; the keys user and pass are read below, and a dictionary
        // lacking either throws KeyNotFoundException.
        if (credentials.Count < 2)
        {
            throw new ArgumentException("credentials must have username and password for SFAccounts");
        }

        var playerMail = credentials["user"];
        var password = credentials["pass"];

        Credentials = credentials;
        
        // These go into the query string, not into the form body.
        List<string> parameters =
        [
            "client_id=YOUR_SSO_CLIENT_ID",
            "auth_type=access_token"
        ];

        var formData = new Dictionary<string, string>
        {
            //hash function => sha1(sha1(password + HashConst) + "0")
            {"username", playerMail},
            {"password", SFTools.GetSHA1(SFTools.GetSHA1(password + GlobalSettings.Settings.HashConst) + "0")}
        };

        // A body that is not JSON makes Deserialize throw JsonException.
        var response = await SendApiRequest("json/login", parameters, formData, HttpMethod.Post).ConfigureAwait(false);
        var sfAccountLoginResponse = JsonSerializer.Deserialize<SFAccountLoginResponse>(
            response, SFSerializerContext.Default.SFAccountLoginResponse);

        // A JSON body of null deserializes to null, which counts as a failed login without
        // throwing.
        if (sfAccountLoginResponse == null)
            return false;

        if (sfAccountLoginResponse.Success)
        {
            // Update the default authorization header to include the recieved access token.
            _httpClient.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", sfAccountLoginResponse.Data.Token.AccessToken);
            // Stored statically so CheckLoginValid, GetUniqueAccountIdentifier and
            // GetSsoLoginCommand on any instance see this session.
            SfAccountInformation = sfAccountLoginResponse.Data;
            IsLoggedIn = true;
        }

        // On failure the earlier header and session info stay as they were.
        return sfAccountLoginResponse.Success;
    }

    public string? GetUniqueAccountIdentifier()
    {
        // Null before a successful login, or if the reply carried no account.
        return SfAccountInformation?.Account?.Uuid;
    }

    public string SerializeAccountCredentials()
    {
        // Before any Login, Credentials is null and the result is the JSON text null.
        return JsonSerializer.Serialize(Credentials, SFSerializerContext.Default.DictionaryStringString);
    }
    
    public Dictionary<string, string> DeserializeAccountCredentials(string serializedCredentials)
    {
        // Reverses SerializeAccountCredentials, so the result can be handed back to Login.
        var deserializedCredentials = JsonSerializer.Deserialize(serializedCredentials,  SFSerializerContext.Default.DictionaryStringString);
        return deserializedCredentials!;
    }
    
    /// <summary>
    /// Three outcomes: false with no stored session and no request made, the server's Success flag,
    /// or null when the reply deserializes to null.
    /// </summary>
    public async Task<bool?> CheckLoginValid()
    {
        if (SfAccountInformation == null)
        {
            return false;
        }

        // The request carries no token itself and relies on the Bearer header that Login set.
        var response = await SendApiRequest("login-status", null, null, HttpMethod.Get).ConfigureAwait(false);
        var sfAccountLoginResponse = JsonSerializer.Deserialize<SFAccountLoginResponse>(
            response, SFSerializerContext.Default.SFAccountLoginResponse);
        return sfAccountLoginResponse?.Success;
    }

    public async Task<List<SFAccountLinkedCharacter>?> GetSFAccountCharacters()
    {
        // Also depends on the Authorization header from an earlier successful Login.
        var response = await SendApiRequest("json/client/characters", null, null, HttpMethod.Get).ConfigureAwait(false);
        var sfAccountClientCharactersResponse = JsonSerializer.Deserialize<SFAccountClientCharactersResponse>(
            response, SFSerializerContext.Default.SFAccountClientCharactersResponse);
        // An error reply (e.g. an expired session) has no Data and gives null.
        return sfAccountClientCharactersResponse?.Data?.Characters;
    }

    public ICommand? GetSsoLoginCommand(SFAccountLinkedCharacter sfAccountLinkedCharacter)
    {
        // The account UUID and the access token both come from the static session, so this returns
        // null until Login has succeeded.
        var uniqueAccountId = GetUniqueAccountIdentifier();
        if (uniqueAccountId == null)
        {
            return null;
        }
            
        string? authToken = SfAccountInformation?.Token.AccessToken;
        
        if (authToken == null)
        {
            return null;
        }

        // Combines the account UUID, the chosen character's Id and the token into the command.
        return new SFAccountCharLoginCommand(uniqueAccountId, sfAccountLinkedCharacter.Id, authToken);
    }

    private static async Task<string> SendApiRequest(string endpoint, IEnumerable<string>? parameters,
        Dictionary<string, string>? formData, HttpMethod httpMethod)
    {
        // Example: json/login with two parameters becomes
        // json/login?client_id=…&auth_type=access_token; a null list leaves the endpoint
        // unchanged.
        if (parameters != null) endpoint += "?" + string.Join("&", parameters);

        // The endpoint resolves relative to BaseUri, so a base path without a trailing slash has
        // its last segment replaced.
        var req = new HttpRequestMessage
        {
            Method = httpMethod,
            RequestUri = new Uri(BaseUri, endpoint )
        };

        // Only the login call sends a body; the GET calls pass null and send none.
        if (formData != null)
        {
            req.Content = new FormUrlEncodedContent(formData);
        }

        req.Headers.Add("Accept", "application/json");
        req.Headers.Add("Accept-Language", "en-GB,en-US;q=0.9,en;q=0.8");
        // Only the authority, e.g. "sso.<game-site>", without scheme or path.
        req.Headers.Add("Referer", BaseUri.Authority);

        // An empty setting leaves the header out, and HttpClient then sends no User-Agent.
        if (GlobalSettings.Settings.UserAgent != "") req.Headers.Add("User-Agent", GlobalSettings.Settings.UserAgent);

        // Runs before SendAsync so this request uses the current proxy settings.
        SetProxy();
        // The status code is not checked; error bodies come back like success bodies for the
        // caller to interpret.
        var response = await _httpClient.SendAsync(req).ConfigureAwait(false);
        var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

        return responseString;
    }

    private static void SetProxy()
    {
        // Follows the current settings on every request: a changed proxy takes effect, an empty one
        // connects directly.
        _webProxy.Address = GlobalSettings.Settings.Proxy != "" ? new WebProxy(GlobalSettings.Settings.Proxy).Address : null;
        // An empty ProxyUser means no proxy credentials, even when ProxyPasswd is set.
        _webProxy.Credentials = GlobalSettings.Settings.ProxyUser != ""
            ? new NetworkCredential(GlobalSettings.Settings.ProxyUser, GlobalSettings.Settings.ProxyPasswd)
            : null;
    }
}
