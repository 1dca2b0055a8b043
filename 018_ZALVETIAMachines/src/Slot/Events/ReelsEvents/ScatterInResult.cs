namespace ZALVETIA.Machines.Slot.Events.ReelsEvents
{
    /// <summary>The spin's answer brings a scatter.</summary>
    public class ScatterInResult
    {
    }
}
