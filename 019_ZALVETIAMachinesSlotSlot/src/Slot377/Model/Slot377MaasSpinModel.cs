namespace ZALVETIA.Machines.Slot.Slot.Slot377.Model
{
    /// <summary>
    /// Slot377's spin answer, as 411's cash icons' worker reads it: its free spins' counts and its win.
    /// </summary>
    public class Slot377MaasSpinModel
    {
        public int CurrentFreeSpinCount { get; set; }

        public int TotalFreeSpinCount { get; set; }

        public long WinAmount { get; set; }
    }
}
