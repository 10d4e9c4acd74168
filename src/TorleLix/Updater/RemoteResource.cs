// STUB: declaration only, to be filled
namespace TorleLix.Updater;

public enum RemoteResource { }
