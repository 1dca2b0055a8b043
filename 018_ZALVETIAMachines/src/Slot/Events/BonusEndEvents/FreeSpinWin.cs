namespace ZALVETIA.Machines.Slot.Events
{
    /// <summary>How a slot's bonus game ended, told to the slot's components.</summary>
    public static partial class BonusEndEvents
    {
        /// <summary>The bonus game ended with a prize of free spins.</summary>
        public class FreeSpinWin
        {
            public FreeSpinWin(int freeSpinsNumber)
            {
                FreeSpinsNumber = freeSpinsNumber;
            }

            public int FreeSpinsNumber { get; }
        }
    }
}
