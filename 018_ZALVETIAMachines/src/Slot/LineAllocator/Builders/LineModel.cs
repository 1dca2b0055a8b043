using Evtero.Polyline;

namespace ZALVETIA.Machines.Slot.LineAllocator.Builders
{
    /// <summary>The polylines a slot's line config gives: the bounds of its symbols.</summary>
    public class LineModel
    {
        public LineModel(PolylineSheet symbolsData)
        {
            SymbolsData = symbolsData;
        }

        public PolylineSheet SymbolsData { get; }
    }
}
