namespace ZALVETIA.Machines.Slot.Slot.Slot148.Scatter.LinearWheel.States
{
    /// <summary>A state of machine 148's linear wheel: the state that follows it, and the wheel's move a time unit.</summary>
    public abstract class BaseWheelState
    {
        protected readonly LinearMovingSystem System;
        protected readonly IWheelOfFortuneParameters Parameters;

        protected BaseWheelState(LinearMovingSystem system, IWheelOfFortuneParameters parameters)
        {
            System = system;
            Parameters = parameters;
        }

        public abstract BaseWheelState GetState();

        /// <summary>Moves the wheel by the delta at its time so far, for the interval.</summary>
        public virtual void ProcessMoving(double interval)
        {
            System.Move(GetDelta(System.Interval) * interval);
        }

        protected abstract double GetDelta(double time);
    }
}
