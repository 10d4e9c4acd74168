// STUB: declaration only, to be filled
namespace TorleLix.Common;

public static class Extensions { }
