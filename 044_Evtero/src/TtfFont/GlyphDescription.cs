/*
 * One glyph's entry in a batch passed to ITtfFont rendering, carrying its char index, offset,
 * dimension, size and its offset in the bitmap.
 */
using System;

namespace Evtero.TtfFont
{
    public struct GlyphDescription
    {
        public Int32 CharIndex;
        public Int32 GlyphOffsetX;
        public Int32 GlyphOffsetY;
        public Int32 GlyphDimensionWidth;
        public Int32 GlyphDimensionHeight;
        public Int32 GlyphSizeWidth;
        public Int32 GlyphSizeHeight;
        public Int32 OffsetInBitmapX;
        public Int32 OffsetInBitmapY;
    }
}
