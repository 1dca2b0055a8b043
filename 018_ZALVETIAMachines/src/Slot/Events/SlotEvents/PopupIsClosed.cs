namespace ZALVETIA.Machines.Slot.Events
{
    public static partial class SlotEvents
    {
        /// <summary>The slot popup closed.</summary>
        public class PopupIsClosed
        {
        }
    }
}
