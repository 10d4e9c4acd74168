using TorleLix.Common;

namespace TorleLix.Utilities;

/// <summary>
/// One entry of the game's server list ("servers" in the config file): id "i", domain "d",
/// country "c", merged-into domain "md", merge date "m", type "t".
/// </summary>
public class GameServerInformation(int id, string domain, ServerCountry country, string mergedDomain, DateTime mergeDate, ServerType type)
{
    public int Id { get; } = id;
    public string Domain { get; } = domain;
    public ServerCountry Country { get; } = country;
    public string MergedDomain { get; } = mergedDomain;
    public DateTime MergeDate { get; } = mergeDate;
    public ServerType Type { get; } = type;
}
