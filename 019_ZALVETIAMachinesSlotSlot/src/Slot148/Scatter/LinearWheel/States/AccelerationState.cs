/*
 * Speeds a linear wheel up from its minimum to its moving delta, then hands over to a
 * constant-speed moving state.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot148.Scatter.LinearWheel.States
{
    public class AccelerationState : BaseWheelState
    {
        public AccelerationState(LinearMovingSystem system, IWheelOfFortuneParameters parameters) : base(system, parameters)
        {
        }

        public override BaseWheelState GetState()
        {
            // Stays put until System.Interval reaches Acceleration; a zero or negative
            // Acceleration skips straight to moving.
            if (Parameters.Acceleration > 0 && System.Interval < Parameters.Acceleration)
                return this;
            return new MovingState(System, Parameters);
        }

        protected override double GetDelta(double time)
        {
            if (Parameters.Acceleration - time <= 0)
                return Parameters.MovingDelta;
            // Linear ramp: with MinimumDelta 1, MovingDelta 5, Acceleration 2 and time 1, the
            // delta is 1 + 1*4/2 = 3.
            return Parameters.MinimumDelta + time * (Parameters.MovingDelta - Parameters.MinimumDelta) / Parameters.Acceleration;
        }
    }
}
