/*
 * Computes the horizontal placement of a sticky icon for a re-spin layout that has two reel sets
 * side by side. The offset is measured within whichever set the column belongs to.
 */
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky
{
    public class Slot409DoubleRsStickyPositionCalculator : ISlotStickyPositionCalculator
    {
        private readonly int _rsEngineIndex;
        private readonly IMultiReelsConfigs _multiReelsConfigs;

        public Slot409DoubleRsStickyPositionCalculator(int rsEngineIndex, IMultiReelsConfigs multiReelsConfigs)
        {
            _rsEngineIndex = rsEngineIndex;
            _multiReelsConfigs = multiReelsConfigs;
        }

        /// <summary>
        /// Columns at or past ReelCount belong to the second set and are shifted back by ReelCount.
        /// For example, with 5 reels and width 200, column 7 gives (7 - 5) * 200 = 400, the same as
        /// column 2. Y is always 0.
        /// </summary>
        public Vector2D CalculatePosition(Point iconIndex)
        {
            float symbolWidth = _multiReelsConfigs.ReelsConfigs[_rsEngineIndex].SymbolSize.X;
            int reelCount = _multiReelsConfigs.ReelsConfigs[_rsEngineIndex].ReelCount;
            return new Vector2D(iconIndex.X < reelCount ? iconIndex.X * symbolWidth : (iconIndex.X - reelCount) * symbolWidth, 0);
        }
    }
}
