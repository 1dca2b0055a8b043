namespace ZALVETIA.Machines.Slot.Slot.Slot213.Events
{
    /// <summary>A win for the footer to show, with the free spins' total where it comes from a spin.</summary>
    public class Slot213WinEvent
    {
        public Slot213WinEvent(long winAmount, double freeSpinsAmount = 0)
        {
            WinAmount = winAmount;
            FreeSpinsAmount = freeSpinsAmount;
        }

        public long WinAmount { get; }

        public double FreeSpinsAmount { get; }
    }
}
