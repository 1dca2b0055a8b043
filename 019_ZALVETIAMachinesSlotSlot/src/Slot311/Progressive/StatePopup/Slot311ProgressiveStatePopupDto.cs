namespace ZALVETIA.Machines.Slot.Slot.Slot311.Progressive.StatePopup
{
    /// <summary>What Slot311's puzzle popup shows: the puzzle (its point) and the pieces it holds of its size.</summary>
    public class Slot311ProgressiveStatePopupDto
    {
        public int CurrentPoint { get; set; }

        public int CurrentProgress { get; set; }

        public int ProgressSize { get; set; }
    }
}
