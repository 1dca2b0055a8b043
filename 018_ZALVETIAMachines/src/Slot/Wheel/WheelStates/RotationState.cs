namespace ZALVETIA.Machines.Slot.Wheel.WheelStates
{
    /// <summary>Turns the wheel at the state's speed for its duration.</summary>
    public class RotationState : TimedRotationStateBase
    {
        public override float PlannedDistance => Speed * Duration;
    }
}
