namespace ZALVETIA.Machines.Slot.Events
{
    public static partial class SlotEvents
    {
        /// <summary>The slot's current play was cancelled.</summary>
        public class SlotCanceled
        {
        }
    }
}
