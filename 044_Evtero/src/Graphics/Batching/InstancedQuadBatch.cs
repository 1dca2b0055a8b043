
/*
 * Writes sprites and text glyphs as one instance record per quad into the instanced quad buffer
 * that BatchStateManager selects for the position-transform-color-texture layout. Begin or
 * BeginBatch must run first, since they are the only places the buffer is fetched; BeginBatch and
 * PrepareNextBatch then prepare it for a texture and a quad count. Each Add method reserves
 * records with AllocBuffer and fills them in place through a pointer with position and size,
 * texture offset and size, a transform, an origin and a color. Glyph runs share one position and
 * transform and shift each glyph through its origin instead.
 */
namespace Evtero.Graphics.Batching
{
    /// <summary>
    /// Представляет конвейер отрисовки квадратов, используя инстансинг.
    /// </summary>
    public class InstancedQuadBatch : IQuadBatch
    {
        private readonly BatchStateManager _batcher;

        /// <summary>
        /// Null until Begin or BeginBatch runs; every Add method writes through it without
        /// checking.
        /// </summary>
        private IQuadRenderBuffer _renderBuffer;

        public InstancedQuadBatch(BatchStateManager batcher)
        {
            _batcher = batcher;
        }

        /// <summary>
        /// Going through the manager lets it end another active buffer, or restart this one when
        /// pushed states differ, before any quad is written.
        /// </summary>
        public void Begin()
        {
            _renderBuffer = _batcher.UseQuadInstancedRenderBuffer(VertexLayout.LayoutPosition2DTransformColorTexture.Description.IntType);
        }

        public void BeginBatch(Texture2D texture, int quadCount)
        {
            // Fetched again rather than reused, so that state changes pushed since Begin are
            // applied before the buffer is prepared.
            _renderBuffer = _batcher.UseQuadInstancedRenderBuffer(VertexLayout.LayoutPosition2DTransformColorTexture.Description.IntType);

            _renderBuffer.PrepareBuffer(texture, quadCount);
        }

        /// <summary>
        /// Bypasses the manager, so states pushed since BeginBatch are not applied here; it only
        /// prepares the already selected buffer for another texture and quad count.
        /// </summary>
        public void PrepareNextBatch(Texture2D texture, int quadCount)
        {
            _renderBuffer.PrepareBuffer(texture, quadCount);
        }

        /// <summary>
        /// The corner (X1, Y1) of renderQuad goes into the origin, not the position: with X1 = 3,
        /// Y1 = 5, X2 = 13, Y2 = 25 and origin (0, 0), the record gets size (10, 20) and origin
        /// (-3, -5), while position is stored unchanged.
        /// </summary>
        public unsafe void AddQuad(ref RenderQuad renderQuad, ref Vector2D position,
            ref Vector2D origin, ref Matrix2D transform, ref Color color)
        {
            var vertices = (VertexPosition2DTransformColorTexture*)_renderBuffer.AllocBuffer(1);

            vertices->Position.X = position.X;
            vertices->Position.Y = position.Y;
            vertices->Position.Z = renderQuad.X2 - renderQuad.X1;
            vertices->Position.W = renderQuad.Y2 - renderQuad.Y1;
            vertices->TextureCoordinates.X = renderQuad.U1;
            vertices->TextureCoordinates.Y = renderQuad.V1;
            // Z and W hold the UV extent rather than a second corner; for example, U1 = 0.25 and
            // U2 = 0.5 give 0.25.
            vertices->TextureCoordinates.Z = renderQuad.U2 - renderQuad.U1;
            vertices->TextureCoordinates.W = renderQuad.V2 - renderQuad.V1;
            vertices->Transform = transform;
            vertices->Origin.X = origin.X - renderQuad.X1;
            vertices->Origin.Y = origin.Y - renderQuad.Y1;
            vertices->Color = color;
        }

        /// <summary>
        /// Unlike the RenderQuad overload, destRect already supplies the corner and the size, so
        /// the position comes from the rectangle and the origin is copied unchanged.
        /// </summary>
        public unsafe void AddQuad(ref RectangleF destRect, float u1, float v1, float u2, float v2, 
            ref Vector2D origin, ref Matrix2D transform, ref Color color)
        {
            var vertices = (VertexPosition2DTransformColorTexture*)_renderBuffer.AllocBuffer(1);

            vertices->Position.X = destRect.X;
            vertices->Position.Y = destRect.Y;
            vertices->Position.Z = destRect.Width;
            vertices->Position.W = destRect.Height;
            vertices->TextureCoordinates.X = u1;
            vertices->TextureCoordinates.Y = v1;
            vertices->TextureCoordinates.Z = u2 - u1;
            vertices->TextureCoordinates.W = v2 - v1;
            vertices->Transform = transform;
            vertices->Origin = origin;
            vertices->Color = color;
        }

        public unsafe void AddGlyphs(RenderQuad[] glyphs, int offset, int count, ref Vector2D position, 
            ref Vector2D origin, ref Matrix2D transform, ref Color color)
        {
            // AllocBuffer(count) reserves count contiguous records, and the pointer then steps one
            // record per glyph.
            var vertices = (VertexPosition2DTransformColorTexture*)_renderBuffer.AllocBuffer(count);
            
            // count becomes the end index, so the loop reads glyphs[offset] through glyphs[offset
            // + count - 1]; with offset 2 and count 3 it writes glyphs 2, 3 and 4, and with count
            // 0 it writes nothing.
            count += offset;
            for (; offset < count; offset++)
            {
                // Every glyph gets the same position and transform; only its size, UV rectangle
                // and origin shift differ.
                ref RenderQuad gliph = ref glyphs[offset];
                vertices->Position.X = position.X;
                vertices->Position.Y = position.Y;
                vertices->Position.Z = gliph.X2 - gliph.X1;
                vertices->Position.W = gliph.Y2 - gliph.Y1;
                vertices->TextureCoordinates.X = gliph.U1;
                vertices->TextureCoordinates.Y = gliph.V1;
                vertices->TextureCoordinates.Z = gliph.U2 - gliph.U1;
                vertices->TextureCoordinates.W = gliph.V2 - gliph.V1;
                vertices->Transform = transform;
                vertices->Origin.X = origin.X - gliph.X1;
                vertices->Origin.Y = origin.Y - gliph.Y1;
                vertices->Color = color;

                vertices++;
            }
        }

        /// <summary>
        /// colors is indexed by the glyph index rather than the record index, so it must hold at
        /// least offset + count entries; each entry is combined with the shared tint through
        /// Color.Multiply.
        /// </summary>
        public unsafe void AddGlyphs(RenderQuad[] glyphs, Color[] colors, int offset, int count,
            ref Vector2D position, ref Vector2D origin, ref Matrix2D transform,
            ref Color color)
        {
            var vertices = (VertexPosition2DTransformColorTexture*)_renderBuffer.AllocBuffer(count);

            count += offset;
            for (; offset < count; offset++)
            {
                ref RenderQuad gliph = ref glyphs[offset];
                vertices->Position.X = position.X;
                vertices->Position.Y = position.Y;
                vertices->Position.Z = gliph.X2 - gliph.X1;
                vertices->Position.W = gliph.Y2 - gliph.Y1;
                vertices->TextureCoordinates.X = gliph.U1;
                vertices->TextureCoordinates.Y = gliph.V1;
                vertices->TextureCoordinates.Z = gliph.U2 - gliph.U1;
                vertices->TextureCoordinates.W = gliph.V2 - gliph.V1;
                vertices->Transform = transform;
                vertices->Origin.X = origin.X - gliph.X1;
                vertices->Origin.Y = origin.Y - gliph.Y1;
                Color.Multiply(ref colors[offset], ref color, out vertices->Color);

                vertices++;
            }
        }

        /// <summary>
        /// Reads from row layerIndex of the two-dimensional array, with offset and count selecting
        /// columns in that row.
        /// </summary>
        public unsafe void AddGlyphs(RenderQuad[,] glyphs, int offset, int count,
            ref Vector2D position, ref Vector2D origin, ref Matrix2D transform,
            ref Color color, int layerIndex)
        {
            var vertices = (VertexPosition2DTransformColorTexture*)_renderBuffer.AllocBuffer(count);

            count += offset;
            for (; offset < count; offset++)
            {
                ref RenderQuad gliph = ref glyphs[layerIndex, offset];
                vertices->Position.X = position.X;
                vertices->Position.Y = position.Y;
                vertices->Position.Z = gliph.X2 - gliph.X1;
                vertices->Position.W = gliph.Y2 - gliph.Y1;
                vertices->TextureCoordinates.X = gliph.U1;
                vertices->TextureCoordinates.Y = gliph.V1;
                vertices->TextureCoordinates.Z = gliph.U2 - gliph.U1;
                vertices->TextureCoordinates.W = gliph.V2 - gliph.V1;
                vertices->Transform = transform;
                vertices->Origin.X = origin.X - gliph.X1;
                vertices->Origin.Y = origin.Y - gliph.Y1;
                vertices->Color = color;

                vertices++;
            }
        }

        /// <summary>
        /// Unlike the one-dimensional version, it loops with a separate i and leaves offset
        /// untouched; colors[i] follows the glyph column.
        /// </summary>
        public unsafe void AddGlyphs(RenderQuad[,] glyphs, Color[] colors,
            int offset, int count, ref Vector2D position, ref Vector2D origin, ref Matrix2D transform,
            ref Color color, int layerIndex)
        {
            var vertices = (VertexPosition2DTransformColorTexture*)_renderBuffer.AllocBuffer(count);

            count += offset;
            for (int i = offset; i < count; i++)
            {
                ref RenderQuad gliph = ref glyphs[layerIndex, i];
                vertices->Position.X = position.X;
                vertices->Position.Y = position.Y;
                vertices->Position.Z = gliph.X2 - gliph.X1;
                vertices->Position.W = gliph.Y2 - gliph.Y1;
                vertices->TextureCoordinates.X = gliph.U1;
                vertices->TextureCoordinates.Y = gliph.V1;
                vertices->TextureCoordinates.Z = gliph.U2 - gliph.U1;
                vertices->TextureCoordinates.W = gliph.V2 - gliph.V1;
                vertices->Transform = transform;
                vertices->Origin.X = origin.X - gliph.X1;
                vertices->Origin.Y = origin.Y - gliph.Y1;
                Color.Multiply(ref colors[i], ref color, out vertices->Color);

                vertices++;
            }
        }

        /// <summary>
        /// positions and layerColors are read at layerIndex, so every glyph in the call shares one
        /// layer position and one layer color.
        /// </summary>
        public unsafe void AddGlyphs(RenderQuad[,] glyphs, int offset, int count,
            Vector2D[] positions, ref Vector2D origin, ref Matrix2D transform,
            Color[] layerColors, int layerIndex)
        {
            var vertices = (VertexPosition2DTransformColorTexture*)_renderBuffer.AllocBuffer(count);

            count += offset;
            for (int i = offset; i < count; i++)
            {
                ref RenderQuad gliph = ref glyphs[layerIndex, i];
                vertices->Position.X = positions[layerIndex].X;
                vertices->Position.Y = positions[layerIndex].Y;
                vertices->Position.Z = gliph.X2 - gliph.X1;
                vertices->Position.W = gliph.Y2 - gliph.Y1;
                vertices->TextureCoordinates.X = gliph.U1;
                vertices->TextureCoordinates.Y = gliph.V1;
                vertices->TextureCoordinates.Z = gliph.U2 - gliph.U1;
                vertices->TextureCoordinates.W = gliph.V2 - gliph.V1;
                vertices->Transform = transform;
                vertices->Origin.X = origin.X - gliph.X1;
                vertices->Origin.Y = origin.Y - gliph.Y1;
                vertices->Color = layerColors[layerIndex];

                vertices++;
            }
        }

        /// <summary>
        /// Combines both schemes: each per-glyph color colors[i] is multiplied by the layer's color
        /// from layerColors[layerIndex].
        /// </summary>
        public unsafe void AddGlyphs(RenderQuad[,] glyphs, Color[] colors, int offset, int count,
            Vector2D[] positions, ref Vector2D origin, ref Matrix2D transform,
            Color[] layerColors, int layerIndex)
        {
            var vertices = (VertexPosition2DTransformColorTexture*)_renderBuffer.AllocBuffer(count);

            count += offset;
            for (int i = offset; i < count; i++)
            {
                ref RenderQuad gliph = ref glyphs[layerIndex, i];
                vertices->Position.X = positions[layerIndex].X;
                vertices->Position.Y = positions[layerIndex].Y;
                vertices->Position.Z = gliph.X2 - gliph.X1;
                vertices->Position.W = gliph.Y2 - gliph.Y1;
                vertices->TextureCoordinates.X = gliph.U1;
                vertices->TextureCoordinates.Y = gliph.V1;
                vertices->TextureCoordinates.Z = gliph.U2 - gliph.U1;
                vertices->TextureCoordinates.W = gliph.V2 - gliph.V1;
                vertices->Transform = transform;
                vertices->Origin.X = origin.X - gliph.X1;
                vertices->Origin.Y = origin.Y - gliph.Y1;
                Color.Multiply(ref colors[i], ref layerColors[layerIndex], out vertices->Color);

                vertices++;
            }
        }
    }
}
