/*
 * Adds to TextBlockRenderer public arrays of sub layer positions and colours, three entries each,
 * and a visible layer count that starts at three.
 */
using Evtero.Glyph;
using Evtero.Text;

namespace Evtero.Renderers
{
    public class TextBlockRenderer2 : TextBlockRenderer
    {
        public readonly Vector2D[] SubLayerPositions;
        public readonly Color[] SubLayerColors;
        public int VisibleLayers;

        public TextBlockRenderer2(AbstractTokenizer tokenizer, AbstractMarkupCreator markupCreator)
            : base(tokenizer, markupCreator)
        {
            SubLayerPositions = new Vector2D[3];
            SubLayerColors = new Color[3];
            VisibleLayers = 3;
        }
    }
}
