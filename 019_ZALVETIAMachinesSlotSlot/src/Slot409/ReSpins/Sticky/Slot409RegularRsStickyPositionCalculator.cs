/*
 * Computes the horizontal placement of a sticky icon in a single re-spin reel set as column times
 * symbol width, using the reel config chosen by the engine index.
 */
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky
{
    public class Slot409RegularRsStickyPositionCalculator : ISlotStickyPositionCalculator
    {
        private readonly int _rsEngineIndex;
        private readonly IMultiReelsConfigs _multiReelsConfigs;

        public Slot409RegularRsStickyPositionCalculator(int rsEngineIndex, IMultiReelsConfigs multiReelsConfigs)
        {
            _rsEngineIndex = rsEngineIndex;
            _multiReelsConfigs = multiReelsConfigs;
        }

        public Vector2D CalculatePosition(Point iconIndex)
        {
            // Only the column is used and the row is ignored; for example, column 3 with width 150
            // gives (450, 0).
            return new Vector2D(_multiReelsConfigs.ReelsConfigs[_rsEngineIndex].SymbolSize.X * iconIndex.X, 0);
        }
    }
}
