// STUB: declaration only, to be filled
namespace TorleLix.Utilities;

public static class DatabaseManager { }
