/*
 * Adapts any delegate that takes a level and a message to ILogger by passing each Log call
 * straight to it; a null delegate is only noticed when Log runs.
 */
using System;
using ClientLibraries.Common.Logger;

namespace ClientLibraries.Common.Logger
{
    public class LoggerDecorator : ILogger
    {
        private readonly Action<ClientLibraries.Common.Logger.LogLevel, string> logAction;

        public LoggerDecorator(Action<ClientLibraries.Common.Logger.LogLevel, string> logAction)
        {
            this.logAction = logAction;
        }

        public void Log(LogLevel logLevel, string message)
        {
            this.logAction(logLevel, message);
        }
    }
}
