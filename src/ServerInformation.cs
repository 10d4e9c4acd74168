/*
 * Indexes a server list by id and by domain for lookups in both directions.
 */
using System.Collections.Generic;

namespace TorleLix.Common;

public class ServerInformation
{
    public Dictionary<int, string> IdToUrl = new();
    public Dictionary<string, int> UrlToId = new();
    public List<TorleLix.Utilities.GameServerInformation> All;

    public ServerInformation(List<TorleLix.Utilities.GameServerInformation> all)
    {
        All = all;
        // When ids or domains repeat, the last entry seen wins.
        foreach (var server in All)
        {
            IdToUrl[server.Id] = server.Domain;
            UrlToId[server.Domain] = server.Id;
        }
    }
}
