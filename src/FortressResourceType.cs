/*
 * Bit flags for fortress resources, so Wood, Stone and Experience combine with OR.
 */
namespace TorleLix.Common;

using System;

[Flags]
public enum FortressResourceType
{
    None = 0x0,
    Wood = 0x1,
    Stone = 0x2,
    Experience = 0x4
}
