using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.Actions.Stop
{
    /// <summary>Waits until the reel lands (heard from the time the action begins).</summary>
    public class WaitForReelStop : BaseAction
    {
        private readonly ReelEngine _engine;
        private readonly int _reel;

        public WaitForReelStop(ReelEngine engine, int reel)
        {
            _engine = engine;
            _reel = reel;
        }

        protected override AbstractIntervalAction Build()
        {
            return ActionPlans.Spin.WaitForStopReel(_engine, _reel);
        }
    }
}
