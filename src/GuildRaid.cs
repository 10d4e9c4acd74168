using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleLix.Common;

/// <summary>
/// One guild raid: its type, the monsters fought before the boss, and the boss.
/// </summary>
public class GuildRaid(GuildRaidType type)
{
    public GuildRaidType Type { get; } = type;

    public List<Monster> Monster { get; } = [];

    public Monster Boss { get; set; }

    public override string ToString() => Type.ToLocalizedString();

    /// <summary>One raid per raid type (None left out), in raid order.</summary>
    public static List<GuildRaid> getRaids()
    {
        return Enum.GetValues<GuildRaidType>().Where(t => t != GuildRaidType.None).Select(t => new GuildRaid(t)).ToList();
    }
}
