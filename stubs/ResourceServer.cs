// Stand-in for the maker's update and resource server and its API (GlobalSettings UpdateUrl, ApiUrl and
// ServerListUrl all point at it):
//   HEAD/GET /<file>          a file of the data folder (status.json, dungeons.json, pets.json, guild_portal.json,
//                             changelog.json, config.json = the game's server list) with its Last-Modified date
//   GET /version/<n>/<binary> the file version/<n>/<binary> of the data folder, 404 when there is none (the shipped
//                             data has none: status.json carries the program's own version, so there is no update)
//   POST /report              stores the error report's body as a file in the reports folder and prints it
//   POST /scrapbook_advice    the players of api/scrapbook.json on the requester's server whose items add album
//                             entries the requester's raw scrapbook lacks, most new entries first
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TorleLix.Stubs;

public static class ResourceServer
{
    public static IDisposable Start(int port, string dataDir, TextWriter log) =>
        Start(port, dataDir, Path.Combine(dataDir, "reports"), log);

    /// <summary>As above, with the error reports stored in <paramref name="reportDir"/>.</summary>
    public static IDisposable Start(int port, string dataDir, string reportDir, TextWriter log)
    {
        var reports = 0;
        return new StandIn(port, (request, response) =>
        {
            var path = request.Url!.AbsolutePath;
            var body = request.HasEntityBody ? new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd() : "";
            var reply = Answer(request.HttpMethod);
            lock (log)
                log.WriteLine($"[resources] {request.HttpMethod} {request.Url.PathAndQuery} -> {reply.Status}");
            return reply;

            (int Status, string ContentType, string Body) Answer(string method)
            {
                if (method == "POST" && path == "/report")
                {
                    Directory.CreateDirectory(reportDir);
                    var file = Path.Combine(reportDir, $"report-{DateTime.UtcNow:yyyyMMdd-HHmmss}-{Interlocked.Increment(ref reports)}.json");
                    File.WriteAllText(file, body);
                    lock (log)
                        log.WriteLine($"[resources] error report stored in {Path.GetFullPath(file)}:\n{body}");
                    return (200, "application/json", "{}");
                }

                if (method == "POST" && path == "/scrapbook_advice")
                    return ScrapbookAdvice(dataDir, body);

                var name = path.TrimStart('/');
                var resource = Path.Combine(dataDir, name);
                if (method is not ("GET" or "HEAD") || name == "" || name.Contains('/') && !path.StartsWith("/version/") ||
                    name.Contains('\\') || name.StartsWith('.') || !File.Exists(resource))
                    return (404, "text/plain", "not found");

                response.Headers[HttpResponseHeader.LastModified] = File.GetLastWriteTimeUtc(resource).ToString("R");
                return name.EndsWith(".json") ? (200, "application/json", File.ReadAllText(resource))
                    : (200, "application/octet-stream", Encoding.Latin1.GetString(File.ReadAllBytes(resource)));
            }
        });
    }

    /// <summary>
    ///     Request {"server","raw_scrapbook","max_attrs"}; data api/scrapbook.json {"players":[{"server","name",
    ///     "attributes","items":[{"name","entry"}]}]} (entry = album entry number the item fills). Players on another
    ///     server, with more attributes than max_attrs (when > 0) or without new entries are left out.
    /// </summary>
    private static (int, string, string) ScrapbookAdvice(string dataDir, string body)
    {
        JsonNode? args;
        byte[] album;
        try
        {
            args = JsonNode.Parse(body);
            album = Convert.FromBase64String((string?)args?["raw_scrapbook"] ?? "");
        }
        catch (Exception e) when (e is JsonException or FormatException)
        {
            return (400, "application/json", JsonSerializer.Serialize(new { error = e.Message }));
        }

        var server = (string?)args?["server"] ?? "";
        var maxAttrs = args?["max_attrs"]?.GetValue<long>() ?? 0;
        bool Has(int entry) => entry >= 0 && entry / 8 < album.Length && (album[entry / 8] & (0x80 >> (entry % 8))) != 0;

        var players = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "api", "scrapbook.json")))!["players"]!.AsArray();
        var advice = players
            .Where(p => p!["server"] is not { } s || server.Contains((string)s!, StringComparison.OrdinalIgnoreCase))
            .Where(p => maxAttrs <= 0 || (long?)p!["attributes"] is not { } a || a <= maxAttrs)
            .Select(p => new
            {
                player_name = (string)p!["name"]!,
                new_count = p["items"]!.AsArray().Select(i => (int)i!["entry"]!).Distinct().Count(e => !Has(e))
            })
            .Where(a => a.new_count > 0)
            .OrderByDescending(a => a.new_count).ThenBy(a => a.player_name)
            .ToList();
        return (200, "application/json", JsonSerializer.Serialize(advice));
    }
}
