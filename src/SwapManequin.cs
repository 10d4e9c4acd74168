/*
 * Parameterless command record with a fixed command string and an empty argument.
 */
namespace TorleLix.Common;

public sealed record SwapManequin() : Command("PlayerDummySwap:301/1", "");
