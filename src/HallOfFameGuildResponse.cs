/*
 * Parses a guild ranking reply made of semicolon-separated records, skipping empty ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleLix.Common;

public class HallOfFameGuildResponse : BaseResponse
{
    public List<GuildData> Guilds { get; private set; }

    public HallOfFameGuildResponse(Account acc, string raw, ICommand cmd) : base(acc, cmd, raw)
    {
        Guilds = [];
        foreach (string item in raw.Split(';').Where(a=>a!=""))
        {
            // Fields are rank, name, leader, member count, honor and an under-attack flag, which
            // is set only by "1"; fewer than six fields or a non-numeric number field throw.
            string[] j = item.Split(',');
            Guilds.Add(new GuildData()
            {
                Rank = int.Parse(j[0]),
                Name = j[1],
                Leader = j[2],
                Member = int.Parse(j[3]),
                Honor = int.Parse(j[4]),
                UnderAttack = j[5] == "1"
            });
        }
    }
}
