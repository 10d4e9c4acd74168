/*
 * Lazily loads the game server list and caches it in a static field. The first read of
 * ServerInformation asks the updater for the SFConfig remote resource, with ParseServerList
 * turning its JSON text into entries, and blocks on the result. A failure is logged and leaves the
 * cache null, so the next read tries again. ResetServers clears the cache to force a reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using TorleLix.Updater;
using TorleLix.Utilities;

namespace TorleLix.Common;

public class GameServerInformationProvider
{
    private static ServerInformation? _serverInformation;

    public static ServerInformation? ServerInformation
    {
        get
        {
            // Serializes the first load so that concurrent readers do not fetch the resource
            // twice.
            lock ("_serverInformation")
            {
                if (_serverInformation == null)
                {
                    try
                    {
                        _serverInformation = new ServerInformation(
                            TorleLixUpdater.Instance
                                .updateResource(RemoteResource.SFConfig, ParseServerList).Result
                        );
                    }
                    catch (Exception ex)
                    {
                        Log.GeneralLog.writeLog(ex);
                        _serverInformation = null;
                    }
                }

                return _serverInformation;
            }
        }
    }

    public static void ResetServers()
    {
        _serverInformation = null;
    }

    /// <summary>
    /// Expects a root object with a servers array. Each entry must carry c, i and d; md, m and t
    /// are optional and fall back to an empty string, the default DateTime and ServerType.Normal.
    /// </summary>
    internal static List<GameServerInformation>? ParseServerList(string sfgameConfig)
    {
        try
        {
            using var json = JsonDocument.Parse(sfgameConfig);

            var root = json.RootElement;

            if (!root.TryGetProperty("servers", out var servers))
            {
                return null;
            }

            var countries = Enum.GetValues<ServerCountry>().ToList();

            var out_ = new List<GameServerInformation>();

            foreach (var serverElement in servers.EnumerateArray())
            {
                var countryCode = serverElement.GetProperty("c").GetString()!;

                // A code that matches no country gives default(ServerCountry), the enum's zero
                // value.
                var country = countries.FirstOrDefault(s => s.GetCountryCode() == countryCode);

                out_.Add(new GameServerInformation(
                    serverElement.GetProperty("i").GetInt32(),
                    serverElement.GetProperty("d").GetString()!,
                    country,
                    serverElement.TryGetProperty("md", out var md) ? md.GetString() ?? string.Empty : string.Empty,
                    serverElement.TryGetProperty("m", out var m) && m.TryGetDateTime(out var mValue) ? mValue : default,
                    serverElement.TryGetProperty("t", out var t) ? (ServerType)t.GetInt32() : ServerType.Normal
                ));
            }

            return out_;
        }
        catch (Exception ex)
        {
            // A missing required property or a value of the wrong kind throws here, and the whole
            // list is discarded as null.
            Log.GeneralLog.Error($"Could not parse server list: {ex}", LogSource.Core);
            return null;
        }
    }
}
