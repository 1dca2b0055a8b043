/*
 * Lays out and draws a single line of text. Text set on the formatted line raises
 * VisualTextChanged, which feeds the visual text to the glyph line provider. The render line
 * provider built over it prepares the line that Draw hands to a replaceable line renderer. Most
 * properties forward to the formatted line or one of the two providers. The sizing methods round
 * the line's bounds to whole pixels and scale them against the render provider's size.
 */
using Evtero.Glyph;
using Evtero.Graphics.Batching;
using Evtero.Text;
using System;

namespace Evtero.Renderers
{
    public class TextLineRenderer : ITextLineRenderer, ITextRenderer
    {
        protected readonly FormattedTextLine _textLine;
        protected readonly GlyphLineProvider _glyphLineProvider;
        protected readonly RenderGlyphLineProvider _renderGlyphLineProvider;

        public event Action<string> TextChanged, VisualTextChanged;

        public TextLineRenderer()
        {
            // The renderer is set before anything else. Draw calls it through the property, so
            // whatever is assigned there later must not be null when Draw runs.
            RenderGlyphLineRenderer = new RenderGlyphLineRenderer();
            _textLine = new FormattedTextLine();
            _textLine.TextChanged += t => { TextChanged?.Invoke(t); };
            _glyphLineProvider = new GlyphLineProvider();
            _renderGlyphLineProvider = new RenderGlyphLineProvider(_glyphLineProvider);
            _textLine.VisualTextChanged += t =>
            {
                // The provider gets the visual text before VisualTextChanged is raised, so its
                // handlers run once the provider already holds it.
                _glyphLineProvider.Text = t;
                VisualTextChanged?.Invoke(t);
            };
        }
        
        #region GlyphLine Parameters
        //GlyphLine provider + additional fields
        public bool UseKerning { get { return _glyphLineProvider.UseKerning; } set { _glyphLineProvider.UseKerning = value; } }
        public bool UseAdvance { get { return _glyphLineProvider.UseAdvance; } set { _glyphLineProvider.UseAdvance = value; } }
        #endregion
        #region GlyphLine/RenderGlyphLine Parameters
        //GlyphLine + additional fields
        public AbstractGlyphMap GlyphMap { get { return _glyphLineProvider.GlyphMap; } set { _glyphLineProvider.GlyphMap = value; } }
        public float LetterSpacing { get { return _glyphLineProvider.LetterSpacing; } set { _glyphLineProvider.LetterSpacing = value; } }
        //Text analysis parameters:
        public string Text { get { return _textLine.Text; } set { _textLine.Text = value; } }
        #endregion
        #region RenderGlyphLine Parameters
        //RenderGlyphLineProvider
        public bool Clip { get { return _renderGlyphLineProvider.HorizontalClip; } set { _renderGlyphLineProvider.HorizontalClip = value; } }
        public StretchMode StretchMode { get { return _renderGlyphLineProvider.StretchMode; } set { _renderGlyphLineProvider.StretchMode = value; } }
        public StretchDirection StretchDirection { get { return _renderGlyphLineProvider.StretchDirection; } set { _renderGlyphLineProvider.StretchDirection = value; } }
        public VAlignment VerticalAlignment { get { return _renderGlyphLineProvider.VerticalAlignment; } set { _renderGlyphLineProvider.VerticalAlignment = value; } }
        public HAlignment HorizontalAlignment { get { return _renderGlyphLineProvider.HorizontalAlignment; } set { _renderGlyphLineProvider.HorizontalAlignment = value; } }
        public Size Size { get { return _renderGlyphLineProvider.Size; } set { _renderGlyphLineProvider.Size = value; } }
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
        public SizeF TextBounds { get { return _glyphLineProvider.GetGlyphLine().Bounds; } }
        public GlyphLineProvider GlyphLineProvider { get { return _glyphLineProvider; } }
        public RenderGlyphLineProvider RenderGlyphLineProvider { get { return _renderGlyphLineProvider; } }

        /// <summary>
        /// Draw uses whatever renderer is assigned here. By default it is RenderGlyphLineRenderer,
        /// which splits large lines across batches.
        /// </summary>
        public IRenderGlyphLineRenderer RenderGlyphLineRenderer { get; set; }

        /// <summary>
        /// Draws the laid-out line, its style sub layers under its glyphs, through the line
        /// renderer.
        /// </summary>
        public void Draw(Vector2D position, Vector2D origin, Matrix2D transform, Color color, IQuadBatch quadBatch)
        {
            ref readonly RenderGlyphLine renderGlyphLine = ref _renderGlyphLineProvider.GetRenderGlyphLine();
            // A line without sub glyphs gives 0 sub layers, so only the main glyphs are drawn.
            int subLayersCount = renderGlyphLine.RenderSubGlyphs?.GetLength(0) ?? 0;
            // All glyphs are drawn from offset 0 through the overload without arrays, so sub
            // layers share the main position and colour.
            RenderGlyphLineRenderer.Render(in renderGlyphLine, 0, renderGlyphLine.Count, subLayersCount,
                ref position, ref origin, ref transform, ref color, quadBatch);
        }

        public void GetDrawingSize(out Size size)
        {
            SizeF textBounds = _glyphLineProvider.GetGlyphLine().Bounds;
            size.Width = (int) (textBounds.Width + 0.5f);
            size.Height = (int) (textBounds.Height + 0.5f);
            Vector2D scale;
            // Bounds of 99.6 by 20.4 round to 100 by 20, which are then scaled and rounded again
            // the same way.
            Stretch.CalculateScale(StretchMode, StretchDirection, _renderGlyphLineProvider._parameters.Size, size, out scale);
            size.Width = (int) (size.Width * scale.X + 0.5f);
            size.Height = (int) (size.Height * scale.Y + 0.5f);
        }
        /// <summary>
        /// Rounds the bounds as GetDrawingSize does but returns only the stretch scale.
        /// </summary>
        public void GetDrawingScale(out Vector2D scale)
        {
            Size size;
            SizeF textBounds = _glyphLineProvider.GetGlyphLine().Bounds;
            size.Width = (int) (textBounds.Width + 0.5f);
            size.Height = (int) (textBounds.Height + 0.5f);
            Stretch.CalculateScale(StretchMode, StretchDirection, _renderGlyphLineProvider._parameters.Size, size, out scale);
        }
    }
}
