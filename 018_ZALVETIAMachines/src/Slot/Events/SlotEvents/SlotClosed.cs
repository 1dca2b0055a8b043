namespace ZALVETIA.Machines.Slot.Events
{
    public static partial class SlotEvents
    {
        /// <summary>The player leaves the slot.</summary>
        public class SlotClosed
        {
        }
    }
}
