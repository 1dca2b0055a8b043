using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Actions.Stop
{
    /// <summary>How one reel stops within a slot's stop: the wait before it, whether it anticipates and speeds up, and
    /// what ends the anticipations that can no longer win once it has stopped.</summary>
    public class ReelStopParams
    {
        public int Delay { get; set; }

        public bool ShowAnticipator { get; set; }

        public bool AddAccelerationFromNextReel { get; set; }

        public AbstractIntervalAction DisableAnticipatorAction { get; set; }
    }
}
