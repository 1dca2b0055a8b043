namespace ZALVETIA.Machines.Slot.Slot.Slot199.Models
{
    /// <summary>A cell of the reels and the icon on it (213's tornado and rocks play on them).</summary>
    public class PositionState
    {
        public PositionState(int reel, int drawableIndex, int line)
        {
            Reel = reel;
            DrawableIndex = drawableIndex;
            Line = line;
        }

        public int Reel { get; }

        public int DrawableIndex { get; }

        public int Line { get; }
    }
}
