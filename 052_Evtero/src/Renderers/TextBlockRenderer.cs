/*
 * Lays out and draws multi-line text by chaining three objects. Text set on the formatted line
 * raises VisualTextChanged. The handler hands the visual text to the glyph block provider, which
 * builds the glyph block. The render block provider, built over that provider, prepares the block
 * Draw passes to RenderGlyphBlockRenderer. Most properties forward to one of the three objects.
 * The sizing methods round the laid-out bounds to whole pixels and scale them against the render
 * provider's size.
 */
using Evtero.Glyph;
using Evtero.Graphics.Batching;
using Evtero.Text;
using System;

namespace Evtero.Renderers
{
    public class TextBlockRenderer : ITextRenderer
    {
        protected readonly FormattedTextLine _textLine;
        protected readonly GlyphBlockProvider _glyphBlockProvider;
        protected readonly RenderGlyphBlockProvider _renderGlyphBlockProvider;
        /// <summary>
        /// One creator and one justifier are shared by every instance of the class.
        /// </summary>
        private static readonly IGlyphBlockCreator GlyphBlockCreator = new GlyphBlockCreator();
        private static readonly IGlyphBlockJustifier GlyphBlockJustifier = new GlyphBlockJustifier();

        public event Action<string> TextChanged, VisualTextChanged;

        public TextBlockRenderer(AbstractTokenizer tokenizer, AbstractMarkupCreator markupCreator)
        {
            _textLine = new FormattedTextLine();
            // TextChanged re-raises the formatted line's event with the same string.
            _textLine.TextChanged += t => { TextChanged?.Invoke(t); };
            _glyphBlockProvider = new GlyphBlockProvider(markupCreator, GlyphBlockJustifier, GlyphBlockCreator, tokenizer);
            _renderGlyphBlockProvider = new RenderGlyphBlockProvider(_glyphBlockProvider);
            // The provider gets the new visual text before VisualTextChanged is raised, so its
            // handlers run once the provider already holds it.
            _textLine.VisualTextChanged += t =>
            {
                _glyphBlockProvider.Text = t;
                VisualTextChanged?.Invoke(t);
            };
        }
        /// <summary>
        /// The default constructor takes the first entry of the default tokenizer collection and of
        /// the default markup collection.
        /// </summary>
        public TextBlockRenderer():this(TokenizerCollection.DefaultTokenizer[0], MarkUpCollection.DefaultMarkup[0]) {}

        #region GlyphBlock Parameters
        //GlyphBlockProvider.Parameters:
        public IGlyphMapSource GlyphMapSource { get { return _glyphBlockProvider.GlyphMapSource; } set { _glyphBlockProvider.GlyphMapSource = value; } }
        public AbstractMarkupCreator MarkupCreator { get { return _glyphBlockProvider.MarkupCreator; } set { _glyphBlockProvider.MarkupCreator = value; } }
        public AbstractTokenizer Tokenizer { get { return _glyphBlockProvider.Tokenizer; } set { _glyphBlockProvider.Tokenizer = value; } }
        public bool UseKerning { get { return _glyphBlockProvider.UseKerning; } set { _glyphBlockProvider.UseKerning = value; } }
        public bool UseAdvance { get { return _glyphBlockProvider.UseAdvance; } set { _glyphBlockProvider.UseAdvance = value; } }
        #endregion
        #region GlyphBlock/RenderGlyphBlock Parameters
        //GlyphBlockProvider.Parameters + additional fields
        public AbstractGlyphMap GlyphMap { get { return _glyphBlockProvider.GlyphMap; } set { _glyphBlockProvider.GlyphMap = value; } }
        public float LetterSpacing { get { return _glyphBlockProvider.LetterSpacing; } set { _glyphBlockProvider.LetterSpacing = value; } }
        public float LineSpacing { get { return _glyphBlockProvider.LineSpacing; } set { _glyphBlockProvider.LineSpacing = value; } }
        public bool VerticalJustify { get { return _glyphBlockProvider.VerticalJustify; } set { _glyphBlockProvider.VerticalJustify = value; } }
        public bool HorizontalJustify { get { return _glyphBlockProvider.HorizontalJustify; } set { _glyphBlockProvider.HorizontalJustify = value; } }
        //Text analysis parameters:
        public string Text { get { return _textLine.Text; } set { _textLine.Text = value; } }
        public Size FormatBounds { get { return _glyphBlockProvider.Bounds; } set { _glyphBlockProvider.Bounds = value; } }
        public bool BestFit { get { return _glyphBlockProvider.BestFit; } set { _glyphBlockProvider.BestFit = value; } }
        #endregion
        #region RenderGlyphBlock Parameters
        //RenderGlyphBlockProvider.Parameters:
        public bool HorizontalClip { get { return _renderGlyphBlockProvider.HorizontalClip; } set { _renderGlyphBlockProvider.HorizontalClip = value; } }
        public bool VerticalClip { get { return _renderGlyphBlockProvider.VerticalClip; } set { _renderGlyphBlockProvider.VerticalClip = value; } }
        public StretchMode StretchMode { get { return _renderGlyphBlockProvider.StretchMode; } set { _renderGlyphBlockProvider.StretchMode = value; } }
        public StretchDirection StretchDirection { get { return _renderGlyphBlockProvider.StretchDirection; } set { _renderGlyphBlockProvider.StretchDirection = value; } }
        public VAlignment VerticalAlignment { get { return _renderGlyphBlockProvider.VerticalAlignment; } set { _renderGlyphBlockProvider.VerticalAlignment = value; } }
        public HAlignment HorizontalAlignment { get { return _renderGlyphBlockProvider.HorizontalAlignment; } set { _renderGlyphBlockProvider.HorizontalAlignment = value; } }
        public Size Size { get { return _renderGlyphBlockProvider.Size; } set { _renderGlyphBlockProvider.Size = value; } }
        #endregion
        #region FormattedTextLine Parameters
        public Func<string, string> VisualTextProcessor { get { return _textLine.VisualTextProcessor; } set { _textLine.VisualTextProcessor = value; } }
        public bool EnableFormatter { get { return _textLine.EnableFormatter; } set { _textLine.EnableFormatter = value; } }
        public bool IsWaterMarked { get { return _textLine.IsWaterMarked; } }
        public int MaxLength { get { return _textLine.MaxLength; } set { _textLine.MaxLength = value; } }
        public string Watermark { get { return _textLine.Watermark; } set { _textLine.Watermark = value; } }
        public string VisualText { get { return _textLine.VisualText; } }
        public int Number { get { return _textLine.Number; } set { _textLine.Number = value; } }
        public string Format { get { return _textLine.Format; } set { _textLine.Format = value; } }
        #endregion
        
        /// <summary>
        /// Each read asks the provider for the glyph block again.
        /// </summary>
        public SizeF TextBounds { get { return _glyphBlockProvider.GetGlyphBlock().Bounds; } }
        public GlyphBlockProvider GlyphBlockProvider { get { return _glyphBlockProvider; } }
        public RenderGlyphBlockProvider RenderGlyphBlockProvider { get { return _renderGlyphBlockProvider; } }

        public void GetDrawingSize(out Size size)
        {
            SizeF textBounds = _glyphBlockProvider.GetGlyphBlock().Bounds;
            size.Width = (int) (textBounds.Width + 0.5f);
            size.Height = (int) (textBounds.Height + 0.5f);
            Vector2D scale;
            // Bounds of 99.6 by 20.4 round to 100 by 20 before the stretch scale is applied to
            // them.
            Stretch.CalculateScale(StretchMode, StretchDirection, _renderGlyphBlockProvider._parameters.Size, size, out scale);
            size.Width = (int) (size.Width * scale.X + 0.5f);
            size.Height = (int) (size.Height * scale.Y + 0.5f);
        }
        /// <summary>
        /// Draws the laid-out block, its style sub layers under its glyphs.
        /// </summary>
        public void Draw(Vector2D position, Vector2D origin, Matrix2D transform, Color color, IQuadBatch quadBatch)
        {
            ref readonly RenderGlyphBlock renderGlyphBlock = ref _renderGlyphBlockProvider.GetRenderGlyphBlock();
            var lines = renderGlyphBlock.RenderGlyphLines;
            // The sub layer count comes from the first dimension of the first line's sub glyph
            // array and is used for the whole block. It is 0 when there are no lines or no sub
            // glyphs.
            int subLayersCount = lines != null && lines.Length > 0 ? lines[0].RenderSubGlyphs?.GetLength(0) ?? 0 : 0;
            RenderGlyphBlockRenderer.Render(in renderGlyphBlock, subLayersCount, ref position, ref origin,
                ref transform, ref color, quadBatch);
        }

        /// <summary>
        /// Rounds the bounds the same way as GetDrawingSize but returns only the scale.
        /// </summary>
        public void GetDrawingScale(out Vector2D scale)
        {
            SizeF textBounds = _glyphBlockProvider.GetGlyphBlock().Bounds;
            Size size;
            size.Width = (int) (textBounds.Width + 0.5f);
            size.Height = (int) (textBounds.Height + 0.5f);
            Stretch.CalculateScale(StretchMode, StretchDirection, _renderGlyphBlockProvider._parameters.Size, size, out scale);
        }
    }
}
