using Evtero.Actions.Interval;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Actions.Stop
{
    /// <summary>Waits until every reel the engine started has landed (at once when none spins).</summary>
    public class WaitForSlotStop : AbstractIntervalAction
    {
        private readonly ReelEngine _engine;

        public WaitForSlotStop(ReelEngine engine)
        {
            _engine = engine;
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            return _engine.IsStopped;
        }
    }
}
