/*
 * Contract for reporting diagnostic data about an event suspected of causing an ANR.
 */
using Evtero.Events;

namespace ZALVETIA.Android.Common.ANRs.Utils
{
    public interface ITouchDebuggerLogger
    {
        void LogAdditionalData(Event e);
    }
}
