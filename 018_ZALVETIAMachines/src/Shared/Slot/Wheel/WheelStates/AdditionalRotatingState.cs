/*
 * Turns the wheel through a preset extra angle: Enter takes the angle set beforehand as the way
 * left, and each Update moves by speed times elapsed time, never past what is left, completing
 * when none remains.
 */
namespace ZALVETIA.Machines.Shared.Slot.Wheel.WheelStates
{
    using System;
    using PreCalculations;
    using ZALVETIA.Machines.Slot.Wheel.WheelStates;

    /// <summary>Turns the wheel its rotation angle (degrees) at the state's speed.</summary>
    public class AdditionalRotatingState : RotationStateBase, IWheelStateAngleRotation
    {
        private float _remaining;

        public float RotationAngle { get; private set; }

        public override float PlannedDistance => RotationAngle;

        public AdditionalRotatingState WithRotationAngle(float rotationAngle)
        {
            RotationAngle = rotationAngle;
            return this;
        }

        public override void Enter(float followingDistance)
        {
            base.Enter(followingDistance);
            _remaining = RotationAngle;
            // An angle of 0 or less completes on entry, before any Update.
            IsCompleted = _remaining <= 0f;
        }

        public override float Update(float deltaTime)
        {
            // The cap lands the last step on the angle: with 10 left and speed times time 15, it
            // turns 10 and completes.
            var delta = Math.Min(Speed * deltaTime, _remaining);
            _remaining -= delta;
            IsCompleted = _remaining <= 0f;
            return delta;
        }
    }
}
