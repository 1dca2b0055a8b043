namespace ZALVETIA.Machines.Slot.Events
{
    /// <summary>The slot's messages (a class of its own for each).</summary>
    public static partial class SlotEvents
    {
        /// <summary>The slot won coins (added to the balance) and, in free spins, their total so far.</summary>
        public class Win
        {
            public Win()
            {
            }

            public Win(long count, double freeSpinsAmount = 0)
            {
                Count = count;
                FreeSpinsAmount = freeSpinsAmount;
            }

            /// <summary>A win given as a fraction of coins keeps its whole coins.</summary>
            public Win(double count, double freeSpinsAmount = 0) : this((long)count, freeSpinsAmount)
            {
            }

            public long Count { get; }

            public double FreeSpinsAmount { get; }
        }
    }
}
