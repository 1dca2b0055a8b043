/*
 * Serves glyphs from a single bitmap font texture. The constructor takes prebuilt tables:
 * character code to glyph index, glyph and sub-glyph arrays, and packed kerning pairs. It also
 * derives font metrics from the base offset and line height. GetGlyphsInternal maps a string
 * through these tables into caller-supplied arrays. The texture is reference-counted: the map
 * gains a reference when constructed and releases it when disposed.
 */
using Evtero.Graphics;
using Evtero.Utils;
using System.Collections.Generic;

namespace Evtero.Glyph
{
    public class BitmapGlyphMap : AbstractGlyphMap
    {
        private readonly IDictionary<int, int> _glyphIndices;
        private readonly Glyph[] _glyphs;
        private readonly SubGlyph[,] _subGlyphs;
        private readonly IDictionary<uint, int> _kernings;
        private readonly Graphics.Texture2D _texture;
        private FontMetrics _metrics;

        public BitmapGlyphMap(Graphics.Texture2D texture, IDictionary<int, int> glyphIndices, Glyph[] glyphs, SubGlyph[,] subGlyphs, IDictionary<uint, int> kernings, int baseOffset, int lineHeight)
        {
            _texture = texture;
            // Paired with the Release in Dispose(true), so the map holds its own reference to the
            // texture for as long as it lives.
            _texture.AddReference();
            _glyphIndices = glyphIndices;
            _glyphs = glyphs;
            _subGlyphs = subGlyphs;
            _kernings = kernings;
            
            _metrics.LineHeight = lineHeight;
            _metrics.BaseLine = baseOffset;
            // Ascender equals the baseline and Descender is the remainder below it as a negative
            // value: base offset 12 with line height 16 gives ascender 12 and descender -4.
            _metrics.Ascender = baseOffset;
            _metrics.Descender = baseOffset - lineHeight;
            _metrics.UnderLine = 0;
            _metrics.LineThickness = 1;
        }
        
        /// <summary>
        /// Characters missing from the index table are skipped, not replaced, so the returned count
        /// can be less than the text length. Copying also stops once outGlyphs is full. Sub-glyphs
        /// are copied only for the layers that both this map and the output array have.
        /// </summary>
        protected override int GetGlyphsInternal(string text, Glyph[] outGlyphs, SubGlyph[,] outSubGlyphs)
        {
            int count = 0;
            int outLayersCount = outSubGlyphs.GetLength(0);
            int thisLayersCount = _subGlyphs.GetLength(0);
            int layersCount = outLayersCount > thisLayersCount ? thisLayersCount : outLayersCount;
            if (layersCount > 0)
            {
                for (int i = 0; i < text.Length && count < outGlyphs.Length; i++)
                {
                    if (_glyphIndices.TryGetValue(text[i], out int index))
                    {
                        outGlyphs[count] = _glyphs[index];
                        for (int j = 0; j < layersCount; j++)
                            outSubGlyphs[j, count] = _subGlyphs[j, index];
                        count++;
                    }
                }
            }
            else
            {
                for (int i = 0; i < text.Length && count < outGlyphs.Length; i++)
                {
                    if (_glyphIndices.TryGetValue(text[i], out int index))
                        outGlyphs[count++] = _glyphs[index];
                }
            }
            return count;
        }

        public override Graphics.Texture2D Texture => _texture;

        public override int LineHeight => _metrics.LineHeight;

        public override int BaseOffset => _metrics.BaseLine;

        public override ref readonly FontMetrics Metrics => ref _metrics;

        public override int SubLayersCount => _subGlyphs.GetLength(0);

        public IReadOnlyList<Glyph> Glyphs => _glyphs;

        public override bool IsGlyphPresent(int first)
        {
            return _glyphIndices.TryGetValue(first, out _);
        }

        public override int GetKerningValue(int first, int second)
        {
            int kern = 0;
            // Kerning pairs are keyed by the first code shifted into the upper 16 bits, OR'd with
            // the second. A null table or an absent pair yields 0.
            _kernings?.TryGetValue((uint)((first << 16) | second), out kern);
            return kern;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _texture.Release();
            base.Dispose(disposing);
        }
    }
}
