namespace ZALVETIA.Machines.Slot.SlotCommon.Slot231.Slot231Events
{
    /// <summary>
    /// A bonus of the free spins wheel games (231, 257) ends on the free spins it won: their mode, their count and
    /// the progress reached, sent to the slot.
    /// </summary>
    public class BonusFinish
    {
        public BonusFinish(int freeSpinsMode, int freeSpinsCount, int currentProgress)
        {
            FreeSpinsMode = freeSpinsMode;
            FreeSpinsCount = freeSpinsCount;
            CurrentProgress = currentProgress;
        }

        public int FreeSpinsMode { get; }

        public int FreeSpinsCount { get; }

        public int CurrentProgress { get; }
    }
}
