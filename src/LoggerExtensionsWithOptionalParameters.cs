/*
 * Convenience extensions for ILogger. The general writeLog gives ex and suppress defaults and
 * forwards everything to the logger's writeLog. The Warn, Info, Error and Debug helpers each fix
 * the weight and discard the LogEntry that comes back.
 */
namespace TorleLix.Common
{
    public static class LoggerExtensionsWithOptionalParameters
    {
        public static LogEntry writeLog(this ILogger logger, string entry, LogWeight weight, LogSource source, System.Exception ex = null, bool suppress = false)
        {
            // Hands the arguments on unchanged and returns the entry the logger created.
            return logger.writeLog(entry, weight, source, ex, suppress);
        }
        public static void Warn(this ILogger logger, string logMsg, LogSource source, System.Exception ex = null, bool suppress = false)
        {
            logger.writeLog(logMsg, LogWeight.Warn, source, ex, suppress);
        }
        public static void Info(this ILogger logger, string logMsg, LogSource source, System.Exception ex = null, bool suppress = false)
        {
            logger.writeLog(logMsg, LogWeight.Info, source, ex, suppress);
        }
        public static void Error(this ILogger logger, string logMsg, LogSource source, System.Exception ex = null, bool suppress = false)
        {
            logger.writeLog(logMsg, LogWeight.Error, source, ex, suppress);
        }
        public static void Debug(this ILogger logger, string logMsg, LogSource source, System.Exception ex = null, bool suppress = false)
        {
            logger.writeLog(logMsg, LogWeight.Debug, source, ex, suppress);
        }
    }
}
