namespace ZALVETIA.Machines.Slot.Events.SkipEvents
{
    /// <summary>The running animations may no longer be skipped (sent when what Enabled allowed to skip is over).</summary>
    public class Disabled
    {
    }
}
