/*
 * Expedition preference, Short, Long or Type; Short is the zero default.
 */
namespace TorleLix.Common;

public enum ExpeditionPreference
{
    Short,
    Long,
    Type
}
