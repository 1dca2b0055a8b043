namespace ZALVETIA.Machines.Slot.Events.ReelsEvents
{
    /// <summary>The reels slow down to stop: the spin's answer is in.</summary>
    public class Decelerate
    {
    }
}
