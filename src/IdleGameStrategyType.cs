/*
 * Idle game strategy choices ending in Custom, with None as the zero default.
 */
namespace TorleLix.Common;

public enum IdleGameStrategyType
{
    None,
    Cheapest,
    RushImportantLevels,
    Days20,
    Days5AndLate,
    Custom
}
