/*
 * Serves three indexed families of lines, plain, symbol-bound and reel-bound, each as a coloring
 * line or raw polyline points, with a count.
 */
using Evtero.Polyline;
using ReelsEngine.Lines;

namespace ReelsEngine.Lines
{
    public interface ILineModel {
        ColoringLine GetLine(int index);
        PolylinePoints GetLineData(int index);
        int LineCount { get; }

        ColoringLine GetSymbolBoundLine(int index);
        PolylinePoints GetSymbolBoundLineData(int index);
        int SymbolBoundLineCount { get; }

        /// <summary>
        /// Reel-bound lookups also take an icon.
        /// </summary>
        ColoringLine GetReelBoundLine(int index, int icon);
        PolylinePoints GetReelBoundLineData(int reelIndex, int icon);
        int ReelBoundLineCount { get; }
    }
}
