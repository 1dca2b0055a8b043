/*
 * Wraps one reel's velocity change as an interval action. The reel id, target velocity and
 * duration are fixed at construction. When the built action runs, it passes them unchanged to the
 * engine's ChangeVelocity.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ZALVETIA.Machines.Slot.Actions;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot122.Actions
{
    internal class Slot122ChangeVelocityFromReelAction : BaseAction
    {
        private readonly ReelEngine _engine;
        private readonly int _reelId;
        private readonly Vector2D _velocity;
        private readonly int _duration;

        internal Slot122ChangeVelocityFromReelAction(
            ReelEngine engine,
            int reelId,
            Vector2D velocity,
            int duration)
        {
            _engine = engine;
            _reelId = reelId;
            _velocity = velocity;
            _duration = duration;
        }

        /// <summary>
        /// The built action makes the single ChangeVelocity call each time it runs and does nothing
        /// else.
        /// </summary>
        protected override AbstractIntervalAction Build()
        {
            return new FuncIntervalAction(
                () =>
                {
                    _engine.ChangeVelocity(_reelId, _velocity, _duration);
                    return;
                },
                false);
        }
    }
}
