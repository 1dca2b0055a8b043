namespace ZALVETIA.Machines.Slot.Events
{
    public static partial class SlotEvents
    {
        /// <summary>A scatter game (or a feature played in its place) is over and the slot goes on.</summary>
        public class ScatterIsFinished
        {
            /// <summary>The free spins' mode the scatter chose (0 where it chose none).</summary>
            public int FreeSpinModeId { get; set; }
        }
    }
}
