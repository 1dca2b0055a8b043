/*
 * Snapshot that a ProgressBar fills before each draw: the base state plus sprite sheet, glyph map,
 * format and Numeric, which ProgressBarStyle reads.
 */
using Evtero.Glyph;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Scene.V1.Widgets.Styles
{
    public class StyleOptionProgressBar : StyleOption
    {
        public SpriteFrameSheet SpriteFrameSheet;
        public AbstractGlyphMap GlyphMap;
        public string Format;
        public Numeric Numeric;

        public void InitFrom(ProgressBar bar)
        {
            base.InitFrom(bar);
            SpriteFrameSheet = bar.SpriteFrameSheet;
            GlyphMap = bar.GlyphMap;
            Format = bar.Format;
            Numeric = bar.Numeric;
        }
    }
}
