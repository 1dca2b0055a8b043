using Evtero;
using Evtero.Polyline;
using ReelsEngine.Lines;

namespace ZALVETIA.Machines.Slot.Common.LineModel
{
    /// <summary>A line model whose lines and their icons' and reels' frames are drawn in one colour.</summary>
    public class ColoredLineModel : DefaultLineModel
    {
        public ColoredLineModel(PolylineSheet linesData, PolylineSheet symbolsBoundData, PolylineSheet reelsBoundData, float lineWidth, Color color)
            : base(linesData, symbolsBoundData, reelsBoundData, lineWidth)
        {
            foreach (var lines in new[] { _drawableLines, _drawableSymbolsBound, _drawableReelsBound })
            {
                foreach (var line in lines)
                {
                    line.Color = color;
                }
            }
        }
    }
}
