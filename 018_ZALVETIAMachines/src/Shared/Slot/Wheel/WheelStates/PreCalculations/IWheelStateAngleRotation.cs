namespace ZALVETIA.Machines.Shared.Slot.Wheel.WheelStates.PreCalculations
{
    /// <summary>A spin's phase whose way (degrees) is known before it runs, as the aiming state ahead of it counts it.</summary>
    public interface IWheelStateAngleRotation
    {
        float RotationAngle { get; }
    }
}
