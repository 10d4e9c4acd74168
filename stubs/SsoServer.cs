// Stand-in for the game maker's SSO sign-in service (GlobalSettings SsoUrl):
//   POST json/login?client_id=..&auth_type=access_token  form username, password = sha1(sha1(password + hash_const) + "0")
//                              (lower-case hex) -> a new access token per login and the account's uuid
//   GET login-status           success while the bearer token is one this stand-in issued
//   GET json/client/characters the characters linked to the bearer token's account
// Data: accounts.json {"hash_const": the HASHCONST setting, "accounts": [{"username","password","uuid","characters":[...]}]}.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

namespace TorleLix.Stubs;

public static class SsoServer
{
    public static IDisposable Start(int port, string dataDir, TextWriter log)
    {
        var tokens = new ConcurrentDictionary<string, string>(); // access token -> account uuid
        return new StandIn(port, (request, _) =>
        {
            var body = request.HasEntityBody ? new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd() : "";
            var data = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "accounts.json")))!;
            var accounts = data["accounts"]!.AsArray();
            var auth = request.Headers["Authorization"] ?? "";
            var token = auth.StartsWith("Bearer ") ? auth["Bearer ".Length..] : null;
            var account = token != null && tokens.TryGetValue(token, out var uuid)
                ? accounts.FirstOrDefault(a => (string?)a!["uuid"] == uuid)
                : null;
            var path = request.Url!.AbsolutePath.TrimStart('/');
            (int Status, string Type, string Body) reply;

            if (request.HttpMethod == "POST" && path == "json/login")
            {
                var form = HttpUtility.ParseQueryString(body);
                var user = form["username"] ?? "";
                var found = accounts.FirstOrDefault(a => string.Equals((string?)a!["username"], user, StringComparison.OrdinalIgnoreCase));
                var expected = found == null ? null : Sha1(Sha1((string)found["password"]! + ((string?)data["hash_const"] ?? "")) + "0");
                if (request.QueryString["client_id"] == null || request.QueryString["auth_type"] != "access_token")
                    reply = (400, "application/json", "{\"success\":false,\"error\":\"client_id and auth_type=access_token required\"}");
                else if (expected == null || !string.Equals(expected, form["password"], StringComparison.OrdinalIgnoreCase))
                    reply = (401, "application/json", "{\"success\":false,\"error\":\"invalid credentials\"}");
                else
                {
                    token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(20));
                    tokens[token] = (string)found!["uuid"]!;
                    reply = (200, "application/json", new JsonObject
                    {
                        ["success"] = true,
                        ["data"] = new JsonObject
                        {
                            ["token"] = new JsonObject { ["access_token"] = token },
                            ["account"] = new JsonObject { ["uuid"] = (string)found["uuid"]! },
                            ["sso"] = new JsonArray()
                        }
                    }.ToJsonString());
                }
            }
            else if (request.HttpMethod == "GET" && path == "login-status")
                reply = (account != null ? 200 : 401, "application/json", account != null ? "{\"success\":true}" : "{\"success\":false}");
            else if (request.HttpMethod == "GET" && path == "json/client/characters")
                reply = account == null
                    ? (401, "application/json", "{\"success\":false,\"error\":\"not logged in\"}")
                    : (200, "application/json", new JsonObject
                    {
                        ["success"] = true,
                        ["data"] = new JsonObject { ["characters"] = account["characters"]!.DeepClone() }
                    }.ToJsonString());
            else
                reply = (404, "application/json", "{\"success\":false,\"error\":\"not found\"}");

            lock (log)
                log.WriteLine($"[sso] {request.HttpMethod} {request.Url.PathAndQuery}{(account != null ? " (" + account["username"] + ")" : "")} -> {reply.Status}");
            return reply;
        });
    }

    private static string Sha1(string text) => Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(text)));
}
