/*
 * Bit flags for enchantments; each member is its own power of two, so several combine into one
 * value with bitwise OR and None means zero.
 */
namespace TorleLix.Common;

using System;

[Flags]
public enum Enchantment
{
    None = 0,
    SwordOfVengeance = 1,
    MariosBeard = 2,
    Boots36960Feet = 4,
    ShadowOfTheCowboy = 8,
    ThirstyWanderer = 16,
    UnholyAcquisitiveness = 32,
    GraveRobbersPrayer = 64,
    RobberBaronRitual = 128,
    AdventurersArchaeologicalAura = 256,
}
