namespace ZALVETIA.Machines.Slot.Events
{
    public static partial class SlotEvents
    {
        /// <summary>A slot popup opened over the reels.</summary>
        public class PopupIsOpened
        {
        }
    }
}
