/*
 * One rendered glyph's offset, dimension, sizes and a native pointer to its bitmap.
 */
using System;

namespace Evtero.TtfFont
{
    public struct RenderedGlyph
    {
        public Point GlyphOffset;
        public Size GlyphDimension;
        public Size GlyphSize;
        public Size BitmapSize;
        public IntPtr BitmapBuffer;
    }
}
