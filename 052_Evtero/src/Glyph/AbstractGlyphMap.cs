/*
 * Describes a glyph source for text rendering: a texture, line height, base offset, font metrics,
 * kerning and per-character glyph lookup. Subclasses provide the lookup through GetGlyphsInternal,
 * and the public GetGlyphs overloads return early on null or empty text before calling it.
 * Subclasses call DoChange to raise Changed.
 */
using System;
using Evtero.Glyph;
using Evtero.Graphics;

namespace Evtero.Glyph {

    public abstract class AbstractGlyphMap : DisposableResource {

        public const int MaxSubLayersCounts = 3;

        /// <summary>
        /// A 0-by-0 array passed to GetGlyphsInternal by the overloads that take no sub-glyph
        /// output array.
        /// </summary>
        public static readonly SubGlyph[,] EmptySubGlyphs = new SubGlyph[0, 0];

        public abstract Texture2D Texture { get; }

        public event Action Changed;

        public abstract int LineHeight { get; }

        public abstract int BaseOffset { get; }

        public abstract ref readonly FontMetrics Metrics { get; }

        public abstract int SubLayersCount { get; }

        protected void DoChange() { Changed?.Invoke(); }

        public abstract bool IsGlyphPresent(int first);

        public abstract int GetKerningValue(int first, int second);

        protected abstract int GetGlyphsInternal(string text, Glyph[] outGlyphs, SubGlyph[,] outSubGlyphs);

        public Glyph[] GetGlyphs(string text) {
            // Returns the glyph array of GlyphLine.EmptyGlyphLine instead of allocating a new one.
            if (string.IsNullOrEmpty(text)) { return GlyphLine.EmptyGlyphLine.Glyphs; }
            // Sized to one slot per char of the text; the count returned by GetGlyphsInternal is
            // not used here.
            Glyph[] glyphs = new Glyph[text.Length];
            GetGlyphsInternal(text, glyphs, EmptySubGlyphs);
            return glyphs;
        }

        public int GetGlyphs(string text, Glyph[] outGlyphs) {
            if (string.IsNullOrEmpty(text)) { return 0; }
            return GetGlyphsInternal(text, outGlyphs, EmptySubGlyphs);
        }

        public int GetGlyphs(string text, Glyph[] outGlyphs, SubGlyph[,] outSubGlyphs) {
            if (string.IsNullOrEmpty(text)) { return 0; }
            return GetGlyphsInternal(text, outGlyphs, outSubGlyphs);
        }

        protected AbstractGlyphMap() { }
    }

}
