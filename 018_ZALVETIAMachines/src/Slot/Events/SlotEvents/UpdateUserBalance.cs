namespace ZALVETIA.Machines.Slot.Events
{
    public static partial class SlotEvents
    {
        /// <summary>Coins to add to the player's balance outside a spin's win (a feature's prize).</summary>
        public class UpdateUserBalance
        {
            public UpdateUserBalance(long count, double freeSpinsAmount = 0)
            {
                Count = count;
                FreeSpinsAmount = freeSpinsAmount;
            }

            public long Count { get; }

            public double FreeSpinsAmount { get; }
        }
    }
}
