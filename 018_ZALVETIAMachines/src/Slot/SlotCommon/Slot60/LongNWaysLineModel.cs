using Evtero.Polyline;
using ZALVETIA.Machines.Slot.SlotCommon.Slot49;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot60
{
    /// <summary>
    /// The line model of a ways slot with long icons (Slot60's long wild): like the ways model, no win lines, only the
    /// frames of the symbols; a long icon's cells are framed one by one, as no file gives a long icon's own frame.
    /// </summary>
    public class LongNWaysLineModel : NWaysLineModel
    {
        public LongNWaysLineModel(PolylineSheet symbolBounds, PolylineSheet colorMap, int lineWidth)
            : base(symbolBounds, colorMap, lineWidth)
        {
        }
    }
}
