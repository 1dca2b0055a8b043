/*
 * Gives three families of lines: plain, symbol-bound and reel-bound. Each is fetched by index as a
 * ColoringLine or as PolylinePoints, with a count per family. Reel-bound lookups also take an
 * icon.
 */
using Evtero.Polyline;

using ZALVETIA.Machines.Core;


namespace ZALVETIA.Machines.Core.Lines
{
    public interface ILineModel
    {
        ColoringLine GetLine(int index);

        PolylinePoints GetLineData(int index);

        int LineCount { get; }

        ColoringLine GetSymbolBoundLine(int index);

        PolylinePoints GetSymbolBoundLineData(int index);

        int SymbolBoundLineCount { get; }

        ColoringLine GetReelBoundLine(int index, int icon);

        PolylinePoints GetReelBoundLineData(int reelIndex, int icon);

        int ReelBoundLineCount { get; }
    }
}
