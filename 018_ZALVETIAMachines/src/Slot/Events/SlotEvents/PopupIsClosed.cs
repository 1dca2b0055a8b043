namespace ZALVETIA.Machines.Slot.Events.SlotEvents
{
    /// <summary>The slot popup closed.</summary>
    public class PopupIsClosed
    {
    }
}
