namespace ZALVETIA.Machines.Shared.Slot.SlotCommon
{
    /// <summary>
    /// Makes a machine's replaceable icons from a cell (reel and line) or from a position counted row by row, on a slot
    /// with the given count of reels, or from a found icon's cell.
    /// </summary>
    public class ReplaceableIconFactory
    {
        private readonly int _reelCount;

        public ReplaceableIconFactory(int reelCount)
        {
            _reelCount = reelCount;
        }

        public ReplaceableIcon Create(int reelId, int lineId, int iconId)
        {
            return new ReplaceableIcon(reelId, lineId, lineId * _reelCount + reelId, iconId);
        }

        /// <summary>The icon on a found icon's cell (214's walking wilds' collisions).</summary>
        public ReplaceableIcon Create(ReelsEngine.BaseGame.IconIndex icon, int iconId)
        {
            return Create(icon.Reel, icon.Line, iconId);
        }

        public ReplaceableIcon Create(int position, int iconId)
        {
            return new ReplaceableIcon(position % _reelCount, position / _reelCount, position, iconId);
        }
    }
}
