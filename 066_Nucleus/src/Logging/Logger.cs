/*
 * Minimal logging: LogManager hands out a new Logger on each call, and each Logger writes one
 * trace line per message, prefixed with level, context name and tag, with the exception's text on
 * the following line.
 */
using System;
using System.Diagnostics;

namespace Nucleus.Logging
{
    /// <summary>
    /// Names the client or component a log line belongs to.
    /// </summary>
    public sealed class LogContext
    {
        public LogContext(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Lets the context be interpolated directly into log lines; a null name prints as empty.
        /// </summary>
        public override string ToString() => Name;
    }

    public static class LogManager
    {
        public static Logger GetLogger(string tag)
        {
            return new Logger(tag);
        }
    }

    public sealed class Logger
    {
        public Logger(string tag)
        {
            Tag = tag;
        }

        public string Tag { get; }

        public void Debug(LogContext context, string message, Exception ex = null) => Write("Debug", context, message, ex);
        public void Info(LogContext context, string message, Exception ex = null) => Write("Info", context, message, ex);
        public void Warn(LogContext context, string message, Exception ex = null) => Write("Warn", context, message, ex);
        public void Error(LogContext context, string message, Exception ex = null) => Write("Error", context, message, ex);

        /// <summary>
        /// Log lines go to the trace listeners of the process.
        /// </summary>
        private void Write(string level, LogContext context, string message, Exception ex)
        {
            // Example: Warn with context "A" and tag "NucleusClient" writes "Warn [A]
            // NucleusClient: text"; a null context prints empty brackets.
            Trace.WriteLine($"{level} [{context}] {Tag}: {message}" + (ex != null ? Environment.NewLine + ex : string.Empty));
        }
    }
}
