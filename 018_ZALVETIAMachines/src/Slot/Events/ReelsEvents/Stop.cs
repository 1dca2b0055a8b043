namespace ZALVETIA.Machines.Slot.Events.ReelsEvents
{
    /// <summary>The reels have stopped.</summary>
    public class Stop
    {
    }
}
