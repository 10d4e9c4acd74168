/*
 * Expedition strategy, Heroism or Gold; Heroism is the zero default.
 */
namespace TorleLix.Common;

public enum ExpeditionStrategy
{
    Heroism,
    Gold
}
