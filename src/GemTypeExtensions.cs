/*
 * Maps each gem type to its localized display name.
 */
using TorleLix.Properties;

namespace TorleLix.Common;

public static class GemTypeExtensions
{
    public static string ToLocalizedString(this GemType gemType)
    {
        // A value not listed here makes the switch throw SwitchExpressionException.
        return gemType switch
        {
            GemType.None => Resources.None,
            GemType.Strength => Resources.Strength,
            GemType.Dexterity => Resources.Dexterity,
            GemType.Intelligence => Resources.Intelligence,
            GemType.Constitution => Resources.Constitution,
            GemType.Luck => Resources.Luck,
            GemType.All => Resources.All,
            GemType.Legendary => Resources.Legendary
        };
    }
}
