/*
 * Keeps one reusable glyph line whose glyph and advance arrays are preallocated at
 * TextUtils.DefaultLineCapacity, with an empty sub-glyph grid.
 */
using Evtero.TtfFont;
using Evtero.Utils;

namespace Evtero.Glyph
{
    public partial class GlyphLineProvider : BaseGlyphProvider
    {
        private GlyphLine _glyphLine;

        // =============================================================================================================

        public GlyphLineProvider()
        {
            _glyphLine.Glyphs   = new Glyph[TextUtils.DefaultLineCapacity];
            _glyphLine.SubGlyphs= new SubGlyph[0, 0];
            _glyphLine.Advance  = new Vector2D[TextUtils.DefaultLineCapacity];
        }
    }
}
