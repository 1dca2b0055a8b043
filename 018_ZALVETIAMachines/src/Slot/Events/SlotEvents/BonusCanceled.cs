namespace ZALVETIA.Machines.Slot.Events
{
    public static partial class SlotEvents
    {
        /// <summary>A bonus game was left without finishing.</summary>
        public class BonusCanceled
        {
            public int BonusId { get; set; }
        }
    }
}
