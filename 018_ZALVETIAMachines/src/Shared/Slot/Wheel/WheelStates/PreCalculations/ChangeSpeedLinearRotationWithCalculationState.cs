namespace ZALVETIA.Machines.Shared.Slot.Wheel.WheelStates.PreCalculations
{
    /// <summary>A change of speed whose way the aiming state ahead of it counts.</summary>
    public class ChangeSpeedLinearRotationWithCalculationState : ChangeSpeedRotationState, IWheelStateAngleRotation
    {
        public float RotationAngle => PlannedDistance;
    }
}
