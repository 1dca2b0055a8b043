/*
 * Turns a timed phase frame by frame. The elapsed time is capped at Duration, the eased share of
 * PlannedDistance gives the total turned so far, and each Update returns only the growth since the
 * last call.
 */
namespace ZALVETIA.Machines.Slot.Wheel.WheelStates
{
    using System;

    /// <summary>A phase that turns its planned way in its duration, along its easing, and ends.</summary>
    public abstract class TimedRotationStateBase : RotationStateBase
    {
        private float _elapsed;
        private float _turned;

        public override void Enter(float followingDistance)
        {
            base.Enter(followingDistance);
            // Enter must run before each run of Updates, or the totals of the last run carry over.
            _elapsed = 0f;
            _turned = 0f;
        }

        public override float Update(float deltaTime)
        {
            _elapsed = Math.Min(_elapsed + deltaTime, Duration);
            // With Duration 0 the whole planned way is returned in the first Update, with no
            // division.
            var turned = Duration > 0 ? PlannedDistance * Easing(_elapsed / Duration) : PlannedDistance;
            if (_elapsed >= Duration)
            {
                turned = PlannedDistance;
                IsCompleted = true;
            }

            // For example, Duration 1000 and PlannedDistance 360 with linear easing give 90 for
            // each 250 ms step. A 400 ms step taken at 900 ms is capped at 1000 and gives the last
            // 36.
            var delta = turned - _turned;
            _turned = turned;
            return delta;
        }
    }
}
