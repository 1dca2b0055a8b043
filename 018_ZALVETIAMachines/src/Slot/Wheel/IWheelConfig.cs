namespace ZALVETIA.Machines.Slot.Wheel
{
    /// <summary>
    /// A wheel's spin as the default state builder reads it: durations in milliseconds, speed in turns a second,
    /// the stop distance in turns the wheel makes at least once it is told where to stop.
    /// </summary>
    public interface IWheelConfig
    {
        WheelDirection Direction { get; }

        int AccelerateDuration { get; }

        int RotationDuration { get; }

        int DecelerateDuration { get; }

        float RotationsPerSecond { get; }

        float StopDistance { get; }
    }
}
