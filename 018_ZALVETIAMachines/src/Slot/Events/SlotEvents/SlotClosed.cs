namespace ZALVETIA.Machines.Slot.Events.SlotEvents
{
    /// <summary>The player leaves the slot.</summary>
    public class SlotClosed
    {
    }
}
