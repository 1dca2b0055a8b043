namespace ZALVETIA.Machines.Shared.Slot.Wheel.WheelStates
{
    using ZALVETIA.Machines.Slot.Wheel;
    using ZALVETIA.Machines.Slot.Wheel.WheelStates;

    /// <summary>
    /// Changes the wheel's speed from the state's speed to the target speed in the duration: it turns the way of an
    /// even change (the mean of both speeds over the duration), shaped by the easing.
    /// </summary>
    public class ChangeSpeedRotationState : TimedRotationStateBase
    {
        public RotationSpeed TargetSpeed { get; private set; }

        public override float PlannedDistance => (Speed + TargetSpeed.DegreesPerMillisecond) * Duration / 2f;

        public ChangeSpeedRotationState WithTargetSpeed(RotationSpeed targetSpeed)
        {
            TargetSpeed = targetSpeed;
            return this;
        }

        protected override void VerifyState()
        {
            base.VerifyState();
            if (TargetSpeed == null)
            {
                ThrowIsNotAssigned(nameof(TargetSpeed));
            }
        }
    }
}
