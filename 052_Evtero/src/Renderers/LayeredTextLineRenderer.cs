/*
 * Draws one line of text as several stacked layers, each with its own glyph map, from a single
 * shared formatted text. The FormattedTextLine owns the text, watermark, number and format. Its
 * visual text is pushed to every layer's GlyphLineProvider, and each layer's
 * RenderGlyphLineProvider lays that glyph line out for rendering. Layout setters write to all
 * layers while getters read layer 0, so the layers stay in step unless a provider is changed
 * through the exposed layer-0 objects. The getters, TextBounds and the sizing methods all index
 * layer 0, so layersCount must be at least 1 for them.
 */
using System;
using Evtero.Glyph;
using Evtero.Graphics.Batching;
using Evtero.Text;

namespace Evtero.Renderers
{
    public class LayeredTextLineRenderer : ITextLineRenderer, ITextRenderer
    {
        private readonly FormattedTextLine _textLine;
        private readonly GlyphLineProvider[] _glyphLineProviders;
        private readonly RenderGlyphLineProvider[] _renderGlyphLineProviders;

        public LayeredTextLineRenderer(int layersCount)
        {
            // Default renderer; it can be replaced through the property and is used for every
            // layer.
            RenderGlyphLineRenderer = new RenderGlyphLineRenderer();
            _textLine = new FormattedTextLine();
            _textLine.TextChanged += t => TextChanged?.Invoke(t);
            // A negative layersCount throws here; zero creates no layers.
            _glyphLineProviders = new GlyphLineProvider[layersCount];
            _renderGlyphLineProviders = new RenderGlyphLineProvider[layersCount];

            for (var i = 0; i < layersCount; i++)
            {
                // Declared inside the loop so each handler below captures its own layer's provider
                // rather than a shared variable.
                var glyphLineProvider = new GlyphLineProvider();
                _glyphLineProviders[i] = glyphLineProvider;
                _renderGlyphLineProviders[i] = new RenderGlyphLineProvider(glyphLineProvider);
                // One handler is added per layer to update its glyph provider text.
                _textLine.VisualTextChanged += t =>
                {
                    glyphLineProvider.Text = t;
                };
            }

            // Subscribed after the layer handlers, and multicast delegates run in subscription
            // order, so external listeners see every layer already updated.
            _textLine.VisualTextChanged += t => VisualTextChanged?.Invoke(t);
        }

        public event Action<string> TextChanged;
        public event Action<string> VisualTextChanged;

        public bool Clip
        {
            // Getters report layer 0; setters write to all layers.
            get => _renderGlyphLineProviders[0].HorizontalClip;
            set
            {
                for (var i = 0; i < _renderGlyphLineProviders.Length; i++)
                {
                    _renderGlyphLineProviders[i].HorizontalClip = value;
                }
            }
        }

        public HAlignment HorizontalAlignment
        {
            get => _renderGlyphLineProviders[0].HorizontalAlignment;
            set
            {
                for (var i = 0; i < _renderGlyphLineProviders.Length; i++)
                {
                    _renderGlyphLineProviders[i].HorizontalAlignment = value;
                }
            }
        }

        public VAlignment VerticalAlignment
        {
            get => _renderGlyphLineProviders[0].VerticalAlignment;
            set
            {
                for (var i = 0; i < _renderGlyphLineProviders.Length; i++)
                {
                    _renderGlyphLineProviders[i].VerticalAlignment = value;
                }
            }
        }

        public float LetterSpacing
        {
            get => _glyphLineProviders[0].LetterSpacing;
            set
            {
                for (var i = 0; i < _glyphLineProviders.Length; i++)
                {
                    _glyphLineProviders[i].LetterSpacing = value;
                }
            }
        }

        public Size Size
        {
            get => _renderGlyphLineProviders[0].Size;
            set
            {
                for (var i = 0; i < _renderGlyphLineProviders.Length; i++)
                {
                    _renderGlyphLineProviders[i].Size = value;
                }
            }
        }

        public Func<string, string> VisualTextProcessor
        {
            get => _textLine.VisualTextProcessor;
            set => _textLine.VisualTextProcessor = value;
        }

        public bool EnableFormatter
        {
            get => _textLine.EnableFormatter;
            set => _textLine.EnableFormatter = value;
        }

        public bool IsWaterMarked => _textLine.IsWaterMarked;

        public int MaxLength
        {
            get => _textLine.MaxLength;
            set => _textLine.MaxLength = value;
        }

        public string Watermark
        {
            get => _textLine.Watermark;
            set => _textLine.Watermark = value;
        }

        public string VisualText => _textLine.VisualText;

        public int Number
        {
            get => _textLine.Number;
            set => _textLine.Number = value;
        }

        public string Format
        {
            get => _textLine.Format;
            set => _textLine.Format = value;
        }

        public StretchDirection StretchDirection
        {
            get => _renderGlyphLineProviders[0].StretchDirection;
            set
            {
                for (var i = 0; i < _renderGlyphLineProviders.Length; i++)
                {
                    _renderGlyphLineProviders[i].StretchDirection = value;
                }
            }
        }

        public StretchMode StretchMode
        {
            get => _renderGlyphLineProviders[0].StretchMode;
            set
            {
                for (var i = 0; i < _renderGlyphLineProviders.Length; i++)
                {
                    _renderGlyphLineProviders[i].StretchMode = value;
                }
            }
        }

        public string Text
        {
            get => _textLine.Text;
            set => _textLine.Text = value;
        }

        /// <summary>
        /// Reads the laid-out line of layer 0 only; other layers may use different glyph maps and
        /// so have different bounds.
        /// </summary>
        public SizeF TextBounds => _renderGlyphLineProviders[0].GetRenderGlyphLine().Bounds;

        public bool UseAdvance
        {
            get => _glyphLineProviders[0].UseAdvance;
            set
            {
                for (var i = 0; i < _glyphLineProviders.Length; i++)
                {
                    _glyphLineProviders[i].UseAdvance = value;
                }
            }
        }

        public bool UseKerning
        {
            get => _glyphLineProviders[0].UseKerning;
            set
            {
                for (var i = 0; i < _glyphLineProviders.Length; i++)
                {
                    _glyphLineProviders[i].UseKerning = value;
                }
            }
        }

        /// <summary>
        /// Exposes layer 0's providers directly; changes made through them reach no other layer.
        /// </summary>
        public GlyphLineProvider GlyphLineProvider => _glyphLineProviders[0];

        public RenderGlyphLineProvider RenderGlyphLineProvider => _renderGlyphLineProviders[0];

        public IRenderGlyphLineRenderer RenderGlyphLineRenderer { get; set; }

        /// <summary>
        /// Unlike the layout properties, setting this changes only layer 0; use the indexer for the
        /// other layers.
        /// </summary>
        public AbstractGlyphMap GlyphMap
        {
            get => _glyphLineProviders[0].GlyphMap;
            set => _glyphLineProviders[0].GlyphMap = value;
        }

        /// <summary>
        /// An out-of-range layer throws IndexOutOfRangeException from the array access.
        /// </summary>
        public AbstractGlyphMap this[int layer]
        {
            get => _glyphLineProviders[layer].GlyphMap;
            set => _glyphLineProviders[layer].GlyphMap = value;
        }

        /// <summary>
        /// Draws each layer's line in turn, layer 0 first, so later layers lie on top.
        /// </summary>
        public void Draw(Vector2D position, Vector2D origin, Matrix2D transform, Color color, IQuadBatch quadBatch)
        {
            for (var i = 0; i < _renderGlyphLineProviders.Length; i++)
            {
                ref readonly RenderGlyphLine renderGlyphLine = ref _renderGlyphLineProviders[i].GetRenderGlyphLine();
                // The first dimension of RenderSubGlyphs is passed as the sub-layer count, or zero
                // when it is null.
                int subLayersCount = renderGlyphLine.RenderSubGlyphs?.GetLength(0) ?? 0;
                // Every layer is drawn over its whole glyph range with the same position,
                // transform and color.
                RenderGlyphLineRenderer.Render(in renderGlyphLine, 0, renderGlyphLine.Count, subLayersCount,
                    ref position, ref origin, ref transform, ref color, quadBatch);
            }
        }

        public void GetDrawingSize(out Size size)
        {
            // Starts from layer 0's unscaled glyph line bounds, rounded to the nearest integer by
            // adding 0.5 and truncating.
            SizeF textSize = _glyphLineProviders[0].GetGlyphLine().Bounds;
            size.Width = (int)(textSize.Width + 0.5F);
            size.Height = (int)(textSize.Height + 0.5F);
            Vector2D scale;
            // The scale fits that size to layer 0's target Size under the stretch settings, then
            // the size is scaled and rounded again: bounds of 99.6 by 20.2 become 100 by 20, and a
            // scale of 1.5 turns that into 150 by 30.
            Stretch.CalculateScale(StretchMode, StretchDirection,
                ref _renderGlyphLineProviders[0]._parameters.Size, ref size, out scale);
            size.Width = (int)(size.Width * scale.X + 0.5F);
            size.Height = (int)(size.Height * scale.Y + 0.5F);
        }

        public void GetDrawingScale(out Vector2D scale)
        {
            // Same rounding and scale as GetDrawingSize, returning only the scale.
            SizeF textSize = _glyphLineProviders[0].GetGlyphLine().Bounds;
            Size size;
            size.Width = (int)(textSize.Width + 0.5F);
            size.Height = (int)(textSize.Height + 0.5F);
            Stretch.CalculateScale(StretchMode, StretchDirection,
                ref _renderGlyphLineProviders[0]._parameters.Size, ref size, out scale);
        }
    }
}
