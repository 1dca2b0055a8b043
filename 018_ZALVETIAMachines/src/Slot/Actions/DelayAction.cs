/*
 * Adds nothing to the empty interval action but its duration, given in milliseconds, so it acts as
 * a pause.
 */
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Actions
{
    /// <summary>Waits the given milliseconds.</summary>
    public class DelayAction : EmptyIntervalAction
    {
        public DelayAction(float durationInMilliseconds) : base(durationInMilliseconds)
        {
        }
    }
}
