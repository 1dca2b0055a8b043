namespace ZALVETIA.Machines.Slot.Wheel.WheelStates
{
    using System;

    /// <summary>
    /// Aims the spin at its stop sector: turns at the state's speed, at least the stop distance (turns), up to the
    /// angle from which the states after it bring the stop sector's middle under the pointer; that angle is the
    /// StopDistanceAngle back from 0, the wheel's way (a machine that stops elsewhere on the sector gives its own).
    /// </summary>
    public class RotationAdjustState : RotationStateBase
    {
        private float _remaining;

        public float StopDistance { get; private set; }

        protected IWheelSector StopSector { get; private set; }

        /// <summary>
        /// The way left after this state to the stop less the stop sector's middle angle (the wheel's way): by default
        /// what the states after it turn.
        /// </summary>
        protected virtual float StopDistanceAngle => FollowingDistance - WheelUtils.GetSign(Direction) * StopSector.Segment.MiddleAngle;

        public RotationAdjustState WithStopDistance(float stopDistance)
        {
            StopDistance = stopDistance;
            return this;
        }

        public override void PrepareAction(float currentAngle, IWheelSector stopSector)
        {
            StopSector = stopSector;
            var sign = WheelUtils.GetSign(Direction);
            var handOverAngle = -sign * StopDistanceAngle;
            _remaining = WheelUtils.AsCircleAngle(sign * (handOverAngle - currentAngle));
            while (_remaining < StopDistance * 360f)
            {
                _remaining += 360f;
            }
        }

        public override float Update(float deltaTime)
        {
            var delta = Math.Min(Speed * deltaTime, _remaining);
            _remaining -= delta;
            IsCompleted = _remaining <= 0f;
            return delta;
        }
    }
}
