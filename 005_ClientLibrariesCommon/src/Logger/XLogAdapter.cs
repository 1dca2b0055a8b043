/*
 * Sends ILogger messages to one static XLog logger shared by all instances, converting levels
 * first; unmapped levels throw during conversion.
 */
using ClientLibraries.Common.Logger;
using ClientLibraries.Common.Extensions;
using XLog;

namespace ClientLibraries.Common.Logger
{
    public class XLogAdapter : ILogger
    {
        static readonly XLog.Logger _logger = LogManager.Default.GetLogger("XLogAdapter");

        public void Log(LogLevel logLevel, string message)
        {
            _logger.Log(logLevel.ToXLogLevel(), message);
        }
    }
}
