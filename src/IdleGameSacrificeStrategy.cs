/*
 * Idle game sacrifice strategies, with None as the zero default.
 */
namespace TorleLix.Common;

public enum IdleGameSacrificeStrategy
{
    None,
    StaticAmount,
    IncreasingAmount,
    ToiletCycles,
}
