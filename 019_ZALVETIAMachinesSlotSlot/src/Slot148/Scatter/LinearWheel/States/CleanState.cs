/*
 * Keeps the wheel in a cleaning phase that never moves it and never hands off to another state.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot148.Scatter.LinearWheel.States
{
    public class CleanState : BaseWheelState
    {
        public CleanState(LinearMovingSystem system, IWheelOfFortuneParameters parameters) : base(system, parameters)
        {
        }

        public override BaseWheelState GetState()
        {
            return this;
        }

        public override void ProcessMoving(double interval)
        {
            // Does not call the base ProcessMoving, so each tick only cleans.
            System.ProcessCleaning();
        }

        protected override double GetDelta(double time)
        {
            // Zero delta, because this state has no movement.
            return 0;
        }
    }
}
