using Evtero.Glyph;
using Evtero.Graphics.Batching;

namespace Evtero.Renderers
{
    public class TextLine3DRenderer
    {
        private readonly GlyphLineProvider _glyphLineProvider;
        private readonly RenderGlyphLineProvider _renderGlyphLineProvider;

        /// <summary>
        /// The render provider wraps the glyph provider, so text and font settings made here reach
        /// rendering.
        /// </summary>
        public TextLine3DRenderer()
        {
            _glyphLineProvider = new GlyphLineProvider();
            _renderGlyphLineProvider = new RenderGlyphLineProvider(_glyphLineProvider);
        }
        
        public bool UseKerning { get { return _glyphLineProvider.UseKerning; } set { _glyphLineProvider.UseKerning = value; } }
        public bool UseAdvance { get { return _glyphLineProvider.UseAdvance; } set { _glyphLineProvider.UseAdvance = value; } }
        /// <summary>
        /// Clip maps to horizontal clipping only, because a single line is not clipped vertically
        /// here.
        /// </summary>
        public bool Clip { get { return _renderGlyphLineProvider.HorizontalClip; } set { _renderGlyphLineProvider.HorizontalClip = value; } }
        public StretchMode StretchMode { get { return _renderGlyphLineProvider.StretchMode; } set { _renderGlyphLineProvider.StretchMode = value; } }
        public StretchDirection StretchDirection { get { return _renderGlyphLineProvider.StretchDirection; } set { _renderGlyphLineProvider.StretchDirection = value; } }
        public VAlignment VerticalAlignment { get { return _renderGlyphLineProvider.VerticalAlignment; } set { _renderGlyphLineProvider.VerticalAlignment = value; } }
        public HAlignment HorizontalAlignment { get { return _renderGlyphLineProvider.HorizontalAlignment; } set { _renderGlyphLineProvider.HorizontalAlignment = value; } }
        public Size Size { get { return _renderGlyphLineProvider.Size; } set { _renderGlyphLineProvider.Size = value; } }

        public AbstractGlyphMap GlyphMap { get { return _glyphLineProvider.GlyphMap; } set { _glyphLineProvider.GlyphMap = value; } }
        public float LetterSpacing { get { return _glyphLineProvider.LetterSpacing; } set { _glyphLineProvider.LetterSpacing = value; } }
        /// <summary>
        /// Text goes straight to the glyph provider, with no formatting, watermark or length limit.
        /// </summary>
        public string Text { get { return _glyphLineProvider.Text; } set { _glyphLineProvider.Text = value; } }

        /// <summary>
        /// Each read asks the provider for its current glyph line.
        /// </summary>
        public SizeF TextBounds { get { return _glyphLineProvider.GetGlyphLine().Bounds; } }
        public GlyphLineProvider GlyphLineProvider { get { return _glyphLineProvider; } }
        public RenderGlyphLineProvider RenderGlyphLineProvider { get { return _renderGlyphLineProvider; } }
    }
}
