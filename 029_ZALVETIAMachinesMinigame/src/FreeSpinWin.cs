namespace ZALVETIA.Machines.Minigame
{
    /// <summary>A mini game's prize of free spins, sent through the machine's event aggregator for the slot to play them.</summary>
    public class FreeSpinWin
    {
        public FreeSpinWin(int freeSpinsNumber)
        {
            FreeSpinsNumber = freeSpinsNumber;
        }

        public int FreeSpinsNumber { get; }
    }
}
