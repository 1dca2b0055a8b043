/*
 * Hands out loggers by tag through a replaceable factory that defaults to creating LoggerStub.
 */
using System;

namespace WebSockets
{
    public static class LogManager
    {
        public static ILogger GetLogger(string tag)
        {
            return LoggerFactoryFunc(tag);
        }
        public static Func<string, ILogger> LoggerFactoryFunc { get; set; } = tag => new LoggerStub { Tag = tag };
    }
}
