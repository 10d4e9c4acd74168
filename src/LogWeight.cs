/*
 * Log severities rising from UnderTrace 0 to HeavyError 6, so a numeric comparison ranks severity.
 */
namespace TorleLix.Common;

public enum LogWeight {
 UnderTrace,
 Trace,
 Debug,
 Info,
 Warn,
 Error,
 HeavyError
}
