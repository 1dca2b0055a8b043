using Core.Events;

namespace Slots.Common
{
    /// <summary>
    /// Events of the program as a whole, heard from its start: a crash report was sent (with the
    /// crash's stack trace).
    /// </summary>
    public class RootEventAggregator
    {
        public readonly EventSource<string> CrashSent = new EventSource<string>();
    }
}
