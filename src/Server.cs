using System.Collections.Concurrent;
using System.Net.Http;

namespace TorleLix.Common;

/// <summary>
/// One game server (the account setting Address). All accounts with the same address share one
/// instance (FromAddress).
///
/// Wire format (plain HTTP, no encryption):
///   request:  GET {Url}/cmd.php?sid={session}&amp;req={Uri.EscapeDataString(cmd.CommandString())}
///             session = the last reply's "cryptoid" (Settings.tempCryptoID), "0" before login.
///             CommandString() is "&lt;CommandTypes name&gt;:&lt;args joined by '/'&gt;", e.g. "AccountLogin:name/pass".
///   reply:    HTTP 200, text body of pairs "key:value" separated by '&amp;'; key and value are
///             URL-encoded (Uri.EscapeDataString), split at the first ':'. Lists inside a value
///             are separated by '/'. An error is the pair "Error:&lt;server text&gt;" (e.g.
///             "Error:session%20id%20expired"); ResponseTypeParser maps the text.
///             The key "timestamp" (server unix seconds) sets TimeDiff before the reply is parsed.
/// </summary>
public class Server
{
    private static readonly ConcurrentDictionary<string, Server> _servers = new(StringComparer.OrdinalIgnoreCase);
    private static readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(60) };

    private Server(string url)
    {
        Url = url;
    }

    /// <summary>The server of an account address ("host[:port]" or a full http(s) URL); null for an empty one.</summary>
    public static Server? FromAddress(string? address)
    {
        if (string.IsNullOrWhiteSpace(address))
            return null;
        var url = address.Trim().TrimEnd('/');
        if (!url.Contains("://"))
            url = "http://" + url;
        return _servers.GetOrAdd(url, u => new Server(u));
    }

    public string Url { get; }

    /// <summary>Local clock minus server clock.</summary>
    public TimeSpan TimeDiff { get; private set; }

    /// <summary>The server's clock now.</summary>
    public DateTime CurrentTime => DateTime.Now - TimeDiff;

    /// <summary>The cauldron is shared by all characters of a server.</summary>
    public Witch Witch { get; } = new();

    /// <summary>Gold a character can hold on this server.</summary>
    public double GetMaxGold() => 100_000_000;

    /// <summary>A server time stamp (unix seconds) as local time, plus addSeconds.</summary>
    public DateTime GetLocalTime(long serverTime, int addSeconds = 0)
    {
        return SFTools.TimeReturnUnix2DateUtc(serverTime).Add(TimeDiff).AddSeconds(addSeconds);
    }

    /// <summary>A random account of this server (logged in ones only when loggedIn), or null.</summary>
    public Account? GetRandomAccount(bool loggedIn)
    {
        var accounts = Bot.CurrentBot?.ThreadSafeAccounts.Where(a => Equals(a.Server) && (!loggedIn || a.IsLoggedIn)).ToArray() ?? [];
        return accounts.Length == 0 ? null : accounts[Random.Shared.Next(accounts.Length)];
    }

    /// <summary>
    /// One request on the account's session (see the wire format above). Transport failures come
    /// back as an error Response.
    /// </summary>
    public Response Send(Account acc, ICommand cmd)
    {
        var sid = string.IsNullOrEmpty(acc.Settings.tempCryptoID) ? "0" : acc.Settings.tempCryptoID;
        var uri = $"{Url}/cmd.php?sid={Uri.EscapeDataString(sid)}&req={Uri.EscapeDataString(cmd.CommandString())}";
        string body;
        try
        {
            using var reply = _http.GetAsync(uri).GetAwaiter().GetResult();
            body = reply.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (!reply.IsSuccessStatusCode)
                return Response.CreateErrorResponse(acc, $"HTTP {(int)reply.StatusCode}", cmd);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            return Response.CreateErrorResponse(acc, "connection failed: " + ex.Message, cmd);
        }

        var data = ParseReply(body);
        if (data.TryGetValue("timestamp", out var ts) && long.TryParse(ts, out var serverTime))
            TimeDiff = DateTime.Now - SFTools.TimeReturnUnix2DateUtc(serverTime);
        return new Response(acc, data, cmd);
    }

    /// <summary>"k1:v1&amp;k2:v2" with URL-encoded keys and values; a later key wins.</summary>
    public static Dictionary<string, string> ParseReply(string body)
    {
        var data = new Dictionary<string, string>();
        foreach (var pair in body.Trim().Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var sep = pair.IndexOf(':');
            if (sep < 0)
                continue;
            data[Uri.UnescapeDataString(pair[..sep])] = Uri.UnescapeDataString(pair[(sep + 1)..]);
        }
        return data;
    }

    public override string ToString() => Url;

    public override bool Equals(object? obj) => obj is Server s && string.Equals(Url, s.Url, StringComparison.OrdinalIgnoreCase);

    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Url);

    public static bool operator ==(Server? a, Server? b) => a is null ? b is null : a.Equals(b);

    public static bool operator !=(Server? a, Server? b) => !(a == b);
}
