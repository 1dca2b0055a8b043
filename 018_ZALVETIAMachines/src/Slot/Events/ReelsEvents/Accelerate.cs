namespace ZALVETIA.Machines.Slot.Events.ReelsEvents
{
    /// <summary>The reels start spinning up: a spin's request is made.</summary>
    public class Accelerate
    {
    }
}
