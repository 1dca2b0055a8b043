namespace ZALVETIA.Machines.Slot.Events.ReelsEvents
{
    /// <summary>The player touched a reel.</summary>
    public class Touch
    {
    }
}
