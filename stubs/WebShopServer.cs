// Stand-in for the game's web shop (GlobalSettings WebShopUrl, e.g. http://127.0.0.1:8083/api/shop/;
// the program reads it in src/WebShopTasker.cs). All GET, below any path prefix:
//   setServer?server=<host>&characterid=<id>  "[]" when the server is one of the shop's, and remembers it for the character
//   catalog   (Cookie characterid=<id>)       the articles; a claimed one carries validAgainInSeconds until its cooldown ends
//   checkout?identifier=<id>&...  (Cookie)    claims a free article (price 0) that is not on cooldown
// Data: shop.json {"servers": [hosts], "articles": [{"identifier","sku","price","cooldownSeconds"}]}; the claims are
// held in memory per character and article.
using System.Collections.Concurrent;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TorleLix.Stubs;

public static class WebShopServer
{
    public static IDisposable Start(int port, string dataDir, TextWriter log)
    {
        var servers = new ConcurrentDictionary<string, string>(); // character id -> server chosen by setServer
        var claims = new ConcurrentDictionary<(string Char, string Article), DateTime>(); // -> when claimed (UTC)
        return new StandIn(port, (request, _) =>
        {
            var shop = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "shop.json")))!;
            var articles = shop["articles"]!.AsArray();
            var endpoint = request.Url!.Segments[^1];
            var cookie = (request.Headers["Cookie"] ?? "").Split(';').Select(c => c.Trim())
                .FirstOrDefault(c => c.StartsWith("characterid="));
            var charId = cookie == null ? null : WebUtility.UrlDecode(cookie["characterid=".Length..]);
            var now = DateTime.UtcNow;

            int? Cooldown(JsonNode article)
            {
                if (charId == null || !claims.TryGetValue((charId, (string)article["identifier"]!), out var at))
                    return null;
                var left = (int)Math.Ceiling((at.AddSeconds((int?)article["cooldownSeconds"] ?? 0) - now).TotalSeconds);
                return left > 0 ? left : null;
            }

            (int Status, string Type, string Body) reply;
            if (request.HttpMethod != "GET")
                reply = (405, "application/json", "{\"success\":false}");
            else if (endpoint == "setServer")
            {
                var server = request.QueryString["server"] ?? "";
                var character = request.QueryString["characterid"] ?? "";
                if (character == "" || !shop["servers"]!.AsArray().Any(s => string.Equals((string?)s, server, StringComparison.OrdinalIgnoreCase)))
                    reply = (400, "application/json", "{\"success\":false,\"error\":\"unknown server or character\"}");
                else
                {
                    servers[character] = server;
                    reply = (200, "application/json", "[]");
                }
            }
            else if (charId == null || !servers.ContainsKey(charId))
                reply = (200, "application/json", "{\"success\":false,\"error\":\"no server set for this character\"}");
            else if (endpoint == "catalog")
                reply = (200, "application/json", new JsonObject
                {
                    ["success"] = true,
                    ["catalog"] = new JsonObject
                    {
                        ["articles"] = new JsonArray(articles.Select(a => (JsonNode)new JsonObject
                        {
                            ["identifier"] = (string)a!["identifier"]!,
                            ["sku"] = (string)a["sku"]!,
                            ["price"] = (int?)a["price"] ?? 0,
                            ["validAgainInSeconds"] = Cooldown(a)
                        }).ToArray())
                    }
                }.ToJsonString());
            else if (endpoint == "checkout")
            {
                var article = articles.FirstOrDefault(a => (string?)a!["identifier"] == request.QueryString["identifier"]);
                if (article == null)
                    reply = (404, "application/json", "{\"success\":false,\"error\":\"no such article\"}");
                else if (((int?)article["price"] ?? 0) != 0)
                    reply = (402, "application/json", "{\"success\":false,\"error\":\"payment required\"}");
                else if (Cooldown(article) is { } left)
                    reply = (409, "application/json", JsonSerializer.Serialize(new { success = false, error = "not available yet", validAgainInSeconds = left }));
                else
                {
                    claims[(charId, (string)article["identifier"]!)] = now;
                    reply = (200, "application/json", JsonSerializer.Serialize(new { success = true, identifier = (string)article["identifier"]!, server = servers[charId] }));
                }
            }
            else
                reply = (404, "application/json", "{\"success\":false,\"error\":\"not found\"}");

            lock (log)
                log.WriteLine($"[webshop] GET {request.Url.PathAndQuery}{(charId != null ? " (character " + charId + ")" : "")} -> {reply.Status}");
            return reply;
        });
    }
}
