/*
 * Holds one laid-out line as parallel per-glyph arrays plus its glyph-map batches and size.
 * EmptyGlyphLine is a shared zero-length line whose GlyphLineBatches and Colors stay null.
 */
using System;
using System.Numerics;

namespace Evtero.Glyph
{
    public struct GlyphBlockLine
    {
        public static readonly GlyphBlockLine EmptyGlyphLine = new GlyphBlockLine
        {
            Bounds = SizeF.Empty,
            Count = 0,
            Advance = Array.Empty<Vector2D>(),
            Glyphs = Array.Empty<Glyph>(),
            SubGlyphs = new SubGlyph[0,0]
        };
        public GlyphBatch[] GlyphLineBatches;
        public Glyph[] Glyphs;
        public SubGlyph[,] SubGlyphs;
        public Vector2D[] Advance;
        public Color[] Colors;
        public int Count;
        public SizeF Bounds;
    }
}
