/*
 * Fixed glyph record layouts with sequential fields and alignment capped at 4 bytes; the full
 * glyph adds an id and advance to rectangle and offset.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.BitmapFont
{
    [StructLayout( LayoutKind.Sequential, Pack = 4 )]
    public struct GlyphResource
    {
        public Rectangle SourceRectangle;
        public Point Offset;
        public int Id;
        public int XAdvance;
    }

    [StructLayout( LayoutKind.Sequential, Pack = 4 )]
    public struct SubGlyphResource
    {
        public Rectangle SourceRectangle;
        public Point Offset;
    }
}
