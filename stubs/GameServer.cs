// Stand-in for the browser game's server (the character's game world), for runs on this machine only.
// Plain, with no game rules: it answers `GET /cmd.php?sid=<session>&req=<command>` by the command's
// type with the reply held in its data folder (read anew on every request). Its only logic: AccountLogin
// checks name and password against account.txt and issues a session id (cryptoid), a request with a
// session it did not issue gets "session id expired", AccountLogout ends the session, and every reply
// carries `timestamp:<now>`. Wire format and data layout: stubs/README.md.
using System.Collections.Concurrent;
using System.Net;
using System.Text.RegularExpressions;

namespace TorleLix.Stubs;

public static class GameServer
{
    public static IDisposable Start(int port, string dataDir, TextWriter log)
    {
        var sessions = new ConcurrentDictionary<string, bool>();
        return new StandIn(port, (request, _) => Answer(request, dataDir, sessions, log));
    }

    private static (int, string, string) Answer(HttpListenerRequest request, string dataDir, ConcurrentDictionary<string, bool> sessions, TextWriter log)
    {
        var raw = request.RawUrl ?? "";
        var q = raw.IndexOf('?');
        if (!(q < 0 ? raw : raw[..q]).EndsWith("/cmd.php"))
            return (404, "text/plain", "not found");
        var query = new Dictionary<string, string>();
        foreach (var part in (q < 0 ? "" : raw[(q + 1)..]).Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var eq = part.IndexOf('=');
            if (eq > 0)
                query[part[..eq]] = Uri.UnescapeDataString(part[(eq + 1)..]);
        }

        var sid = query.GetValueOrDefault("sid", "");
        var req = query.GetValueOrDefault("req", "");
        var colon = req.IndexOf(':');
        var type = colon < 0 ? req : req[..colon];
        var args = colon < 0 ? [] : req[(colon + 1)..].Split('/');

        var pairs = new List<KeyValuePair<string, string>>();
        string source;
        if (type is "AccountLogin" or "SFAccountCharLogin")
        {
            // SFAccountCharLogin (the SSO path) is not checked here: the SSO stand-in decides who gets a token.
            var account = ReadPairs(dataDir, "account.txt", args);
            var ok = type == "SFAccountCharLogin" || (args.Length >= 2
                && string.Equals(args[0], Get(account, "name"), StringComparison.OrdinalIgnoreCase)
                && args[1] == Get(account, "password"));
            if (ok)
            {
                source = ReplyFile(dataDir, type, args) ?? ReplyFile(dataDir, "AccountLogin", args) ?? "-";
                if (source != "-")
                    pairs = ReadPairs(dataDir, source, args);
                var newSid = Guid.NewGuid().ToString("N");
                sessions[newSid] = true;
                Set(pairs, "cryptoid", newSid);
                source += ", new session " + newSid;
            }
            else
            {
                Set(pairs, "Error", "login failed or playernotfound");
                source = "wrong name or password";
            }
        }
        else if (!sessions.ContainsKey(sid))
        {
            Set(pairs, "Error", "session id expired");
            source = "unknown session";
        }
        else
        {
            source = ReplyFile(dataDir, type, args) ?? "-";
            if (source != "-")
                pairs = ReadPairs(dataDir, source, args);
            if (type == "AccountLogout")
                sessions.TryRemove(sid, out _);
        }

        Set(pairs, "timestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString());
        lock (log)
            log.WriteLine($"{DateTime.Now:HH:mm:ss} sid={sid} {req}  -> {source}");
        return (200, "text/plain; charset=utf-8",
            string.Join("&", pairs.Select(p => Uri.EscapeDataString(p.Key) + ":" + Uri.EscapeDataString(p.Value))));
    }

    /// <summary>`Type.firstArg.txt` if there is one, else `Type.txt`, else null (empty success).</summary>
    private static string? ReplyFile(string dataDir, string type, string[] args)
    {
        if (type.Length == 0 || type.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || type.Contains(".."))
            return null;
        if (args.Length > 0 && args[0].Length > 0 && args[0].IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && !args[0].Contains(".."))
        {
            var byArg = $"{type}.{args[0]}.txt";
            if (File.Exists(Path.Combine(dataDir, byArg)))
                return byArg;
        }
        return File.Exists(Path.Combine(dataDir, type + ".txt")) ? type + ".txt" : null;
    }

    private static string? Get(List<KeyValuePair<string, string>> pairs, string key) =>
        pairs.LastOrDefault(p => p.Key == key).Value;

    /// <summary>A later value of a key replaces the earlier one in its place.</summary>
    private static void Set(List<KeyValuePair<string, string>> pairs, string key, string value)
    {
        var i = pairs.FindIndex(p => p.Key == key);
        if (i >= 0)
            pairs[i] = new(key, value);
        else
            pairs.Add(new(key, value));
    }

    /// <summary>
    ///     A reply file: `key:value` lines; `# ` lines are comments; `@file` takes in all pairs of that file;
    ///     a value `@file` is a list file (ReadList). Placeholders are filled in every value.
    /// </summary>
    private static List<KeyValuePair<string, string>> ReadPairs(string dataDir, string file, string[] args, int depth = 0)
    {
        if (depth > 10)
            throw new InvalidDataException("includes nested too deep at " + file);
        var pairs = new List<KeyValuePair<string, string>>();
        foreach (var raw in File.ReadAllLines(Path.Combine(dataDir, file)))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line == "#" || line.StartsWith("# ") || line.StartsWith("#\t"))
                continue;
            if (line.StartsWith('@'))
            {
                foreach (var p in ReadPairs(dataDir, line[1..].Trim(), args, depth + 1))
                    Set(pairs, p.Key, p.Value);
                continue;
            }
            var sep = line.IndexOf(':');
            if (sep <= 0)
                throw new InvalidDataException($"{file}: not a key:value line: {line}");
            var value = line[(sep + 1)..].Trim();
            if (value.StartsWith('@'))
                value = ReadList(Path.Combine(dataDir, value[1..].Trim()));
            Set(pairs, line[..sep].Trim(), Fill(value, args));
        }
        return pairs;
    }

    /// <summary>
    ///     A list file, assembled into one '/'-list: `#` starts a comment anywhere; `count=N` pads the list with
    ///     zeros to N values; `I=v1/v2/...` puts the values at index I, I+1, ...; a line without `I=` goes on
    ///     after the last value written; `@file` appends that list file. Indexes nobody writes are 0.
    /// </summary>
    private static string ReadList(string path)
    {
        var values = new List<string>();
        var pos = 0;
        foreach (var raw in File.ReadAllLines(path))
        {
            var hash = raw.IndexOf('#');
            var line = (hash < 0 ? raw : raw[..hash]).Trim();
            if (line.Length == 0)
                continue;
            if (line.StartsWith('@'))
            {
                values.AddRange(ReadList(Path.Combine(Path.GetDirectoryName(path)!, line[1..].Trim())).Split('/'));
                pos = values.Count;
                continue;
            }
            var m = Regex.Match(line, @"^(count|\d+)\s*=\s*(.*)$");
            if (m.Success && m.Groups[1].Value == "count")
            {
                var count = int.Parse(m.Groups[2].Value);
                while (values.Count < count)
                    values.Add("0");
                continue;
            }
            if (m.Success)
            {
                pos = int.Parse(m.Groups[1].Value);
                line = m.Groups[2].Value;
            }
            foreach (var v in line.Split('/'))
            {
                while (values.Count <= pos)
                    values.Add("0");
                values[pos++] = v.Trim();
            }
        }
        return string.Join("/", values);
    }

    /// <summary>{now}, {now+N}, {now-N}: unix seconds now (plus/minus N); {argK}: the command's K-th argument.</summary>
    private static string Fill(string value, string[] args) =>
        Regex.Replace(value, @"\{(?:now([+-]\d+)?|arg(\d+))\}", m => m.Groups[2].Success
            ? (int.Parse(m.Groups[2].Value) is var k && k >= 1 && k <= args.Length ? args[k - 1] : "")
            : (DateTimeOffset.UtcNow.ToUnixTimeSeconds() + (m.Groups[1].Success ? long.Parse(m.Groups[1].Value) : 0)).ToString());
}
