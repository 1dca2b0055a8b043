namespace ZALVETIA.Machines.Slot.Events.SkipEvents
{
    /// <summary>A skip was triggered: the parts that hear it end their running animations at once.</summary>
    public class Triggered
    {
    }
}
