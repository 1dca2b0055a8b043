/*
 * Fills a batch render buffer with textured, colored quads placed in 3D by a Matrix4D, writing
 * four vertices per quad. Begin or BeginBatch selects, through the BatchStateManager, the buffer
 * for the 3D position/color/texture layout. Each Add method then reserves space and writes
 * vertices through a pointer. Local corners have no Z, so each vertex is x times the first matrix
 * row, plus y times the second, plus the fourth row's translation. Any Add method or
 * PrepareNextBatch called before Begin or BeginBatch finds a null buffer.
 */
using System.Runtime.CompilerServices;
using Evtero.Graphics.VertexLayout;

namespace Evtero.Graphics.Batching
{
    /// <summary>
    /// Works like QuadBatch but takes no origin and uses a full 4x4 transform. Texture V1 goes with
    /// the Y2 corners and V2 with the Y1 corners, the reverse of QuadBatch's pairing.
    /// </summary>
    public class QuadBatch3D
    {
        private readonly BatchStateManager _batcher;

        // per batch
        private IQuadRenderBuffer _renderBuffer;

        /// <summary>
        /// Only stores the manager; the buffer stays null until Begin or BeginBatch.
        /// </summary>
        public QuadBatch3D(BatchStateManager batcher)
        {
            _batcher = batcher;
        }

        /// <summary>
        ///     Begin
        /// </summary>
        public void Begin()
        {
            // Selects the 3D-layout buffer without calling PrepareBuffer, so no texture or count
            // is set here.
            _renderBuffer = _batcher.UseQuadRenderBuffer(
                LayoutPosition3DColorTexture.Description.IntType);
        }

        /// <summary>
        /// Reselects the buffer, then prepares it for texture with quadCount, which defaults to one
        /// quad.
        /// </summary>
        public void BeginBatch(Texture2D texture, int quadCount = 1)
        {
            _renderBuffer = _batcher.UseQuadRenderBuffer(
                LayoutPosition3DColorTexture.Description.IntType);
            _renderBuffer.PrepareBuffer(texture, quadCount);
        }

        public void PrepareNextBatch(Texture2D texture, int quadCount)
        {
            // Keeps the buffer already selected and prepares it again for a new texture and count.
            _renderBuffer.PrepareBuffer(texture, quadCount);
        }

        /// <summary>
        /// Adds a quad to batch.
        /// </summary>
        public unsafe void AddQuad(RenderQuad renderQuad,
            Matrix4D transform,
            Color color)
        {
            // Corners are used as given. With no origin parameter, any pivot has to be built into
            // transform.
            var x1 = renderQuad.X1;
            var y1 = renderQuad.Y1;
            var x2 = renderQuad.X2;
            var y2 = renderQuad.Y2;
            var u1 = renderQuad.U1;
            var v1 = renderQuad.V1;
            var u2 = renderQuad.U2;
            var v2 = renderQuad.V2;

            // One allocation unit holds the four vertices written below.
            var vertices =
                (VertexPosition3DColorTexture*) _renderBuffer.AllocBuffer(1);

            // Vertex 0 is corner (X1, Y2) with texture (U1, V1). The third matrix row is never
            // read because local Z is zero, so with an identity matrix this vertex is simply (X1,
            // Y2, 0).
            vertices[0].Position.X =
                x1 * transform.M11 + y2 * transform.M21 + transform.M41;
            vertices[0].Position.Y =
                x1 * transform.M12 + y2 * transform.M22 + transform.M42;
            vertices[0].Position.Z =
                x1 * transform.M13 + y2 * transform.M23 + transform.M43;
            vertices[0].TextureCoordinates.X = u1;
            vertices[0].TextureCoordinates.Y = v1;
            vertices[0].Color = color;

            // Vertex 1 is (X1, Y1) with (U1, V2), vertex 2 is (X2, Y1) with (U2, V2), and vertex 3
            // is (X2, Y2) with (U2, V1).
            vertices[1].Position.X =
                x1 * transform.M11 + y1 * transform.M21 + transform.M41;
            vertices[1].Position.Y =
                x1 * transform.M12 + y1 * transform.M22 + transform.M42;
            vertices[1].Position.Z =
                x1 * transform.M13 + y1 * transform.M23 + transform.M43;
            vertices[1].TextureCoordinates.X = u1;
            vertices[1].TextureCoordinates.Y = v2;
            vertices[1].Color = color;

            vertices[2].Position.X =
                x2 * transform.M11 + y1 * transform.M21 + transform.M41;
            vertices[2].Position.Y =
                x2 * transform.M12 + y1 * transform.M22 + transform.M42;
            vertices[2].Position.Z =
                x2 * transform.M13 + y1 * transform.M23 + transform.M43;
            vertices[2].TextureCoordinates.X = u2;
            vertices[2].TextureCoordinates.Y = v2;
            vertices[2].Color = color;

            vertices[3].Position.X =
                x2 * transform.M11 + y2 * transform.M21 + transform.M41;
            vertices[3].Position.Y =
                x2 * transform.M12 + y2 * transform.M22 + transform.M42;
            vertices[3].Position.Z =
                x2 * transform.M13 + y2 * transform.M23 + transform.M43;
            vertices[3].TextureCoordinates.X = u2;
            vertices[3].TextureCoordinates.Y = v1;
            vertices[3].Color = color;
        }

        /// <summary>
        /// Adds an array of glyphs to batch.
        /// </summary>
        public unsafe void AddGlyphs(RenderQuad[] glyphs,
            int offset,
            int count,
            Matrix4D transform,
            Color color)
        {
            // Reserves count allocation units of four vertices each. count is then turned into the
            // exclusive end index, so offset 2 and count 3 write glyphs 2, 3 and 4.
            var vertices = (VertexPosition3DColorTexture*) _renderBuffer.AllocBuffer(
                count);

            count = offset + count;
            while (offset < count)
            {   
                // Same corner math and texture pairing as AddQuad, repeated per glyph with one
                // transform and one color shared by all glyphs.
                ref var glyph = ref glyphs[offset];
                var x1 = glyph.X1;
                var y1 = glyph.Y1;
                var x2 = glyph.X2;
                var y2 = glyph.Y2;
                var u1 = glyph.U1;
                var v1 = glyph.V1;
                var u2 = glyph.U2;
                var v2 = glyph.V2;

                vertices[0].Position.X = x1 * transform.M11 + y2 * transform.M21 +
                                         transform.M41;
                vertices[0].Position.Y =
                    x1 * transform.M12 + y2 * transform.M22 + transform.M42;
                vertices[0].Position.Z =
                    x1 * transform.M13 + y2 * transform.M23 + transform.M43;
                vertices[0].TextureCoordinates.X = u1;
                vertices[0].TextureCoordinates.Y = v1;
                vertices[0].Color = color;

                vertices[1].Position.X =
                    x1 * transform.M11 + y1 * transform.M21 + transform.M41;
                vertices[1].Position.Y =
                    x1 * transform.M12 + y1 * transform.M22 + transform.M42;
                vertices[1].Position.Z =
                    x1 * transform.M13 + y1 * transform.M23 + transform.M43;
                vertices[1].TextureCoordinates.X = u1;
                vertices[1].TextureCoordinates.Y = v2;
                vertices[1].Color = color;

                vertices[2].Position.X =
                    x2 * transform.M11 + y1 * transform.M21 + transform.M41;
                vertices[2].Position.Y =
                    x2 * transform.M12 + y1 * transform.M22 + transform.M42;
                vertices[2].Position.Z =
                    x2 * transform.M13 + y1 * transform.M23 + transform.M43;
                vertices[2].TextureCoordinates.X = u2;
                vertices[2].TextureCoordinates.Y = v2;
                vertices[2].Color = color;

                vertices[3].Position.X =
                    x2 * transform.M11 + y2 * transform.M21 + transform.M41;
                vertices[3].Position.Y =
                    x2 * transform.M12 + y2 * transform.M22 + transform.M42;
                vertices[3].Position.Z =
                    x2 * transform.M13 + y2 * transform.M23 + transform.M43;
                vertices[3].TextureCoordinates.X = u2;
                vertices[3].TextureCoordinates.Y = v1;
                vertices[3].Color = color;

                offset += 1;
                // Moves on to the next glyph and the next four-vertex slot.
                vertices += 4;
            }
        }

        /// <summary>
        /// Add a Texture to batch.
        /// </summary>
        public unsafe void AddTexture(Texture2D texture,
            Rectangle srcRect,
            Matrix4D transform,
            Color color)
        {
            // Scales the pixel source rectangle by the texture's inverse size to get texture
            // coordinates. With srcRect.X 64, Width 32 and an InverseWidth of 1/256, U runs from
            // 0.25 to 0.375.
            var srcU1 = srcRect.X * texture.InverseWidth;
            var srcV1 = srcRect.Y * texture.InverseHeight;
            var srcU2 = (srcRect.X + srcRect.Width) * texture.InverseWidth;
            var srcV2 = (srcRect.Y + srcRect.Height) * texture.InverseHeight;

            // The local quad spans 0 to the source rectangle's pixel size, so one source pixel is
            // one unit before the transform, and transform's translation places corner (0, 0).
            float x1 = 0;
            float y1 = 0;
            float x2 = srcRect.Width;
            float y2 = srcRect.Height;

            // One allocation unit holds the four vertices below.
            var vertices =
                (VertexPosition3DColorTexture*) _renderBuffer.AllocBuffer(1);

            vertices[0].Position.X =
                x1 * transform.M11 + y2 * transform.M21 + transform.M41;
            vertices[0].Position.Y =
                x1 * transform.M12 + y2 * transform.M22 + transform.M42;
            vertices[0].Position.Z =
                x1 * transform.M13 + y2 * transform.M23 + transform.M43;
            // Uses the same corner order and V pairing as AddQuad: srcV1 goes with the Y2 corners
            // and srcV2 with the Y1 corners.
            vertices[0].TextureCoordinates.X = srcU1;
            vertices[0].TextureCoordinates.Y = srcV1;
            vertices[0].Color = color;

            vertices[1].Position.X =
                x1 * transform.M11 + y1 * transform.M21 + transform.M41;
            vertices[1].Position.Y =
                x1 * transform.M12 + y1 * transform.M22 + transform.M42;
            vertices[1].Position.Z =
                x1 * transform.M13 + y1 * transform.M23 + transform.M43;
            vertices[1].TextureCoordinates.X = srcU1;
            vertices[1].TextureCoordinates.Y = srcV2;
            vertices[1].Color = color;

            vertices[2].Position.X =
                x2 * transform.M11 + y1 * transform.M21 + transform.M41;
            vertices[2].Position.Y =
                x2 * transform.M12 + y1 * transform.M22 + transform.M42;
            vertices[2].Position.Z =
                x2 * transform.M13 + y1 * transform.M23 + transform.M43;
            vertices[2].TextureCoordinates.X = srcU2;
            vertices[2].TextureCoordinates.Y = srcV2;
            vertices[2].Color = color;

            vertices[3].Position.X =
                x2 * transform.M11 + y2 * transform.M21 + transform.M41;
            vertices[3].Position.Y =
                x2 * transform.M12 + y2 * transform.M22 + transform.M42;
            vertices[3].Position.Z =
                x2 * transform.M13 + y2 * transform.M23 + transform.M43;
            // The last corner, (width, height), takes srcU2 and srcV1.
            vertices[3].TextureCoordinates.X = srcU2;
            vertices[3].TextureCoordinates.Y = srcV1;
            vertices[3].Color = color;
        }
    }
}
