using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ZALVETIA.Machines.Slot.Actions;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Action.BaseGame
{
    /// <summary>
    /// The free spins' scatter win on the giant icon's engine (one cell): its icon plays its repeated animation, as
    /// the machine's icon animations play theirs.
    /// </summary>
    public class Slot409ScatterScaleAction : BaseAction
    {
        private readonly ReelEngine _engine;

        public Slot409ScatterScaleAction(ReelEngine engine)
        {
            _engine = engine;
        }

        protected override AbstractIntervalAction Build()
        {
            return ActionPlans.Line.StartAnimationOnIcon(_engine, 0, 0, "repeated");
        }
    }
}
