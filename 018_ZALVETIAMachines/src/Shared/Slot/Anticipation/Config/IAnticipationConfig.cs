namespace ZALVETIA.Machines.Shared.Slot.Anticipation.Config
{
    /// <summary>How an anticipating reel spins: its speed, the time it takes to reach it, and how long it anticipates (ms).</summary>
    public interface IAnticipationConfig
    {
        int SpinSpeed { get; }

        int AccelerationDuration { get; }

        int Duration { get; }
    }
}
