/*
 * Implements the logger by passing each debug message to a supplied action; a null action makes
 * logging do nothing.
 */
using System;

namespace Telrania.Purchases.Utils
{
    public class PurchasesLogger : IPurchasesLogger
    {
        private readonly Action<string> _logAction;

        public PurchasesLogger(Action<string> logAction)
        {
            _logAction = logAction;
        }

        public void LogDebug(string message)
        {
            _logAction?.Invoke(message);
        }
    }
}
