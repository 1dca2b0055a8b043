/*
 * Turns the provider's text into a wrapped, justified glyph block. PrepareGlyphLines tokenizes the
 * text and builds one GlyphLine per Text or Line token, carrying colour, size, stroke and font
 * forward from earlier style tokens, and then measures the lines. CreateGlyphBlock passes those
 * lines to the markup creator to wrap them at a width, then to the block creator to build the
 * block, then to the justifier. Bounds and SecondaryBounds each have their own block field, and
 * _boundsDirtyFlags records which of them are stale. Setters only record changes through dirty
 * flags, DoChanged or the base change methods, and PrepareGlyphLines returns at once when nothing
 * is dirty.
 */
using System.Collections.Generic;

using Evtero.Text;
using Evtero.TtfFont;
using Evtero.Utils;

namespace Evtero.Glyph
{
    public partial class GlyphBlockProvider : BaseGlyphProvider
    {
        private readonly IGlyphBlockCreator _glyphBlockCreator;

        private readonly IGlyphBlockJustifier _glyphBlockJustifier;

        private AbstractMarkupCreator _markupCreator;

        private AbstractTokenizer _tokenizer;

        /// <summary>
        /// One entry per Text or Line token, in token order, or a single empty line when there is
        /// no default glyph map.
        /// </summary>
        private GlyphLine[] _glyphLines;

        private GlyphBlock _glyphBlock1;

        private GlyphBlock _glyphBlock2;

        private Size _bounds1;

        private Size _bounds2;

        /// <summary>
        /// The Bounds setter sets Bounds1 and SecondaryBounds sets Bounds2; MarkupCreator, BestFit
        /// and every glyph-line rebuild set both.
        /// </summary>
        private BoundsDirtyFlags _boundsDirtyFlags;

        /// <summary>
        /// When set, CreateGlyphBlock may rebuild the block at a wider wrap width derived from
        /// Bounds.
        /// </summary>
        private bool _bestFit;

        private bool _horizontalJustify;

        private bool _verticalJustify;

        /// <summary>
        /// Resolves font names from Font tokens; while it is null, Font tokens are ignored and
        /// every line uses the default map.
        /// </summary>
        public IGlyphMapSource GlyphMapSource;

        // =============================================================================================================

        public GlyphBlockProvider(AbstractMarkupCreator markupCreator, IGlyphBlockJustifier glyphBlockJustifier, IGlyphBlockCreator glyphBlockCreator, AbstractTokenizer tokenizer)
        {
            _markupCreator      = markupCreator;
            _glyphBlockCreator  = glyphBlockCreator;
            _tokenizer          = tokenizer;

            _glyphBlockJustifier= glyphBlockJustifier;

            // These parameters are passed to TextUtils.CalculateGlyphLineBounds for every line, so
            // line bounds are measured with the Advance flag.
            _parameters.Apply   = GlyphLineParameters.Flags.Advance;

            // Both bounds start out marked stale.
            _boundsDirtyFlags   = BoundsDirtyFlags.All;
        }

        // =============================================================================================================

        public AbstractMarkupCreator MarkupCreator
        {
            get => _markupCreator;

            set
            {
                _markupCreator = value;
                // A different markup creator can wrap the same lines differently, so both bounds
                // are marked stale.
                _boundsDirtyFlags = BoundsDirtyFlags.All;
                DoChanged();
            }
        }

        public AbstractTokenizer Tokenizer
        {
            get => _tokenizer;

            set
            {
                _tokenizer = value;
                // A new tokenizer can split the same text into different tokens, so the glyph
                // lines have to be rebuilt.
                OnGlyphsChanged();
            }
        }

        public bool VerticalJustify
        {
            get => _verticalJustify;

            set
            {
                if (_verticalJustify != value)
                {
                    _verticalJustify = value;
                    OnParamsChanged();
                }
            }
        }

        public bool HorizontalJustify
        {
            get => _horizontalJustify;

            set
            {
                if (_horizontalJustify != value)
                {
                    _horizontalJustify = value;
                    OnParamsChanged();
                }
            }
        }

        public Size Bounds
        {
            get => _bounds1;

            set
            {
                // Compared by ref; an equal size neither marks Bounds1 stale nor calls DoChanged.
                if (!Size.Equals(ref _bounds1, ref value))
                {
                    _bounds1 = value;
                    _boundsDirtyFlags |= BoundsDirtyFlags.Bounds1;

                    DoChanged();
                }
            }
        }

        public Size SecondaryBounds
        {
            get => _bounds2;

            set
            {
                if (!Size.Equals(ref _bounds2, ref value))
                {
                    _bounds2 = value;
                    _boundsDirtyFlags |= BoundsDirtyFlags.Bounds2;

                    DoChanged();
                }
            }
        }

        public bool BestFit
        {
            get => _bestFit;

            set
            {
                if (_bestFit != value)
                {
                    _bestFit = value;
                    // Turning best fit on or off changes the blocks for both bounds.
                    _boundsDirtyFlags |= BoundsDirtyFlags.All;

                    DoChanged();
                }
            }
        }

        // =============================================================================================================

        private void PrepareGlyphLines()
        {
            // Nothing is done unless some dirty flag is set, so repeated calls without changes do
            // no work.
            if (_dirtyFlags != DirtyFlags.None)
            {
                DirtyFlags flags = _dirtyFlags;
                // The flags are copied and cleared before the rebuild, and the branches below test
                // the copy.
                _dirtyFlags = DirtyFlags.None;

                if (_glyphMap != null)
                {
                    // Line tokens get one sub-glyph row per sub-layer of the provider's default
                    // map; text lines use the sub-layer count of their own map.
                    int subLayersCount = _glyphMap.SubLayersCount;

                    // A Glyphs rebuild tokenizes _text again and replaces _glyphLines completely.
                    if ((flags & DirtyFlags.Glyphs) != 0)
                    {
                        // Do the first pass to determine the number of GlyphLines and allocate them
                        // Also create default GlyphLine with the default GlyphMap

                        GlyphLine defaultGlyphLine = NewLine;
                        // Its sub-glyph grid has subLayersCount rows and one column, every cell
                        // empty, to match its single return glyph.
                        defaultGlyphLine.SubGlyphs = new SubGlyph[subLayersCount, 1];

                        for (int i = 0; i < subLayersCount; i++)
                        {
                            defaultGlyphLine.SubGlyphs[i, 0] = SubGlyph.EmptySubGlyph;
                        }

                        // Style state starts as normal mode, ubiquitous stroke, white, and the
                        // default TTF map's current size (0 for other maps); each style token
                        // changes it for all later tokens.
                        TtfMode mode = TtfMode.Normal;
                        StrokeType strokeType = StrokeType.Ubiquitous;

                        Color color = Color.White;
                        int fontSize = 0;

                        if (_glyphMap is TtfGlyphMap ttfMap)
                        {
                            fontSize = ttfMap.Context.Size;
                        }

                        // Stays null until a Font token resolves a map, and null means lines use
                        // the default _glyphMap.
                        AbstractGlyphMap glyphMap = null;

                        IReadOnlyList<Token> tokens = _tokenizer.Tokenize(_text);
                        int linesCount = 0;

                        // Only Text and Line tokens produce a GlyphLine, so counting them sizes
                        // the array exactly; for example, tokens Color, Text, Line, Text give
                        // three lines.
                        for (int tokenIdx = 0; tokenIdx < tokens.Count; tokenIdx++)
                        {
                            switch (tokens[tokenIdx].Type)
                            {
                                case TokenType.Line :
                                case TokenType.Text :
                                    linesCount++;
                                    break;
                            }
                        }

                        _glyphLines = new GlyphLine[linesCount];
                        int glyphLineIdx = 0;

                        for (int tokenIdx = 0; tokenIdx < tokens.Count; tokenIdx++)
                        {
                            Token token = tokens[tokenIdx];

                            switch (token.Type)
                            {
                                case TokenType.Color:
                                    color = ((ColorToken) token).Color;
                                    break;

                                case TokenType.Font:
                                    if (GlyphMapSource != null)
                                    {
                                        FontToken fontToken = ((FontToken) token);

                                        glyphMap = GlyphMapSource.GetGlyphMap(fontToken.FontName);

                                        // The map's TTF context is overwritten with the current
                                        // size and stroke settings here only, so Size or Stroke
                                        // tokens after a Font token reach that map only when
                                        // another Font token comes.
                                        if (glyphMap is TtfGlyphMap ttfGlyphMap)
                                        {
                                            ttfGlyphMap.Context.Size = fontSize;
                                            ttfGlyphMap.Context.StrokeType = strokeType;
                                            ttfGlyphMap.Context.StrokeRadius = 1.0f;
                                            ttfGlyphMap.Context.Mode = mode;
                                        }
                                    }
                                    break;

                                case TokenType.Size:
                                    fontSize = ((SizeToken) token).FontSize;
                                    break;

                                case TokenType.Stroke:
                                    switch (((StrokeToken) token).StrokeType)
                                    {
                                        // Stroke.None only switches the mode back to Normal and
                                        // keeps the previous stroke type.
                                        case Stroke.None:
                                            mode = TtfMode.Normal;
                                            break;

                                        case Stroke.Horizontal:
                                            mode = TtfMode.Stroke;
                                            strokeType = StrokeType.Horizontal;
                                            break;

                                        case Stroke.Ubiquitous:
                                            mode = TtfMode.Stroke;
                                            strokeType = StrokeType.Ubiquitous;
                                            break;

                                        case Stroke.Vertical:
                                            mode = TtfMode.Stroke;
                                            strokeType = StrokeType.Vertical;
                                            break;
                                    }
                                    break;

                                case TokenType.Line:
                                    // Every Line token reuses the defaultGlyphLine template and
                                    // takes the current font map, or the default one.
                                    _glyphLines[glyphLineIdx] = defaultGlyphLine;
                                    _glyphLines[glyphLineIdx++].GlyphMap = glyphMap ?? _glyphMap;
                                    break;

                                case TokenType.Text:
                                    TextToken textToken = (TextToken) token;
                                    // The arrays are sized to the text length, and the grid has
                                    // one row per sub-layer of the line's own map.
                                    _glyphLines[glyphLineIdx] = new GlyphLine
                                    {
                                        Glyphs = new Glyph[textToken.Text.Length],
                                        SubGlyphs = new SubGlyph[(glyphMap ?? _glyphMap).SubLayersCount, textToken.Text.Length],
                                        Advance = new Vector2D[textToken.Text.Length],
                                        Color = color,
                                        GlyphMap = glyphMap ?? _glyphMap

                                    };

                                    // _dirtyFlags was cleared above, so glyphs are fetched right
                                    // here unless it has regained the Glyphs bit since then; in
                                    // that case the pass below fills them.
                                    if ((_dirtyFlags & DirtyFlags.Glyphs) == 0)
                                    {
                                        // Count holds the value returned by GetGlyphs rather than
                                        // the text length.
                                        _glyphLines[glyphLineIdx].Count = _glyphLines[glyphLineIdx].GlyphMap.GetGlyphs(textToken.Text,
                                                                                                                       _glyphLines[glyphLineIdx].Glyphs,
                                                                                                                       _glyphLines[glyphLineIdx].SubGlyphs);
                                    }

                                    glyphLineIdx++;
                                    break;
                            }
                        }

                        // Do the second pass to bake the GlyphLines
                        if ((_dirtyFlags & DirtyFlags.Glyphs) != 0)
                        {
                            // lineIdx advances on both Text and Line tokens, exactly as in the
                            // first pass, so each text token maps back to its own line.
                            for (int tokenIdx = 0, lineIdx = 0; tokenIdx < tokens.Count; tokenIdx++)
                            {
                                switch (tokens[tokenIdx].Type)
                                {
                                    case TokenType.Text:
                                        _glyphLines[lineIdx].Count = _glyphLines[lineIdx].GlyphMap.GetGlyphs(((TextToken) tokens[tokenIdx]).Text,
                                                                                                             _glyphLines[lineIdx].Glyphs,
                                                                                                             _glyphLines[lineIdx].SubGlyphs);

                                        lineIdx++;
                                        break;

                                    case TokenType.Line:
                                        lineIdx++;
                                        break;
                                }
                            }
                        }
                    }

                    // Calculate the bounds of the GlyphLines
                    if ((flags & DirtyFlags.Params) != 0)
                    {
                        // Lines are measured only when the Params flag was set.
                        for (int i = 0; i < _glyphLines.Length; i++)
                        {
                            TextUtils.CalculateGlyphLineBounds(ref _glyphLines[i], ref _parameters);
                        }
                    }
                }
                else
                {
                    // Without a default map there is nothing to build glyphs from, so the lines
                    // become a single empty line.
                    _glyphLines = new[]{ GlyphLine.EmptyGlyphLine };
                }

                // Any rebuild of the lines makes both blocks stale.
                _boundsDirtyFlags = BoundsDirtyFlags.All;
            }
        }

        /// <summary>
        /// Template for Line tokens, with one return glyph, Count 1 and a single advance slot;
        /// SolidTokenMarkupCreator ends a row at a single-glyph token whose Id is 13.
        /// </summary>
        private static readonly GlyphLine NewLine = new GlyphLine
        {
            Glyphs    = new Glyph[] {Glyph.ReturnCarretGlyph},
            Count     = 1,
            SubGlyphs = new SubGlyph[0, 0],
            Advance   = new Vector2D[1]
        };

        [System.Flags]
        private enum BoundsDirtyFlags
        {
            None    = 0x00,

            Bounds1 = 0x01,
            Bounds2 = 0x02,

            All     = Bounds1 | Bounds2
        }

        /// <summary>
        /// Wraps all glyph lines at bounds.Width, builds the block from every markup row,
        /// optionally rebuilds it at a best-fit width, then justifies it within bounds.
        /// </summary>
        private void CreateGlyphBlock(in Size bounds, out GlyphBlock glyphBlock)
        {
            _markupCreator.CreateMarkup(_glyphLines, bounds.Width, 0, _glyphLines.Length, out Markup markup);
            _glyphBlockCreator.CreateGlyphBlock(in markup, 0, markup.Map.Count, out glyphBlock);

            // Best Fit algorithm
            if (_bestFit)
            {
                // Stays 0 when the block fits, which keeps the first block; the checks below
                // compare against Bounds (_bounds1), not the bounds parameter.
                float bestFitWidth = 0.0f;

                // When the block is wider than Bounds, its own width becomes the candidate wrap
                // width.
                if (glyphBlock.Bounds.Width > _bounds1.Width)
                {
                   bestFitWidth = glyphBlock.Bounds.Width;
                }

                // For a block taller than Bounds, the area Bounds.Width times block height is kept
                // and a height with the aspect ratio of Bounds is sought; for example, Bounds
                // 200x100 and block height 300 give area 60000, and sqrt(60000*0.5)=173.2
                // truncates to 173, which is 8.65 lines at line height 20; if that rounds to 9,
                // the height is 180 and alternativeWidth is 333.3.
                if (glyphBlock.Bounds.Height > _bounds1.Height)
                {
                    float aspectRation      = (float)_bounds1.Height / (float)_bounds1.Width;
                    float area              = _bounds1.Width * glyphBlock.Bounds.Height;

                    float squareRootHeight  = MathHelper.Round(
                                              (float)(int)System.Math.Sqrt(area * aspectRation) / _glyphMap.LineHeight
                                              ) * _glyphMap.LineHeight;

                    float alternativeWidth  = area / squareRootHeight;

                    // The larger of the two candidate widths wins.
                    if (alternativeWidth > bestFitWidth)
                    {
                        bestFitWidth = alternativeWidth;
                    }
                }

                // The markup and block are rebuilt once at the new width, and the result is not
                // checked against Bounds again.
                if (bestFitWidth > 0.0f)
                {
                    _markupCreator.CreateMarkup(_glyphLines, bestFitWidth, 0, _glyphLines.Length, out markup);
                    _glyphBlockCreator.CreateGlyphBlock(in markup, 0, markup.Map.Count, out glyphBlock);
                }
            }

            // Justification uses the passed bounds and the current justify flags, including after
            // a best-fit rebuild.
            _glyphBlockJustifier.Justify(in bounds, _horizontalJustify, _verticalJustify, ref glyphBlock);
        }
    }
}
