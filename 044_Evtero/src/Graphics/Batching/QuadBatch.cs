/*
 * Fills a batch render buffer with 2D textured, colored quads, writing four vertices per quad.
 * Each instance keeps a BatchStateManager. Begin or BeginBatch takes from it the quad render
 * buffer for the 2D position/color/texture layout. Every Add method then asks that buffer for
 * space and writes vertices straight through a pointer. Quad corners are offset by origin, mapped
 * through the A, B, C and D terms of a Matrix2D, and moved by a position. Begin or BeginBatch must
 * run before any Add method or PrepareNextBatch, because until then the buffer field is null.
 */
using System.Runtime.CompilerServices;
using Evtero.Graphics.VertexLayout;

namespace Evtero.Graphics.Batching
{
    /// <inheritdoc cref="IQuadBatch" />
    /// <summary>
    ///     A vertex batch for a 2D rectangular quad.
    /// </summary>
    public class QuadBatch : IQuadBatch

    {
        /// <summary>
        /// Set once by the constructor and asked for a render buffer each time a batch begins.
        /// </summary>
        private readonly BatchStateManager _batcher;

        // per batch
        private IQuadRenderBuffer _renderBuffer;

        /// <summary>
        /// Only stores the manager; no buffer is selected until Begin or BeginBatch runs.
        /// </summary>
        public QuadBatch(BatchStateManager batcher)
        {
            _batcher = batcher;
        }


        /// <inheritdoc />
        /// <summary>
        ///     Begin
        /// </summary>
        public void Begin()
        {
            // Only selects the buffer for this vertex layout. Unlike BeginBatch it does not call
            // PrepareBuffer, so no texture or quad count is given here.
            _renderBuffer = _batcher.UseQuadRenderBuffer(
                LayoutPosition2DColorTexture.Description.IntType);
        }

        /// <inheritdoc />
        public void BeginBatch(Texture2D texture, int quadCount)
        {
            // Selects the buffer again on every call, so a buffer chosen by an earlier Begin is
            // replaced before PrepareBuffer receives the texture and quad count.
            _renderBuffer = _batcher.UseQuadRenderBuffer(
                LayoutPosition2DColorTexture.Description.IntType);
            _renderBuffer.PrepareBuffer(texture, quadCount);
        }

        /// <inheritdoc />
        public void PrepareNextBatch(Texture2D texture, int quadCount)
        {
            // Reuses whichever buffer the last Begin or BeginBatch selected. If neither has run,
            // the field is still null and this call throws.
            _renderBuffer.PrepareBuffer(texture, quadCount);
        }

        /// <summary>
        ///     Adds an array of glyphs to batch.
        /// </summary>
        public unsafe void AddGlyphs(RenderQuad[] glyphs,
            int offset,
            int count,
            ref Vector2D position,
            ref Vector2D origin,
            ref Matrix2D transform,
            ref Color color)
        {
            // Space is requested for count quads. The loop writes four vertices per glyph into it
            // and moves the pointer on by four each time, so it relies on each requested unit
            // holding four vertices.
            var vertices = (VertexPosition2DColorTexture*) _renderBuffer.AllocBuffer(
                count);

            // count becomes the exclusive end index. With offset 3 and count 2, glyphs 3 and 4 are
            // written; a count of zero writes nothing.
            count = offset + count;
            while (offset < count)
            {
                ref var glyph = ref glyphs[offset];
                // Corners are made relative to origin before the transform. The glyph point equal
                // to origin therefore lands exactly on position, and scale or rotation in the
                // transform turns around it.
                var x1 = -origin.X + glyph.X1;
                var y1 = -origin.Y + glyph.Y1;
                var x2 = -origin.X + glyph.X2;
                var y2 = -origin.Y + glyph.Y2;
                var u1 = glyph.U1;
                var v1 = glyph.V1;
                var u2 = glyph.U2;
                var v2 = glyph.V2;

                // The transform is split into partial terms. The first four hold A or C times an X
                // corner plus position; the last four hold B or D times a Y corner. Each vertex
                // adds one X term to one Y term, giving position + (A*x + B*y, C*x + D*y) for that
                // corner.
                var tlX = position.X + transform.A * x1;
                var trX = position.X + transform.A * x2;
                var tlY = position.Y + transform.C * x1;
                var trY = position.Y + transform.C * x2;
                var triX = transform.B * y1;
                var brX = transform.B * y2;
                var triY = transform.D * y1;
                var brY = transform.D * y2;

                // Vertex 0 is corner (X1, Y2) with texture (U1, V2). With an identity transform,
                // origin (8, 8), glyph corners from 0 to 16 and position (100, 50), x1 is -8 and
                // y2 is 8, so this vertex lands at (92, 58).
                vertices[0].Position.X = tlX + brX;
                vertices[0].Position.Y = tlY + brY;
                vertices[0].TextureCoordinates.X = u1;
                vertices[0].TextureCoordinates.Y = v2;
                vertices[0].Color = color;

                // Vertex 1 is corner (X1, Y1) with texture (U1, V1). The four vertices go round
                // the quad as (X1,Y2), (X1,Y1), (X2,Y1), (X2,Y2), each with the matching U and V.
                vertices[1].Position.X = tlX + triX;
                vertices[1].Position.Y = tlY + triY;
                vertices[1].TextureCoordinates.X = u1;
                vertices[1].TextureCoordinates.Y = v1;
                vertices[1].Color = color;

                // Vertex 2 is corner (X2, Y1) with texture (U2, V1).
                vertices[2].Position.X = trX + triX;
                vertices[2].Position.Y = trY + triY;
                vertices[2].TextureCoordinates.X = u2;
                vertices[2].TextureCoordinates.Y = v1;
                vertices[2].Color = color;

                // Vertex 3 is corner (X2, Y2) with texture (U2, V2), closing the quad opposite
                // vertex 1.
                vertices[3].Position.X = trX + brX;
                vertices[3].Position.Y = trY + brY;
                vertices[3].TextureCoordinates.X = u2;
                vertices[3].TextureCoordinates.Y = v2;
                vertices[3].Color = color;
                // Moves on to the next glyph and to the next four-vertex slot in the buffer.
                offset += 1;
                vertices += 4;
            }
        }

        /// <summary>
        ///     Adds a colored array of glyphs to batch.
        /// </summary>
        public unsafe void AddGlyphs(RenderQuad[] glyphs,
            Color[] colors,
            int offset,
            int count,
            ref Vector2D position,
            ref Vector2D origin,
            ref Matrix2D transform,
            ref Color color)
        {
            var vertices = (VertexPosition2DColorTexture*) _renderBuffer.AllocBuffer(
                count);

            // End index works as in the uncolored overload. colors is read at the same index as
            // glyphs, so it must cover offset through offset + count - 1.
            count = offset + count;
            // Its initial value is never used: Color.Multiply overwrites it at the start of every
            // iteration.
            var tmpColor = new Color();
            while (offset < count)
            {
                // Each glyph's own color is combined with the shared color, and the result goes to
                // all four of that glyph's vertices.
                Color.Multiply(ref colors[offset], ref color, out tmpColor);

                ref var glyph = ref glyphs[offset];
                var x1 = -origin.X + glyph.X1;
                var y1 = -origin.Y + glyph.Y1;
                var x2 = -origin.X + glyph.X2;
                var y2 = -origin.Y + glyph.Y2;
                var u1 = glyph.U1;
                var v1 = glyph.V1;
                var u2 = glyph.U2;
                var v2 = glyph.V2;

                // Same split transform as the uncolored overload, giving position + (A*x + B*y,
                // C*x + D*y) for each corner.
                var tlX = position.X + transform.A * x1;
                var trX = position.X + transform.A * x2;
                var tlY = position.Y + transform.C * x1;
                var trY = position.Y + transform.C * x2;
                var triX = transform.B * y1;
                var brX = transform.B * y2;
                var triY = transform.D * y1;
                var brY = transform.D * y2;

                vertices[0].Position.X = tlX + brX;
                vertices[0].Position.Y = tlY + brY;
                vertices[0].TextureCoordinates.X = u1;
                vertices[0].TextureCoordinates.Y = v2;
                vertices[0].Color = tmpColor;

                vertices[1].Position.X = tlX + triX;
                vertices[1].Position.Y = tlY + triY;
                vertices[1].TextureCoordinates.X = u1;
                vertices[1].TextureCoordinates.Y = v1;
                vertices[1].Color = tmpColor;

                vertices[2].Position.X = trX + triX;
                vertices[2].Position.Y = trY + triY;
                vertices[2].TextureCoordinates.X = u2;
                vertices[2].TextureCoordinates.Y = v1;
                vertices[2].Color = tmpColor;

                vertices[3].Position.X = trX + brX;
                vertices[3].Position.Y = trY + brY;
                vertices[3].TextureCoordinates.X = u2;
                vertices[3].TextureCoordinates.Y = v2;
                vertices[3].Color = tmpColor;
                offset += 1;
                // Advances to the next glyph and the next four-vertex slot.
                vertices += 4;
            }
        }

        /// <summary>
        /// Same as the one-dimensional overload, except that glyphs are read from one row of a
        /// two-dimensional array chosen by layerIndex.
        /// </summary>
        public unsafe void AddGlyphs(RenderQuad[,] glyphs,
            int offset,
            int count,
            ref Vector2D position,
            ref Vector2D origin,
            ref Matrix2D transform,
            ref Color color,
            int layerIndex)
        {
            var vertices = (VertexPosition2DColorTexture*) _renderBuffer.AllocBuffer(
                count);

            count = offset + count;
            while (offset < count)
            {
                // The first index is the layer and the second is the glyph, so offset and count
                // walk along a single layer. layerIndex must lie within the first dimension.
                ref var glyph = ref glyphs[layerIndex, offset];
                var x1 = -origin.X + glyph.X1;
                var y1 = -origin.Y + glyph.Y1;
                var x2 = -origin.X + glyph.X2;
                var y2 = -origin.Y + glyph.Y2;
                var u1 = glyph.U1;
                var v1 = glyph.V1;
                var u2 = glyph.U2;
                var v2 = glyph.V2;

                var tlX = position.X + transform.A * x1;
                var trX = position.X + transform.A * x2;
                var tlY = position.Y + transform.C * x1;
                var trY = position.Y + transform.C * x2;
                var triX = transform.B * y1;
                var brX = transform.B * y2;
                var triY = transform.D * y1;
                var brY = transform.D * y2;

                vertices[0].Position.X = tlX + brX;
                vertices[0].Position.Y = tlY + brY;
                vertices[0].TextureCoordinates.X = u1;
                vertices[0].TextureCoordinates.Y = v2;
                vertices[0].Color = color;

                vertices[1].Position.X = tlX + triX;
                vertices[1].Position.Y = tlY + triY;
                vertices[1].TextureCoordinates.X = u1;
                vertices[1].TextureCoordinates.Y = v1;
                vertices[1].Color = color;

                vertices[2].Position.X = trX + triX;
                vertices[2].Position.Y = trY + triY;
                vertices[2].TextureCoordinates.X = u2;
                vertices[2].TextureCoordinates.Y = v1;
                vertices[2].Color = color;

                vertices[3].Position.X = trX + brX;
                vertices[3].Position.Y = trY + brY;
                vertices[3].TextureCoordinates.X = u2;
                vertices[3].TextureCoordinates.Y = v2;
                vertices[3].Color = color;
                offset += 1;
                // Advances to the next glyph within the same layer and to the next four-vertex
                // slot.
                vertices += 4;
            }
        }

        /// <summary>
        /// Layered version with a color per glyph. colors is indexed by the glyph's place within
        /// the layer, not by the layer.
        /// </summary>
        public unsafe void AddGlyphs(RenderQuad[,] glyphs,
            Color[] colors,
            int offset,
            int count,
            ref Vector2D position,
            ref Vector2D origin,
            ref Matrix2D transform,
            ref Color color,
            int layerIndex)
        {
            var vertices = (VertexPosition2DColorTexture*) _renderBuffer.AllocBuffer(
                count);

            count = offset + count;
            var tmpColor = new Color();

            while (offset < count)
            {
                // colors[offset] does not depend on layerIndex, so the same entry colors glyph
                // offset whichever layer is being drawn.
                Color.Multiply(ref colors[offset], ref color, out tmpColor);
                ref var glyph = ref glyphs[layerIndex, offset];
                var x1 = -origin.X + glyph.X1;
                var y1 = -origin.Y + glyph.Y1;
                var x2 = -origin.X + glyph.X2;
                var y2 = -origin.Y + glyph.Y2;
                var u1 = glyph.U1;
                var v1 = glyph.V1;
                var u2 = glyph.U2;
                var v2 = glyph.V2;

                var tlX = position.X + transform.A * x1;
                var trX = position.X + transform.A * x2;
                var tlY = position.Y + transform.C * x1;
                var trY = position.Y + transform.C * x2;
                var triX = transform.B * y1;
                var brX = transform.B * y2;
                var triY = transform.D * y1;
                var brY = transform.D * y2;

                vertices[0].Position.X = tlX + brX;
                vertices[0].Position.Y = tlY + brY;
                vertices[0].TextureCoordinates.X = u1;
                vertices[0].TextureCoordinates.Y = v2;
                vertices[0].Color = tmpColor;

                vertices[1].Position.X = tlX + triX;
                vertices[1].Position.Y = tlY + triY;
                vertices[1].TextureCoordinates.X = u1;
                vertices[1].TextureCoordinates.Y = v1;
                vertices[1].Color = tmpColor;

                vertices[2].Position.X = trX + triX;
                vertices[2].Position.Y = trY + triY;
                vertices[2].TextureCoordinates.X = u2;
                vertices[2].TextureCoordinates.Y = v1;
                vertices[2].Color = tmpColor;

                vertices[3].Position.X = trX + brX;
                vertices[3].Position.Y = trY + brY;
                vertices[3].TextureCoordinates.X = u2;
                vertices[3].TextureCoordinates.Y = v2;
                vertices[3].Color = tmpColor;
                offset += 1;
                // Advances within the layer and to the next four-vertex slot.
                vertices += 4;
            }
        }

        /// <summary>
        /// Layered overload in which each layer has its own position and color; both positions and
        /// layerColors are indexed by layerIndex.
        /// </summary>
        public unsafe void AddGlyphs(RenderQuad[,] glyphs,
            int offset,
            int count,
            Vector2D[] positions,
            ref Vector2D origin,
            ref Matrix2D transform,
            Color[] layerColors,
            int layerIndex)
        {
            var vertices = (VertexPosition2DColorTexture*) _renderBuffer.AllocBuffer(
                count);

            count = offset + count;
            while (offset < count)
            {
                ref var glyph = ref glyphs[layerIndex, offset];
                var x1 = -origin.X + glyph.X1;
                var y1 = -origin.Y + glyph.Y1;
                var x2 = -origin.X + glyph.X2;
                var y2 = -origin.Y + glyph.Y2;
                var u1 = glyph.U1;
                var v1 = glyph.V1;
                var u2 = glyph.U2;
                var v2 = glyph.V2;

                // The layer's entry in positions takes the place of the single position used by
                // the other overloads, while origin and transform stay shared across layers.
                var tlX = positions[layerIndex].X + transform.A * x1;
                var trX = positions[layerIndex].X + transform.A * x2;
                var tlY = positions[layerIndex].Y + transform.C * x1;
                var trY = positions[layerIndex].Y + transform.C * x2;
                var triX = transform.B * y1;
                var brX = transform.B * y2;
                var triY = transform.D * y1;
                var brY = transform.D * y2;

                vertices[0].Position.X = tlX + brX;
                vertices[0].Position.Y = tlY + brY;
                vertices[0].TextureCoordinates.X = u1;
                vertices[0].TextureCoordinates.Y = v2;
                // All four vertices take the layer's color unchanged; no other color is combined
                // in.
                vertices[0].Color = layerColors[layerIndex];

                vertices[1].Position.X = tlX + triX;
                vertices[1].Position.Y = tlY + triY;
                vertices[1].TextureCoordinates.X = u1;
                vertices[1].TextureCoordinates.Y = v1;
                vertices[1].Color = layerColors[layerIndex];

                vertices[2].Position.X = trX + triX;
                vertices[2].Position.Y = trY + triY;
                vertices[2].TextureCoordinates.X = u2;
                vertices[2].TextureCoordinates.Y = v1;
                vertices[2].Color = layerColors[layerIndex];

                vertices[3].Position.X = trX + brX;
                vertices[3].Position.Y = trY + brY;
                vertices[3].TextureCoordinates.X = u2;
                vertices[3].TextureCoordinates.Y = v2;
                vertices[3].Color = layerColors[layerIndex];
                offset += 1;
                vertices += 4;
            }
        }

        /// <summary>
        ///     Adds a colored array of glyphs to batch.
        /// </summary>
        public unsafe void AddGlyphs(RenderQuad[,] glyphs,
            Color[] colors,
            int offset,
            int count,
            Vector2D[] positions,
            ref Vector2D origin,
            ref Matrix2D transform,
            Color[] layerColors,
            int layerIndex)
        {
            var vertices = (VertexPosition2DColorTexture*) _renderBuffer.AllocBuffer(
                count);

            // End index as in the other overloads; colors must cover the same glyph range within
            // the layer.
            count = offset + count;
            var tmpColor = new Color();
            while (offset < count)
            {
                // Combines the per-glyph color with the layer's color rather than with a shared
                // color, since this overload takes no single color parameter.
                Color.Multiply(ref colors[offset], ref layerColors[layerIndex],
                    out tmpColor);
                ref var glyph = ref glyphs[layerIndex, offset];
                var x1 = -origin.X + glyph.X1;
                var y1 = -origin.Y + glyph.Y1;
                var x2 = -origin.X + glyph.X2;
                var y2 = -origin.Y + glyph.Y2;
                var u1 = glyph.U1;
                var v1 = glyph.V1;
                var u2 = glyph.U2;
                var v2 = glyph.V2;

                // Position comes from the layer's entry, as in the uncolored per-layer overload.
                var tlX = positions[layerIndex].X + transform.A * x1;
                var trX = positions[layerIndex].X + transform.A * x2;
                var tlY = positions[layerIndex].Y + transform.C * x1;
                var trY = positions[layerIndex].Y + transform.C * x2;
                var triX = transform.B * y1;
                var brX = transform.B * y2;
                var triY = transform.D * y1;
                var brY = transform.D * y2;

                vertices[0].Position.X = tlX + brX;
                vertices[0].Position.Y = tlY + brY;
                vertices[0].TextureCoordinates.X = u1;
                vertices[0].TextureCoordinates.Y = v2;
                vertices[0].Color = tmpColor;

                vertices[1].Position.X = tlX + triX;
                vertices[1].Position.Y = tlY + triY;
                vertices[1].TextureCoordinates.X = u1;
                vertices[1].TextureCoordinates.Y = v1;
                vertices[1].Color = tmpColor;

                vertices[2].Position.X = trX + triX;
                vertices[2].Position.Y = trY + triY;
                vertices[2].TextureCoordinates.X = u2;
                vertices[2].TextureCoordinates.Y = v1;
                vertices[2].Color = tmpColor;

                vertices[3].Position.X = trX + brX;
                vertices[3].Position.Y = trY + brY;
                vertices[3].TextureCoordinates.X = u2;
                vertices[3].TextureCoordinates.Y = v2;
                vertices[3].Color = tmpColor;
                offset += 1;
                // Advances to the next glyph and the next four-vertex slot.
                vertices += 4;
            }
        }

        /// <summary>
        ///     Adds a quad to batch using the RenderQuad structure (this allows spritesheets etc...)
        /// </summary>
        public unsafe void AddQuad(
            ref RenderQuad renderQuad,
            ref Vector2D position,
            ref Vector2D origin,
            ref Matrix2D transform,
            ref Color color)
        {
            // Reserves one allocation unit, which the code below fills as four vertices.
            var vertices = (VertexPosition2DColorTexture*) _renderBuffer.AllocBuffer(
                1);
            // Uses the same corner math as AddGlyphs on a single RenderQuad, so a cell's corners
            // and texture coordinates are taken straight from the struct.
            var x1 = renderQuad.X1 - origin.X;
            var y1 = renderQuad.Y1 - origin.Y;
            var x2 = renderQuad.X2 - origin.X;
            var y2 = renderQuad.Y2 - origin.Y;
            var u1 = renderQuad.U1;
            var v1 = renderQuad.V1;
            var u2 = renderQuad.U2;
            var v2 = renderQuad.V2;

            var tlX = position.X + transform.A * x1;
            var trX = position.X + transform.A * x2;
            var tlY = position.Y + transform.C * x1;
            var trY = position.Y + transform.C * x2;
            var triX = transform.B * y1;
            var brX = transform.B * y2;
            var triY = transform.D * y1;
            var brY = transform.D * y2;

            // Vertices follow the same corner and texture order as AddGlyphs: (X1,Y2), (X1,Y1),
            // (X2,Y1), (X2,Y2).
            vertices[0].Position.X = tlX + brX;
            vertices[0].Position.Y = tlY + brY;
            vertices[0].TextureCoordinates.X = u1;
            vertices[0].TextureCoordinates.Y = v2;
            vertices[0].Color = color;

            vertices[1].Position.X = tlX + triX;
            vertices[1].Position.Y = tlY + triY;
            vertices[1].TextureCoordinates.X = u1;
            vertices[1].TextureCoordinates.Y = v1;
            vertices[1].Color = color;

            vertices[2].Position.X = trX + triX;
            vertices[2].Position.Y = trY + triY;
            vertices[2].TextureCoordinates.X = u2;
            vertices[2].TextureCoordinates.Y = v1;
            vertices[2].Color = color;

            // The last corner, (X2, Y2), pairs with texture (U2, V2).
            vertices[3].Position.X = trX + brX;
            vertices[3].Position.Y = trY + brY;
            vertices[3].TextureCoordinates.X = u2;
            vertices[3].TextureCoordinates.Y = v2;
            vertices[3].Color = color;
        }

        /// <summary>
        ///     Adds a 2D quad to batch using a direct definition of its internal properties
        /// </summary>
        public unsafe void AddQuad(
            ref RectangleF destRect,
            float u1,
            float v1,
            float u2,
            float v2,
            ref Vector2D origin,
            ref Matrix2D transform,
            ref Color color)
        {
            // Reserves one quad, whose local corners run from 0 to destRect's width and height.
            var vertices = (VertexPosition2DColorTexture*) _renderBuffer.AllocBuffer(
                1);
            // The local corners start at zero, so origin is measured from the rectangle's own X, Y
            // corner in unscaled units.
            var x1 = -origin.X;
            var y1 = -origin.Y;
            var x2 = -origin.X + destRect.Width;
            var y2 = -origin.Y + destRect.Height;

            // destRect.X and Y act as the position. With an identity transform, origin (0, 0) and
            // destRect (10, 20, 32, 16), y2 is 16, so vertex 0 lands at (10, 36) with texture (u1,
            // v2).
            var tlX = destRect.X + transform.A * x1;
            var trX = destRect.X + transform.A * x2;
            var tlY = destRect.Y + transform.C * x1;
            var trY = destRect.Y + transform.C * x2;
            var triX = transform.B * y1;
            var brX = transform.B * y2;
            var triY = transform.D * y1;
            var brY = transform.D * y2;

            vertices[0].Position.X = tlX + brX;
            vertices[0].Position.Y = tlY + brY;
            vertices[0].TextureCoordinates.X = u1;
            vertices[0].TextureCoordinates.Y = v2;
            vertices[0].Color = color;

            vertices[1].Position.X = tlX + triX;
            vertices[1].Position.Y = tlY + triY;
            vertices[1].TextureCoordinates.X = u1;
            vertices[1].TextureCoordinates.Y = v1;
            vertices[1].Color = color;

            vertices[2].Position.X = trX + triX;
            vertices[2].Position.Y = trY + triY;
            vertices[2].TextureCoordinates.X = u2;
            vertices[2].TextureCoordinates.Y = v1;
            vertices[2].Color = color;

            // Far corner, (width, height) from origin, pairs with texture (u2, v2).
            vertices[3].Position.X = trX + brX;
            vertices[3].Position.Y = trY + brY;
            vertices[3].TextureCoordinates.X = u2;
            vertices[3].TextureCoordinates.Y = v2;
            vertices[3].Color = color;
        }

        /// <summary>
        ///     Adds an array of 2D quads in format of {position2d, color, texture2d} per vertex to batch
        /// </summary>
        public unsafe void AddQuads(
            VertexPosition2DColorTexture[] vertices,
            int quadsCount,
            ref Vector2D dest,
            ref Vector2D origin,
            ref Matrix2D transform,
            ref Color color)
        {
            // Reserves quadsCount allocation units and fills each with four vertices. The source
            // array must hold at least 4 * quadsCount entries, read in order.
            var verts =
                (VertexPosition2DColorTexture*) _renderBuffer.AllocBuffer(quadsCount);

            // Destination is copied to locals once, outside the loop.
            var destX = dest.X;
            var destY = dest.Y;

            // i walks the source vertices four per quad, while v only counts quads.
            var i = 0;
            for (var v = 0; v < quadsCount; v++)
            {
                ref var tmpVert = ref vertices[i++];

                // Each source vertex is shifted by origin, mapped through the transform and offset
                // by dest: dest + (A*x + B*y, C*x + D*y). Unlike AddGlyphs, vertex order and
                // texture coordinates are kept exactly as given in the source.
                var x1 = tmpVert.Position.X - origin.X;
                var y1 = tmpVert.Position.Y - origin.Y;

                verts[0].Position.X = destX + (transform.A * x1 + transform.B * y1);
                verts[0].Position.Y = destY + (transform.C * x1 + transform.D * y1);
                // Output color is the shared color combined with the source vertex's own color
                // through Color.Multiply.
                Color.Multiply(ref color, ref tmpVert.Color, out verts[0].Color);
                verts[0].TextureCoordinates = tmpVert.TextureCoordinates;


                ref var tmpVert2 = ref vertices[i++];

                x1 = tmpVert2.Position.X - origin.X;
                y1 = tmpVert2.Position.Y - origin.Y;

                verts[1].Position.X = destX + (transform.A * x1 + transform.B * y1);
                verts[1].Position.Y = destY + (transform.C * x1 + transform.D * y1);
                Color.Multiply(ref color, ref tmpVert2.Color, out verts[1].Color);
                verts[1].TextureCoordinates = tmpVert2.TextureCoordinates;

                ref var tmpVert3 = ref vertices[i++];

                x1 = tmpVert3.Position.X - origin.X;
                y1 = tmpVert3.Position.Y - origin.Y;

                verts[2].Position.X = destX + (transform.A * x1 + transform.B * y1);
                verts[2].Position.Y = destY + (transform.C * x1 + transform.D * y1);
                Color.Multiply(ref color, ref tmpVert3.Color, out verts[2].Color);
                verts[2].TextureCoordinates = tmpVert3.TextureCoordinates;

                ref var tmpVert4 = ref vertices[i++];

                x1 = tmpVert4.Position.X - origin.X;
                y1 = tmpVert4.Position.Y - origin.Y;

                verts[3].Position.X = destX + (transform.A * x1 + transform.B * y1);
                verts[3].Position.Y = destY + (transform.C * x1 + transform.D * y1);
                Color.Multiply(ref color, ref tmpVert4.Color, out verts[3].Color);
                verts[3].TextureCoordinates = tmpVert4.TextureCoordinates;

                // Only the output pointer moves here; i has already advanced by four within the
                // iteration.
                verts += 4;
            }
        }

        /// <summary>
        ///     Adds an array of 2D quads in format of {position2d, texture2d} per vertex to batch
        /// </summary>
        public unsafe void AddQuads(
            VertexPosition2DTexture[] vertices,
            int quadsCount,
            ref Vector2D dest,
            ref Vector2D origin,
            ref Matrix2D transform,
            ref Color color)
        {
            // Same layout as the colored overload, but the source vertices carry no color, so
            // every output vertex gets the shared color unchanged.
            var verts = (VertexPosition2DColorTexture*) _renderBuffer.AllocBuffer(
                quadsCount);

            var destX = dest.X;
            var destY = dest.Y;

            var i = 0;
            for (var v = 0; v < quadsCount; v++)
            {
                ref var tmpVert = ref vertices[i++];

                var x1 = tmpVert.Position.X - origin.X;
                var y1 = tmpVert.Position.Y - origin.Y;

                // Same per-vertex transform as the colored AddQuads: dest + (A*x + B*y, C*x + D*y)
                // after subtracting origin.
                verts[0].Position.X = destX + (transform.A * x1 + transform.B * y1);
                verts[0].Position.Y = destY + (transform.C * x1 + transform.D * y1);
                verts[0].Color = color;
                verts[0].TextureCoordinates = tmpVert.TextureCoordinates;

                ref var tmpVert2 = ref vertices[i++];

                x1 = tmpVert2.Position.X - origin.X;
                y1 = tmpVert2.Position.Y - origin.Y;

                verts[1].Position.X = destX + (transform.A * x1 + transform.B * y1);
                verts[1].Position.Y = destY + (transform.C * x1 + transform.D * y1);
                verts[1].Color = color;
                verts[1].TextureCoordinates = tmpVert2.TextureCoordinates;

                ref var tmpVert3 = ref vertices[i++];

                x1 = tmpVert3.Position.X - origin.X;
                y1 = tmpVert3.Position.Y - origin.Y;

                verts[2].Position.X = destX + (transform.A * x1 + transform.B * y1);
                verts[2].Position.Y = destY + (transform.C * x1 + transform.D * y1);
                verts[2].Color = color;
                verts[2].TextureCoordinates = tmpVert3.TextureCoordinates;

                ref var tmpVert4 = ref vertices[i++];

                x1 = tmpVert4.Position.X - origin.X;
                y1 = tmpVert4.Position.Y - origin.Y;

                verts[3].Position.X = destX + (transform.A * x1 + transform.B * y1);
                verts[3].Position.Y = destY + (transform.C * x1 + transform.D * y1);
                verts[3].Color = color;
                verts[3].TextureCoordinates = tmpVert4.TextureCoordinates;

                verts += 4;
            }
        }
    }
}
