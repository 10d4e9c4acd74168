/*
 * Maps an action type to its localized display text.
 */
namespace TorleLix.Common;
using global::TorleLix.Properties;

public static class ActionTypeExtensions
{
    public static string ToLocalizedString(this ActionType value)
    {
        // Any other value, including an undefined one, falls back to the None text.
        return value switch
        {
            ActionType.Quest => Resources.ActionTypeQuest,
            ActionType.Work => Resources.ActionTypeWork,
            ActionType.Expedition => Resources.ActionTypeExpedition,
            _ => Resources.ActionTypeNone,
        };
    }
}
