/*
 * Wraps a run of tokens, each one a GlyphLine, into rows no wider than a given width without
 * splitting any token. The markup's Map holds one list of token indices per row, and Tokens keeps
 * the input array. A single-glyph token with Id 13 ends the row, and spaces after any row break
 * are skipped so rows do not start with them.
 */
using System.Collections.Generic;

namespace Evtero.Glyph
{
    public class SolidTokenMarkupCreator : AbstractMarkupCreator
    {
        public SolidTokenMarkupCreator() : base(0) { }

        public override void CreateMarkup(GlyphLine[] tokens, float width, int offset, int count, out Markup markup)
        {
            var pages           = new List<List<int>>(5);
            var tokensIndices   = new List<int>(10);

            float currentWidth  = 0.0f;

            int tokenIdx        = offset;
            // count becomes the end index, so the loop covers tokens offset through
            // offset+count-1.
            count += offset;

            while (tokenIdx < count)
            {
                ref GlyphLine token = ref tokens[tokenIdx];

                if ((token.Count == 1) && (token.Glyphs[0].Id == 13))   // '\r'
                {
                    tokensIndices   = AddLine(pages, tokensIndices);
                    currentWidth    = 0.0f;

                    tokenIdx        = SkipSpaces(tokens, ++tokenIdx);
                    continue;
                }

                // For example, with width 100 and token widths 40, 5 and 70, the 40 and the 5 fit
                // (45), but the 70 would make 115, so row [0,1] closes and the 70 starts the next
                // row.
                if ((currentWidth + token.Bounds.Width) > width)
                {
                    // A token wider than width on an empty row is placed alone anyway; otherwise
                    // the loop would never advance.
                    if (tokensIndices.Count == 0)
                    {
                        tokensIndices.Add(tokenIdx);

                        ++tokenIdx;
                    }

                    tokensIndices   = AddLine(pages, tokensIndices);
                    currentWidth    = 0.0f;

                    tokenIdx        = SkipSpaces(tokens, tokenIdx);
                    // A return right after an overflow break is consumed so it does not add an
                    // empty row.
                    tokenIdx        = SkipReturnCaret(tokens, tokenIdx);
                }
                else
                {
                    tokensIndices.Add(tokenIdx);
                    currentWidth    += token.Bounds.Width;

                    ++tokenIdx;
                }
            }

            // The last partial row is kept, and with no tokens Map stays empty.
            if (tokensIndices.Count > 0)
            {
                AddLine(pages, tokensIndices);
            }

            markup.Map  = pages;
            markup.Tokens= tokens;
        }

        private static List<int> AddLine(List<List<int>> linesIndices, List<int> lineIndices)
        {
            linesIndices.Add(lineIndices);
            return new List<int>();
        }

        /// <summary>
        /// Tokens with no glyphs are skipped like spaces, and the scan runs to the end of the array
        /// rather than stopping at count.
        /// </summary>
        private static int SkipSpaces(GlyphLine[] tokens, int tokenIdx)
        {
            for (; tokenIdx < tokens.Length; ++tokenIdx)
            {
                ref GlyphLine token = ref tokens[tokenIdx];

                if ((token.Count != 0) &&
                    (token.Glyphs[0].Id != ' '))
                {
                    break;
                }
            }
            return tokenIdx;
        }

        private static int SkipReturnCaret(GlyphLine[] tokens, int tokenIdx)
        {
            if (tokenIdx < tokens.Length)
            {
                ref GlyphLine token = ref tokens[tokenIdx];

                if ((token.Count > 0) && (token.Glyphs[0].Id == 13)) // '\r'
                {
                    return ++tokenIdx;
                }
            }
            return tokenIdx;
        }
    }
}
