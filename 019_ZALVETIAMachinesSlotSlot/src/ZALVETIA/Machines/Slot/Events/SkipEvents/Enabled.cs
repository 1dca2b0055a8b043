namespace ZALVETIA.Machines.Slot.Events.SkipEvents
{
    /// <summary>The running animations may be skipped from now on (117's and 122's progress panels send it while their icons fly).</summary>
    public class Enabled
    {
    }
}
