/*
 * A glyph bitmap produced by ITtfFont render calls and handed back to FreeGlyphBatch.
 */
using System;

namespace Evtero.TtfFont
{
    public struct GlyphBitmapDescription
    {
        public Int32 Rows;
        public unsafe Int32 Width;
        public Int32 Pitch;
        public IntPtr Buffer;
    }
}
