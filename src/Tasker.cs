// STUB: declaration only, to be filled
namespace TorleLix.Common;

public abstract class Tasker { protected virtual LogSource LogSource => LogSource.Account; }
