/*
 * Guild ranks whose values rise in declared order, from None 0 to Founder 4.
 */
namespace TorleLix.Common;

public enum GuildRank
{
    None,
    Invited,
    Member,
    Officer,
    Founder
}
