/*
 * Ways to pay for a fortune spin: lucky coins, mushrooms or a free turn.
 */
namespace TorleLix.Common;

public enum FortunePaymentType
{
	LuckyCoins,
	Mushrooms,
	FreeTurn
}
