namespace ZALVETIA.Machines.Shared.Slot.Wheel.WheelStates
{
    using ZALVETIA.Machines.Slot.Wheel.WheelStates;

    /// <summary>
    /// Turns the wheel at the state's speed until it is told to end (Complete), as a wheel idles while its stop
    /// sector is not yet known.
    /// </summary>
    public class InfinityRotationState : RotationStateBase
    {
        public override float Update(float deltaTime)
        {
            return Speed * deltaTime;
        }
    }
}
