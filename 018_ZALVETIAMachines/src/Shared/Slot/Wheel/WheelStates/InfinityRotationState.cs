namespace ZALVETIA.Machines.Shared.Slot.Wheel.WheelStates
{
    using ZALVETIA.Machines.Slot.Wheel.WheelStates;

    /// <summary>
    /// Turns the wheel at the state's speed until it is told to end (Complete), as a wheel idles while its stop
    /// sector is not yet known; told before it is entered (the stop sector known while the spin still speeds up to
    /// it), it ends as it is entered.
    /// </summary>
    public class InfinityRotationState : RotationStateBase
    {
        private bool _told;

        public override void Enter(float followingDistance)
        {
            base.Enter(followingDistance);
            IsCompleted = _told;
            _told = false;
        }

        public override float Update(float deltaTime)
        {
            // (turning: what it is told from now on ends this turn, not the next spin's)
            _told = false;
            return Speed * deltaTime;
        }

        public override void Complete()
        {
            _told = true;
            base.Complete();
        }
    }
}
