/*
 * Holds the four animations of one chest step, which Slot237Chest fills from scene lookups.
 */
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot237.Progressive
{
    internal class Slot237ChestStep
    {
        public AbstractIntervalAction WinAction;
        public AbstractIntervalAction ResetAction;
        public AbstractIntervalAction ActivateAction;
        public AbstractIntervalAction UpdateAnimation;
    }
}
