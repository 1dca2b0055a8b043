namespace ZALVETIA.Machines.Slot.Wheel.WheelStates
{
    /// <summary>
    /// Changes the wheel's speed between rest and the state's speed: it turns the way of an even change (half of
    /// what the full speed turns in the duration), shaped by the easing (an ease-in starts slowly, an ease-out
    /// ends slowly), so it serves a spin's start as well as its stop.
    /// </summary>
    public class AccelerateState : TimedRotationStateBase
    {
        public override float PlannedDistance => GetAccelerateDistance(Duration);
    }
}
