namespace ZALVETIA.Machines.Slot.Events
{
    public static partial class SlotEvents
    {
        /// <summary>The progress bar's length was chosen on its selection popup: the bar starts again empty.</summary>
        public class ProgressBarSelectionPopupClosed
        {
        }
    }
}
