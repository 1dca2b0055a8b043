/*
 * Wraps the velocity change of one reel as an interval action so it can run inside action
 * sequences. The engine, reel, target velocity and duration are fixed at construction and passed
 * to ReelEngine.ChangeVelocity when the built action runs.
 */
using ZALVETIA.Machines.Slot.Actions;
using Evtero;
using Evtero.Actions.Interval;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot175.Animations
{
    internal class Slot175ChangeVelocityForReelAction : BaseAction
    {
        private readonly ReelEngine _engine;
        private readonly int _reelId;
        private readonly Vector2D _velocity;
        private readonly int _duration;

        public Slot175ChangeVelocityForReelAction(ReelEngine engine, int reelId, Vector2D velocity, int duration)
        {
            _engine = engine;
            _reelId = reelId;
            _velocity = velocity;
            _duration = duration;
        }

        protected override AbstractIntervalAction Build()
        {
            return new Evtero.Actions.FuncIntervalAction(
                () => _engine.ChangeVelocity(_reelId, _velocity, _duration), false
            );
        }
    }
}
