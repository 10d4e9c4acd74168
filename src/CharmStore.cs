// STUB: declaration only, to be filled
namespace TorleLix.Common;

public sealed class CharmStore : Shop { }
