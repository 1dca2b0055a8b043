using System.Collections.Generic;
using System.Linq;
using Evtero;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;

namespace ZALVETIA.Machines.Slot.Actions.NoWinLines
{
    /// <summary>
    /// Helpers of the wins that show no lines: each winning icon is framed in its icon's colour (the colour of the
    /// line model's line of that index). A board position p is reel p % reels, row p / reels.
    /// </summary>
    internal static class NoWinLinesUtils
    {
        public static Color GetBoundColor(int iconId, ILineModel lineModel)
        {
            return lineModel.LineCount > 0 ? lineModel.GetLine(iconId % lineModel.LineCount).Color : Color.White;
        }

        /// <summary>A frame around each icon of the win lines, once per position.</summary>
        public static IEnumerable<ColoringLine> GetColoringLines(IEnumerable<Line> winLines, IReadOnlyList<List<int>> viewReels,
            ReelEngine engine, ILineModel lineModel)
        {
            var reelCount = engine.ReelConfig.ReelCount;
            return winLines.SelectMany(line => line.IconsIndexes).Distinct()
                .Select(p => new ColoringLine(GetBoundColor(viewReels[p % reelCount][p / reelCount], lineModel),
                    lineModel.GetSymbolBoundLine(p).Line))
                .ToList();
        }

        /// <summary>The same frames on the machines' own engine and line model (as Slot414's scatter line takes them).</summary>
        public static IEnumerable<ColoringLine> GetColoringLines(this IEnumerable<Line> winLines, IReadOnlyList<List<int>> viewReels,
            ZALVETIA.Machines.Core.IReelEngine engine, ZALVETIA.Machines.Core.Lines.ILineModel lineModel)
        {
            var reelCount = engine.ReelConfig.ReelCount;
            return winLines.SelectMany(line => line.IconsIndexes).Distinct()
                .Select(p => new ColoringLine(lineModel.LineCount > 0 ? lineModel.GetLine(viewReels[p % reelCount][p / reelCount] % lineModel.LineCount).Color : Color.White,
                    lineModel.GetSymbolBoundLine(p).Line))
                .ToList();
        }

        public static bool IsWildOnWinLines(IEnumerable<Line> winLines, IReadOnlyList<List<int>> viewReels, IEnumerable<int> wildIndexes)
        {
            var reelCount = viewReels.Count;
            var wilds = new HashSet<int>(wildIndexes);
            return winLines.SelectMany(line => line.IconsIndexes)
                .Any(p => wilds.Contains(viewReels[p % reelCount][p / reelCount]));
        }
    }
}
