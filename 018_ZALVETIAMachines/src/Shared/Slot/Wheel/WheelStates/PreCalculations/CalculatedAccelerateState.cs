namespace ZALVETIA.Machines.Shared.Slot.Wheel.WheelStates.PreCalculations
{
    using ZALVETIA.Machines.Slot.Wheel.WheelStates;

    /// <summary>A change of speed between rest and the state's speed whose way the aiming state ahead of it counts.</summary>
    public class CalculatedAccelerateState : AccelerateState, IWheelStateAngleRotation
    {
        public float RotationAngle => PlannedDistance;
    }
}
