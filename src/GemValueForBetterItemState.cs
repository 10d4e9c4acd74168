/*
 * Three-state setting, Disabled as the zero default, then Automatic or Manual.
 */
namespace TorleLix.Common;

public enum GemValueForBetterItemState
{
    Disabled,
    Automatic,
    Manual
}
