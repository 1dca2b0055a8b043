namespace ZALVETIA.Machines.Slot.Wheel.WheelStates
{
    using System;

    /// <summary>
    /// Aims the spin at its stop sector: turns at the state's speed, at least the stop distance (turns), up to the
    /// angle from which the states after it (StopDistanceAngle) bring the stop sector's middle under the pointer.
    /// </summary>
    public class RotationAdjustState : RotationStateBase
    {
        private float _remaining;

        public float StopDistance { get; private set; }

        /// <summary>The way left after this state to the stop: by default what the states after it turn.</summary>
        protected virtual float StopDistanceAngle => FollowingDistance;

        public RotationAdjustState WithStopDistance(float stopDistance)
        {
            StopDistance = stopDistance;
            return this;
        }

        public override void PrepareAction(float currentAngle, IWheelSector stopSector)
        {
            var sign = WheelUtils.GetSign(Direction);
            var handOverAngle = stopSector.Segment.MiddleAngle - sign * StopDistanceAngle;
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
