// STUB: declaration only, to be filled
namespace TorleLix.Common;

public enum SimulationType { WinChance }
