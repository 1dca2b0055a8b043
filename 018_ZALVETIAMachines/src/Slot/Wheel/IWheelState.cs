namespace ZALVETIA.Machines.Slot.Wheel
{
    /// <summary>
    /// One phase of a wheel's spin (speeding up, turning, aiming at the stop sector, slowing down); a spin runs its
    /// states in order and ends with the last.
    /// </summary>
    public interface IWheelState
    {
        int Index { get; }

        WheelDirection Direction { get; }

        bool IsCompleted { get; }

        /// <summary>Degrees the state turns when it runs to its end; 0 when that depends on where the wheel stops.</summary>
        float PlannedDistance { get; }

        /// <summary>Starts the state; followingDistance is what the states after it turn (degrees).</summary>
        void Enter(float followingDistance);

        /// <summary>Told the wheel's angle as the state starts and the sector the spin stops on.</summary>
        void PrepareAction(float currentAngle, IWheelSector stopSector);

        /// <summary>Degrees turned in the frame's time (milliseconds).</summary>
        float Update(float deltaTime);

        /// <summary>Ends the state at once.</summary>
        void Complete();
    }
}
