namespace ZALVETIA.Machines.Slot.Slot.Slot311.Config.Puzzle
{
    /// <summary>Slot311's puzzle's section, as its progressive popups read it: the last puzzle and the popups' delays (milliseconds).</summary>
    public class Slot311PuzzleConfig
    {
        public int LastPuzzleId { get; set; }

        public int PuzzleUpdateOpenPopupDelay { get; set; }

        public int PuzzlePopupOnUpdateCloseDelay { get; set; }
    }
}
