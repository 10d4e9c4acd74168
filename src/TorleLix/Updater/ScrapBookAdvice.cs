// STUB: declaration only, to be filled
namespace TorleLix.Updater;

public struct ScrapBookAdvice { }
