/*
 * Special expedition goal, Egg or DailyTask, with None as the default.
 */
namespace TorleLix.Common;

public enum ExpeditionSpecial
{
    None,
    Egg,
    DailyTask
}
