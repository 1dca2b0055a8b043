/*
 * Swaps the model made by the n-ways provider's Create for a LongNWaysLineModel built from the
 * same symbol bounds, colour map and line width.
 */
using Evtero.Components;
using Evtero.Polyline;
using ReelsEngine.Lines;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.Common.LineModel
{
    class LongNWaysLineModelProvider : NWaysLineModelProvider
    {
        protected override ILineModel CreateModel(PolylineSheet lines, PolylineSheet symbolBounds, PolylineSheet colorMap, int lineWidth)
        {
            return new SlotCommon.Slot60.LongNWaysLineModel(symbolBounds, colorMap, lineWidth);
        }
    }
}
