/*
 * Lays out one line of text and draws it as quads in 3D through QuadBatch3D. Text goes to the
 * glyph line provider, and the render line provider built over it produces the line that Draw
 * reads. Draw folds the line's scale into the transform. It then cuts the glyphs into chunks sized
 * to the batch limit, adding each sub layer's quads before the main glyphs of the chunk. All
 * properties forward to one of the two providers.
 */
using Evtero.Glyph;
using Evtero.Graphics;
using Evtero.Graphics.Batching;

namespace Evtero.Renderers
{
    public class TextLine3DRenderer
    {
        private readonly GlyphLineProvider _glyphLineProvider;
        private readonly RenderGlyphLineProvider _renderGlyphLineProvider;

        public TextLine3DRenderer()
        {
            _glyphLineProvider = new GlyphLineProvider();
            _renderGlyphLineProvider = new RenderGlyphLineProvider(_glyphLineProvider);
        }
        
        public bool UseKerning { get { return _glyphLineProvider.UseKerning; } set { _glyphLineProvider.UseKerning = value; } }
        public bool UseAdvance { get { return _glyphLineProvider.UseAdvance; } set { _glyphLineProvider.UseAdvance = value; } }
        /// <summary>
        /// Clip controls only horizontal clipping of the render line.
        /// </summary>
        public bool Clip { get { return _renderGlyphLineProvider.HorizontalClip; } set { _renderGlyphLineProvider.HorizontalClip = value; } }
        public StretchMode StretchMode { get { return _renderGlyphLineProvider.StretchMode; } set { _renderGlyphLineProvider.StretchMode = value; } }
        public StretchDirection StretchDirection { get { return _renderGlyphLineProvider.StretchDirection; } set { _renderGlyphLineProvider.StretchDirection = value; } }
        public VAlignment VerticalAlignment { get { return _renderGlyphLineProvider.VerticalAlignment; } set { _renderGlyphLineProvider.VerticalAlignment = value; } }
        public HAlignment HorizontalAlignment { get { return _renderGlyphLineProvider.HorizontalAlignment; } set { _renderGlyphLineProvider.HorizontalAlignment = value; } }
        public Size Size { get { return _renderGlyphLineProvider.Size; } set { _renderGlyphLineProvider.Size = value; } }

        public AbstractGlyphMap GlyphMap { get { return _glyphLineProvider.GlyphMap; } set { _glyphLineProvider.GlyphMap = value; } }
        public float LetterSpacing { get { return _glyphLineProvider.LetterSpacing; } set { _glyphLineProvider.LetterSpacing = value; } }
        public string Text { get { return _glyphLineProvider.Text; } set { _glyphLineProvider.Text = value; } }

        public SizeF TextBounds { get { return _glyphLineProvider.GetGlyphLine().Bounds; } }
        public GlyphLineProvider GlyphLineProvider { get { return _glyphLineProvider; } }
        public RenderGlyphLineProvider RenderGlyphLineProvider { get { return _renderGlyphLineProvider; } }

        /// <summary>
        /// As many glyphs as one batch of the 2D line renderer holds, across all layers.
        /// </summary>
        private const int MaxGlyphsInOneBatchCount = 65532 / 6;

        /// <summary>
        /// Draws the laid-out line in 3D space: the line's stretch scale acts before the
        /// transform, style sub layers (scaled with the glyphs, as the 2D renderer draws them) go
        /// under the glyphs, all in one colour.
        /// </summary>
        public void Draw(Matrix4D transform, Color color, QuadBatch3D quadBatch)
        {
            ref readonly RenderGlyphLine renderGlyphLine = ref _renderGlyphLineProvider.GetRenderGlyphLine();
            int count = renderGlyphLine.Count;
            // A line with no glyphs returns before any batch is begun.
            if (count <= 0)
                return;

            Matrix4D scaledTransform = transform;
            Vector2D scale = renderGlyphLine.Scale;
            if (!Vector2D.Equals(scale, Vector2D.One))
                Matrix4D.Scale(in transform, scale.X, scale.Y, 1f, out scaledTransform);

            RenderQuad[,] subGlyphs = renderGlyphLine.RenderSubGlyphs;
            int subLayersCount = subGlyphs?.GetLength(0) ?? 0;
            int layersCount = subLayersCount + 1;
            // With two sub layers, 3 layers share 10922, giving 3640 glyphs per layer in each
            // batch.
            int maxGlyphsPerLayerInBatch = MaxGlyphsInOneBatchCount / layersCount;

            int offset = 0;
            while (offset < count)
            {
                // For 8000 glyphs at 3640 per batch, the chunks are 3640, 3640 and 720.
                int chunk = count - offset > maxGlyphsPerLayerInBatch ? maxGlyphsPerLayerInBatch : count - offset;
                quadBatch.BeginBatch(renderGlyphLine.Texture, chunk * layersCount);

                // Sub glyphs are indexed [layer, glyph], so i runs over absolute glyph indices of
                // this chunk, one quad per call.
                for (int layer = 0; layer < subLayersCount; layer++)
                {
                    for (int i = offset; i < offset + chunk; i++)
                        quadBatch.AddQuad(subGlyphs[layer, i], scaledTransform, color);
                }

                // Main glyphs for the chunk are added after all its sub layers, from the same
                // offset.
                quadBatch.AddGlyphs(renderGlyphLine.RenderGlyphs, offset, chunk, scaledTransform, color);
                offset += chunk;
            }
        }
    }
}
