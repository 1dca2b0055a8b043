/*
 * Wraps tokens into lines no wider than a given width, producing a Markup whose map lists token
 * indices per line. Tokens are placed greedily. A token that overflows a non-empty line is retried
 * on a new line, while one that overflows an empty line is cut in two so part of it stays. The
 * tokens are copied into a list first because cutting replaces one token with its two halves,
 * shifting later indices.
 */
using System.Collections.Generic;

namespace Evtero.Glyph
{
    public class SplitTokenMarkupCreator : AbstractMarkupCreator
    {
        public SplitTokenMarkupCreator() : base(1)
        {

        }

        public override void CreateMarkup(GlyphLine[] tokens, float width, int offset, int count, out Markup markup)
        {
            List<List<int>> resultLines = new List<List<int>>(5);
            List<int> resultLine = new List<int>(10);
            List<GlyphLine> resultTokens = new List<GlyphLine>(tokens);

            float currentWidth = 0;
            int i = offset;
            count += offset;

            while (i < count)
            {
                GlyphLine glyphLine = resultTokens[i];
                // A token made of a single return-caret glyph is kept on the current line and ends
                // it.
                if (glyphLine.Count == 1 && glyphLine.Glyphs[0].Id == Glyph.ReturnCarretId)
                {
                    resultLine.Add(i);
                    resultLine = AddLine(resultLines, resultLine);
                    currentWidth = 0;
                    i++;
                }
                else if ((currentWidth + glyphLine.Bounds.Width) > width)
                {
                    // Cutting only on an empty line guarantees progress. The first half takes this
                    // line, and the remainder, inserted right after, is handled next, with count
                    // raised to cover it.
                    if (resultLine.Count == 0)
                    {
                        GlyphLine[] glyphLines = SplitToken(in glyphLine, currentWidth, width);
                        resultLine.Add(i);
                        resultTokens[i++] = glyphLines[0];
                        resultTokens.Insert(i, glyphLines[1]);
                        count++;
                    }
                    // When the line already has tokens, i is not advanced, so the same token is
                    // tried again on the fresh line.
                    resultLine = AddLine(resultLines, resultLine);
                    currentWidth = 0;
                }
                else
                {
                    resultLine.Add(i);
                    currentWidth += glyphLine.Bounds.Width;
                    i++;
                }
            }

            // The final unfinished line is kept only if it holds tokens.
            if (resultLine.Count > 0)
                _ = AddLine(resultLines, resultLine);

            markup.Map = resultLines;
            markup.Tokens = resultTokens;
        }

        private static List<int> AddLine(List<List<int>> linesIndices, List<int> lineIndices)
        {
            linesIndices.Add(lineIndices);
            return new List<int>();
        }

        private static GlyphLine[] SplitToken(in GlyphLine glyphLine, float lineWidth, float boundsWidth)
        {
            int glyphsCount = glyphLine.Count;
            int glyphIndex;
            // The glyph whose advance first crosses the limit starts the second half. A limit of
            // 10 and advances 4, 4, 4 give sums 4, 8 and 12, so the cut is at index 2.
            for (glyphIndex = 0; glyphIndex < glyphsCount; glyphIndex++)
            {
                lineWidth += glyphLine.Advance[glyphIndex].X;
                if (lineWidth > boundsWidth)
                    break;
            }
            if (glyphsCount > 0)
            {
                // Forcing at least one glyph into the first half stops a glyph wider than the
                // whole limit from yielding an empty first half. Without it, the original token
                // would be reinserted and retried forever.
                if (glyphIndex == 0)
                    glyphIndex += 1;
            }
            return SplitGlyphLine(in glyphLine, glyphIndex);
        }

        private static GlyphLine[] SplitGlyphLine(in GlyphLine glyphLine, int index)
        {
            // Both halves inherit the original height, color and glyph map; widths are recomputed
            // below as the sum of each half's advance X values.
            GlyphLine[] result = new GlyphLine[2];
            result[0] = new GlyphLine
            {
                Glyphs = new Glyph[index],
                SubGlyphs = new SubGlyph[glyphLine.SubGlyphs.GetLength(0), index],
                Advance = new Vector2D[index],
                Color = glyphLine.Color,
                Count = index,
                Bounds = glyphLine.Bounds,
                GlyphMap = glyphLine.GlyphMap
            };
            result[1] = new GlyphLine
            {
                Glyphs = new Glyph[glyphLine.Count - index],
                SubGlyphs = new SubGlyph[glyphLine.SubGlyphs.GetLength(0), glyphLine.Count - index],
                Advance = new Vector2D[glyphLine.Count - index],
                Color = glyphLine.Color,
                Count = glyphLine.Count - index,
                Bounds = glyphLine.Bounds,
                GlyphMap = glyphLine.GlyphMap
            };
            float length = 0;
            for (int i = 0; i < index; i++)
            {
                result[0].Glyphs[i] = glyphLine.Glyphs[i];
                result[0].Advance[i] = glyphLine.Advance[i];
                for (int j = 0; j < result[0].SubGlyphs.GetLength(0); j++)
                    result[0].SubGlyphs[j, i] = glyphLine.SubGlyphs[j, i];
                length += glyphLine.Advance[i].X;
            }
            result[0].Bounds.Width = length;
            length = 0;
            for (int i = index, j = 0; i < glyphLine.Count; i++, j++)
            {
                result[1].Glyphs[j] = glyphLine.Glyphs[i];
                result[1].Advance[j] = glyphLine.Advance[i];
                for (int k = 0; k < result[1].SubGlyphs.GetLength(0); k++)
                    result[1].SubGlyphs[k, j] = glyphLine.SubGlyphs[k, i];
                length += glyphLine.Advance[i].X;
            }
            result[1].Bounds.Width = length;
            return result;
        }
    }
}
