using ZALVETIA.Machines.Slot.Common.LineModel;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Polyline;
using ReelsEngine.Lines;

namespace ZALVETIA.Machines.Slot.Slot.Slot151
{
    /// <summary>
    /// Supplies line models drawn in one fixed colour for every win line.
    /// </summary>
    internal class Slot151LineModelProvider : DefaultLineModelProvider
    {
        private readonly Color _color;

        public Slot151LineModelProvider(Color color)
        {
            _color = color;
        }

        protected override ILineModel CreateModel(PolylineSheet lines, PolylineSheet symbolBounds, PolylineSheet reelBounds, int lineWidth)
        {
            return new ColoredLineModel(lines, symbolBounds, reelBounds, lineWidth, _color);
        }
    }
}
