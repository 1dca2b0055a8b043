namespace ZALVETIA.Machines.Slot.Events
{
    public static partial class SlotEvents
    {
        /// <summary>A slot's own animation started (or ended) over the reels.</summary>
        public class InternalAnimation
        {
            public bool Started { get; set; }
        }
    }
}
