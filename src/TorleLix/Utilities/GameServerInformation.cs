using TorleLix.Common;

namespace TorleLix.Utilities;

/// <summary>
/// One entry of the game's server list ("servers" in the config file): id "i", domain "d";
/// country "c", merged-into domain "md", merge date "m" and type "t" are read by nothing.
/// </summary>
public class GameServerInformation(int id, string domain, ServerCountry country, string mergedDomain, DateTime mergeDate, ServerType type)
{
    public int Id { get; } = id;
    public string Domain { get; } = domain;
}
