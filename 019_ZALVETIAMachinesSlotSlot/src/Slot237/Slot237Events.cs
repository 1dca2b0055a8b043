namespace ZALVETIA.Machines.Slot.SlotCommon.Slot237
{
    /// <summary>Machine 237's own events.</summary>
    public static class Slot237Events
    {
        /// <summary>
        /// Its bonus ended: the win type of what it won, which its big and mega win components check as the slot
        /// leaves its bonus.
        /// </summary>
        public class BonusEnded
        {
            public string WinType { get; set; }

            /// <summary>What it won, which its chests add to the free spins' amount where the free spins end with it.</summary>
            public double WinAmount { get; set; }
        }
    }
}
