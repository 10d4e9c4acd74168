/*
 * An immutable record of a dice game win: the rewarded dice type and its amount.
 */
namespace TorleLix.Common;

public sealed record DiceReward(DiceType Type, double Amount);
