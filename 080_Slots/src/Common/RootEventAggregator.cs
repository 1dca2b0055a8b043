using System.Collections.Generic;
using Core.Events;

namespace Slots.Common
{
    /// <summary>
    /// Events of the program as a whole, heard from its start: a crash report was sent (with the
    /// crash's stack trace); the launch's and each new intent's parameters were read.
    /// </summary>
    public class RootEventAggregator
    {
        public readonly EventSource<string> CrashSent = new EventSource<string>();

        public readonly HistoricalEventSource<IDictionary<string, string>> DataReceived = new HistoricalEventSource<IDictionary<string, string>>();
    }
}
