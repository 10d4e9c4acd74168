/*
 * Juice handling choices, using, selling or storing; UseOrSell is the zero default.
 */
namespace TorleLix.Common;

public enum JuiceBehaviour
{
	UseOrSell,
	UseOrStore,
	AlwaysSell,
	AlwaysStore
}
