using Evtero.Polyline;
using ReelsEngine.Lines;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot49
{
    /// <summary>
    /// The line model of a ways slot: it has no win lines to draw, only the frames of the symbols (each reel's
    /// frame is its symbols' frame sheet).
    /// </summary>
    public class NWaysLineModel : DefaultLineModel
    {
        public NWaysLineModel(PolylineSheet symbolBounds, PolylineSheet colorMap, int lineWidth)
            : base(new PolylineSheet(), symbolBounds, symbolBounds, lineWidth)
        {
        }
    }
}
