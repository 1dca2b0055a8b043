/*
 * Keeps the wheel at constant speed after acceleration, with no built-in exit.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot148.Scatter.LinearWheel.States
{
    public class MovingState : BaseWheelState
    {
        public MovingState(LinearMovingSystem system, IWheelOfFortuneParameters parameters) : base(system, parameters)
        {
        }

        public override BaseWheelState GetState()
        {
            // Returns itself, so another state is never chosen from here.
            return this;
        }

        protected override double GetDelta(double time)
        {
            // Fixed delta, whatever the elapsed time.
            return Parameters.MovingDelta;
        }
    }
}
