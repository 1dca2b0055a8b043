using ZALVETIA.Machines.Slot.Slot.Slot148.Scatter.LinearWheel.States;

namespace ZALVETIA.Machines.Slot.Slot.Slot148.Scatter.LinearWheel
{
    /// <summary>
    /// Machine 148's linear wheel as its states drive it: each update adds the time to the wheel's interval, lets the
    /// state hand on to the next (speeding up, then moving) and moves the wheel by the state's delta for the time; once
    /// cleaned, the wheel stands at its start again.
    /// </summary>
    public class LinearMovingSystem
    {
        private readonly IWheelOfFortuneParameters _parameters;
        private BaseWheelState _state;

        public LinearMovingSystem(IWheelOfFortuneParameters parameters)
        {
            _parameters = parameters;
            _state = new AccelerationState(this, parameters);
        }

        /// <summary>The time since the wheel started.</summary>
        public double Interval { get; private set; }

        /// <summary>How far the wheel has moved.</summary>
        public double Position { get; private set; }

        public void Update(double interval)
        {
            Interval += interval;
            _state = _state.GetState();
            _state.ProcessMoving(interval);
        }

        public void Move(double distance)
        {
            Position += distance;
        }

        /// <summary>The wheel stops moving and is cleaned on its next update.</summary>
        public void Clean()
        {
            _state = new CleanState(this, _parameters);
        }

        public void ProcessCleaning()
        {
            Position = 0;
            Interval = 0;
        }
    }
}
