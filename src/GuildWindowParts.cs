/*
 * Bit flags for guild window parts; several parts combine into one value with OR.
 */
namespace TorleLix.Common;

using System;


[Flags]
public enum GuildWindowParts
{
    None = 0,
    GuildList = 1,
    Chat = 2,
    GuildDetails = 4,
    MemberList = 8
}
