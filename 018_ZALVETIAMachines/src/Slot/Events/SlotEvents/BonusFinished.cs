namespace ZALVETIA.Machines.Slot.Events
{
    public static partial class SlotEvents
    {
        /// <summary>A bonus game finished, with what it won.</summary>
        public class BonusFinished
        {
            public int BonusId { get; set; }

            public double WinAmount { get; set; }
        }
    }
}
