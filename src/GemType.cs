/*
 * Bit flags for gem kinds: five attributes, All and Legendary, each on its own bit.
 */
namespace TorleLix.Common;

using System;

[Flags]
public enum GemType {
    None = 0x0,
    Strength = 0x1,
    Dexterity = 0x2,
    Intelligence = 0x4,
    Constitution = 0x8,
    Luck = 0x10,
    All = 0x20,
    Legendary = 0x40
}
