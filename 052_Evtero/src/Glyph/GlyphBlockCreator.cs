/*
 * Builds a GlyphBlock from a markup whose map lists, per line, indices into its token list. Each
 * line in the range offset..offset+count gets two kinds of pass. A measuring pass sizes the
 * arrays, then copying passes fill glyphs, advances, colors, batches and sub-glyph layers. Block
 * bounds take the widest line width and the sum of line heights, and vertical justification starts
 * at 0.
 */
using Evtero.Graphics;
using System.Collections.Generic;
using System.Numerics;

namespace Evtero.Glyph
{
    public class GlyphBlockCreator : IGlyphBlockCreator
    {
        public void CreateGlyphBlock(in Markup markup, int offset, int count, out GlyphBlock glyphBlock)
        {
            IReadOnlyList<GlyphLine> tokens = markup.Tokens;
            IReadOnlyList<IReadOnlyList<int>> map = markup.Map;
            // Lines with no tokens take the first token's height, so empty lines still occupy
            // vertical space.
            float defaultHeight = tokens.Count > 0 ? tokens[0].Bounds.Height : 0;
            GlyphBlockLine[] lines = new GlyphBlockLine[map.Count];
            SizeF bounds = SizeF.Empty;
            count += offset;
            for (int lineIndex = offset; lineIndex < count; lineIndex++)
            {
                IReadOnlyList<int> lineTokensIndices = map[lineIndex];
                // Starts at int.MaxValue so the first token sets it; the line ends up with the
                // smallest layer count among its tokens.
                int subGlyphLayersCount = int.MaxValue;
                int batchesCount = 1;
                int glyphsCount = 0;
                SizeF lineBounds = SizeF.Empty;
                int baseline = 0;
                if (lineTokensIndices.Count == 0)
                {
                    batchesCount = 0;
                    subGlyphLayersCount = 0;
                    lineBounds.Height = defaultHeight;
                }
                else
                {
                    AbstractGlyphMap glyphMap = tokens[lineTokensIndices[0]].GlyphMap;
                    for (int i = 0; i < lineTokensIndices.Count; i++)
                    {
                        GlyphLine token = tokens[lineTokensIndices[i]];
                        // Each run of consecutive tokens sharing a glyph map forms one batch. The
                        // copying pass below detects the same transitions, so batchIndex never
                        // exceeds batchesCount - 1.
                        if (glyphMap != token.GlyphMap)
                        {
                            glyphMap = token.GlyphMap;
                            batchesCount++;
                        }
                        glyphsCount += token.Count;
                        int layersCount = token.SubGlyphs.GetLength(0);
                        if (layersCount < subGlyphLayersCount)
                            subGlyphLayersCount = layersCount;
                        lineBounds.Width += token.Bounds.Width;
                        // The baseline comes from the tallest token; a later token of equal height
                        // does not replace it.
                        if (lineBounds.Height < token.Bounds.Height)
                        {
                            lineBounds.Height = token.Bounds.Height;
                            baseline = token.GlyphMap.BaseOffset;
                        }
                    }
                }
                GlyphBlockLine glyphLine = new GlyphBlockLine
                {
                    Bounds = lineBounds,
                    Count = glyphsCount,
                    GlyphLineBatches = new GlyphBatch[batchesCount],
                    Glyphs = new Glyph[glyphsCount],
                    SubGlyphs = new SubGlyph[subGlyphLayersCount, glyphsCount],
                    Advance = new Vector2D[glyphsCount],
                    Colors = new Color[glyphsCount],
                };

                if (lineBounds.Width > bounds.Width)
                    bounds.Width = lineBounds.Width;
                bounds.Height += lineBounds.Height;

                // Batch 0 is preset so the first token extends it instead of opening a new batch.
                // Empty lines have no batches and skip this.
                if (glyphLine.GlyphLineBatches.Length > 0)
                    glyphLine.GlyphLineBatches[0].GlyphMap = tokens[lineTokensIndices[0]].GlyphMap;

                int batchIndex = 0;
                for (int i = 0, gi = 0; i < lineTokensIndices.Count; i++)
                {
                    GlyphLine token = tokens[lineTokensIndices[i]];

                    // The ref local is reassigned when the map changes, so later counts are added
                    // in place to the new batch inside the array.
                    ref GlyphBatch tokenBatch = ref glyphLine.GlyphLineBatches[batchIndex];
                    if (tokenBatch.GlyphMap != token.GlyphMap)
                    {
                        batchIndex++;
                        tokenBatch = ref glyphLine.GlyphLineBatches[batchIndex];
                        tokenBatch.GlyphMap = token.GlyphMap;
                        tokenBatch.Count = token.Count;
                    }
                    else
                        tokenBatch.Count += token.Count;

                    for (int j = 0; j < token.Count; j++)
                    {
                        glyphLine.Glyphs[gi] = token.Glyphs[j];
                        glyphLine.Advance[gi].X = token.Advance[j].X;
                        // The Y offset shifts each token down by the gap between the line baseline
                        // and its own map's baseline. A line baseline of 20 and a token base of 14
                        // give 6, lining shorter fonts up with the tallest.
                        glyphLine.Advance[gi].Y = baseline - token.GlyphMap.BaseOffset;
                        glyphLine.Colors[gi++] = token.Color;
                    }
                }
                // Sub-glyphs are copied layer by layer, with gi reset for each layer so glyph
                // positions match the Glyphs array.
                for (int layerIndex = 0; layerIndex < subGlyphLayersCount; layerIndex++)
                {
                    for (int i = 0, gi = 0; i < lineTokensIndices.Count; i++)
                    {
                        GlyphLine token = tokens[lineTokensIndices[i]];
                        SubGlyph[,] subGlyphs = token.SubGlyphs;
                        for (int j = 0; j < token.Count; j++)
                            glyphLine.SubGlyphs[layerIndex, gi++] = subGlyphs[layerIndex, j];
                    }
                }
                lines[lineIndex] = glyphLine;
            }
            glyphBlock.Bounds = bounds;
            glyphBlock.GlyphsLines = lines;
            glyphBlock.VerticalJustify = 0;
        }
    }
}
