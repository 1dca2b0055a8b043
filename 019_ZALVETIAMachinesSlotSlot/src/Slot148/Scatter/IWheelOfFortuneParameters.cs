namespace ZALVETIA.Machines.Slot.Slot.Slot148.Scatter
{
    /// <summary>The linear wheel's speeds, as its states read them: a time unit's move while it runs and as it starts, and how long it speeds up.</summary>
    public interface IWheelOfFortuneParameters
    {
        /// <summary>How long the wheel speeds up from the minimum to the moving delta (none where not positive).</summary>
        double Acceleration { get; }

        double MinimumDelta { get; }

        double MovingDelta { get; }
    }
}
