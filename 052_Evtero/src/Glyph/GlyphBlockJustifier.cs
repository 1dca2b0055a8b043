/*
 * Stretches a laid-out GlyphBlock to fill a target size. Vertical justification spreads spare
 * height evenly over the gaps between lines. Horizontal justification widens every line except the
 * last to the larger of the target width and the widest line. It does this by scaling the advances
 * of spaces between words, leaving leading and trailing spaces untouched. Blocks with a single
 * line or none are left as they are.
 */
using System.Numerics;

namespace Evtero.Glyph
{
    public class GlyphBlockJustifier : IGlyphBlockJustifier
    {
        public void Justify(in Size bounds, bool horizontalJustify, bool verticalJustify, ref GlyphBlock glyphBlock)
        {
            GlyphBlockLine[] glyphLines = glyphBlock.GlyphsLines;
            int lineCount = glyphLines.Length;
            if (lineCount > 1)
            {
                if (verticalJustify)
                {
                    // Spare height is shared by lineCount - 1 gaps: a target of 100, block height
                    // 70 and 4 lines give 10 per gap.
                    glyphBlock.VerticalJustify = (bounds.Height - glyphBlock.Bounds.Height) / (lineCount - 1);
                    glyphBlock.Bounds.Height = bounds.Height;
                }

                if (horizontalJustify)
                {
                    float maxLineWidth = bounds.Width;
                    // Starting from the target width and raising it to the widest line means no
                    // line is ever shrunk.
                    FindMaxLineWidth(glyphLines, ref maxLineWidth);
                    for (int i = 0; i < lineCount - 1; i++)
                        JustifyLineHorizontally(ref glyphLines[i], maxLineWidth);
                    glyphBlock.Bounds.Width = maxLineWidth;
                }
            }
        }

        private static void FindMaxLineWidth(GlyphBlockLine[] glyphLines, ref float outMaxWidth)
        {
            for (int count = glyphLines.Length, i = 0; i < count; i++)
            {
                float lineWidth = glyphLines[i].Bounds.Width;
                if (lineWidth > outMaxWidth)
                    outMaxWidth = lineWidth;
            }
        }

        private static void JustifyLineHorizontally(ref GlyphBlockLine glyphLine, float boundWidth)
        {
            if (glyphLine.Count > 2)
            {
                float lineWidth = glyphLine.Bounds.Width;
                if (lineWidth < boundWidth)
                {
                    MeasureIntermediateSpaces(ref glyphLine, out float totalSpacesWidth, out int firstIndex, out int lastIndex);
                    if (firstIndex < lastIndex)
                    {
                        glyphLine.Bounds.Width = boundWidth;
                        Glyph[] glyphs = glyphLine.Glyphs;
                        // Scaling all intermediate spaces by this factor grows their total by
                        // exactly the shortfall. A line of 90, a target of 100 and spaces
                        // totalling 20 give 1.5, turning 20 into 30.
                        float multiplier = 1.0f + (boundWidth - lineWidth) / totalSpacesWidth;
                        // Scales each glyph of a space run, return-caret glyphs included. On
                        // reaching a word start it jumps over the word to the next space, stopping
                        // at lastIndex, the start of the final word.
                        while (true)
                        {
                            glyphLine.Advance[firstIndex] *= multiplier;
                            firstIndex++;
                            if (!IsSpace(glyphs[firstIndex]) && Glyph.ReturnCarretId != glyphs[firstIndex].Id)
                            {
                                if (firstIndex == lastIndex)
                                    break;
                                do { firstIndex++; } while (!IsSpace(glyphs[firstIndex]));
                            }
                        }
                    }
                }
            }
        }

        private static void MeasureIntermediateSpaces(ref GlyphBlockLine glyphLine, out float totalSpacesWidth, out int firstIntermediateSpaceIndex, out int tailStartIndex)
        {
            int count = glyphLine.Count;
            Glyph[] glyphs = glyphLine.Glyphs;
            totalSpacesWidth = 0;
            // This is the first space after the first word, so leading spaces and the first word
            // are not counted.
            firstIntermediateSpaceIndex = FindFirstNonLeadingSpaceIndex(glyphs);
            tailStartIndex = firstIntermediateSpaceIndex;
            if (firstIntermediateSpaceIndex < count)
            {
                for (int i = firstIntermediateSpaceIndex; ;)
                {
                    float spacesWidth = 0;

                    do
                    {
                        spacesWidth += glyphLine.Advance[i].X;
                        i++;
                        // A space run that reaches the end of the line is trailing and is returned
                        // without being added, leaving tailStartIndex at the previous word start.
                        if (i == count)
                            return;
                    } while (IsSpace(glyphs[i]) || Glyph.ReturnCarretId == glyphs[i].Id);

                    totalSpacesWidth += spacesWidth;
                    tailStartIndex = i;
                    do
                    {
                        i++;
                        if (i == count)
                            return;
                    } while (!IsSpace(glyphs[i]));
                }
            }
        }

        private static int FindFirstNonLeadingSpaceIndex(Glyph[] glyphs)
        {
            int count = glyphs.Length;
            int i = 0;
            while (i < count)
            {
                if (IsSpace(glyphs[i]))
                    i++;
                else
                {
                    do { i++; } while (i < count && !IsSpace(glyphs[i]));
                    return i;
                }
            }
            return i;
        }

        private static bool IsSpace(Glyph glyph) => glyph.Id == Glyph.SpaceId;
    }
}
