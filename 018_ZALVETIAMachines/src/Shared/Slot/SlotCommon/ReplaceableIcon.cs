namespace ZALVETIA.Machines.Shared.Slot.SlotCommon
{
    /// <summary>
    /// An icon that a machine shows over a cell, or puts in a cell's place: its cell by reel and line, the same cell as
    /// one position counted row by row (line * reel count + reel), and its icon.
    /// </summary>
    public class ReplaceableIcon
    {
        public ReplaceableIcon(int reelId, int lineId, int position, int iconId)
        {
            ReelId = reelId;
            LineId = lineId;
            Position = position;
            IconId = iconId;
        }

        public int ReelId { get; }

        public int LineId { get; }

        public int Position { get; }

        public int IconId { get; }
    }
}
