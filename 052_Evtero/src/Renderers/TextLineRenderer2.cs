/*
 * Adds to TextLineRenderer arrays of sub layer positions and colours, three entries each, and a
 * visible layer count of three.
 */
using Evtero.Glyph;
using Evtero.Text;

namespace Evtero.Renderers
{
    public class TextLineRenderer2 : TextLineRenderer
    {
        public readonly Vector2D[] SubLayerPositions;
        public readonly Color[] SubLayerColors;
        public int VisibleLayers;

        public TextLineRenderer2()
        {
            SubLayerPositions = new Vector2D[3];
            SubLayerColors = new Color[3];
            VisibleLayers = 3;
        }
    }
}
