/*
 * Seven LayerRenderer subclasses turn a layer's packed particle records into textured quads in a
 * batched quad buffer. Each Render call reads the layer's sprite frame sheet and requests a quad
 * buffer of one vertex layout from the BatchStateManager. It then pins the raw particle bytes and
 * walks them as records of its own particle struct, in chunks of at most 10922. For each chunk it
 * calls PrepareBuffer with the sheet texture, then AllocBuffer, and writes four vertices per
 * particle. The classes differ in how the frame is chosen, whether the quad rotates, which colour
 * channels the particle tints, and whether vertices carry ColorF or byte Color.
 */
using System.Diagnostics.CodeAnalysis;
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Particles;
using Evtero.Particles.Emotion;
using Evtero.Sprite;
using Evtero.Storage;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Picks each particle's frame from its Frame value, draws it unrotated, and tints only green
    /// and blue per particle.
    /// </summary>
    public class LayerRenderer5341192: LayerRenderer
    {
        /// <summary>
        /// Render fills the quad buffer for one layer in a single call. Position shifts every
        /// particle, scale stretches only each quad's corner offsets, and color is the base that
        /// each particle's G and B multiply.
        /// </summary>
        public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
        {
            var ps = particleLayer.SpriteFrameSheet;
            // Without a sprite sheet the layer draws nothing.
            if (ps == null)
                return;
            // The texture is read once and handed to PrepareBuffer for every chunk, so all quads
            // of the layer use the same texture.
            var refTx = ps.Texture;
            // count starts at ParticlesCount, not at the length of ParticlesData, and is
            // decremented per chunk until it reaches zero.
            var count = particleLayer.ParticlesCount;
            // The layer colour is converted to ColorF once per call, and colorDefaultF is only
            // read after this, so each particle's tint starts from the same base.
            var colorDefaultF = new ColorF(color);
            // The channels this class never assigns are the ones this initial value carries into
            // every vertex.
            var colorF = colorDefaultF;
            // The layout requested here must match the vertex type pDest is cast to below.
            var buffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
            // The fixed block pins the array while the pointer is in use. ParticlesData must hold
            // ParticlesCount packed Particle5341192 records, because the pointer reads are not
            // bounds-checked.
            fixed (byte* pParticlesData = particleLayer.ParticlesData)
            {
                // If ParticlesData is null or empty, fixed yields a null pointer, so
                // ParticlesCount must then be zero or less for no record to be read.
                var currentParticlePtr = (Particle5341192*)pParticlesData;
                // bufferPtr indexes particles, not vertices, and is not reset per chunk, so the
                // second chunk starts reading at particle 10922.
                var bufferPtr = 0;
                // Each pass handles one chunk, so the loop runs count / 10922 passes rounded up,
                // which is three for 25000 particles.
                for (; count > 0; )
                {
                    // For 25000 particles the chunks are 10922, 10922 and 3156. With a count of
                    // zero or less, neither PrepareBuffer nor AllocBuffer runs.
                    var hasBufferSize = count > 10922 ? 10922 : count;
                    // After the first chunk of 25000 particles, 14078 remain, which the next pass
                    // splits again.
                    count -= hasBufferSize;
                    // PrepareBuffer is called with the sheet's texture before every AllocBuffer,
                    // not once per layer.
                    buffer.PrepareBuffer(refTx, hasBufferSize);
                    // Each particle writes four vertices, so this allocation must cover 4 *
                    // hasBufferSize of them. pDest is only used within this chunk.
                    var pDest = (VertexPosition2DColorFTexture*)buffer.AllocBuffer(hasBufferSize);
                    // The frame count and its inverse are read once per chunk and reused for every
                    // particle in it.
                    var ff2 = ps.FrameCount; var invff2 = ps.InverseFrameCount;
                    // bufferLimit is an absolute particle index one past the chunk's end. For the
                    // second chunk of 25000 it is 10922 + 10922 = 21844.
                    var bufferLimit = bufferPtr + hasBufferSize;
                    while (bufferPtr < bufferLimit)
                    {
                        // p is a copy of the record, so changing it would not alter ParticlesData.
                        var p = currentParticlePtr[bufferPtr];
                        // A negative result is shifted up by the frame count so the index stays
                        // inside FrameArray. With 8 frames, -3 becomes 5.
                        var frameIndex = MathHelper.Mod((int)p.Frame, ff2, invff2);
                        if (frameIndex < 0)
                            frameIndex += ff2;
                        // FrameArray must hold at least FrameCount entries so every wrapped index
                        // points at a frame. ff1 then supplies the quad, UVs and inverse sizes for
                        // this particle.
                        var ff1 = ps.FrameArray[frameIndex];
                        // Each channel is recomputed from the layer colour rather than from the
                        // previous particle's colorF, so tints never accumulate. R and A keep the
                        // layer value.
                        colorF.G = colorDefaultF.G * p.ColorG;
                        // With a layer blue of 0.8 and a p.ColorB of 0.5, the vertex blue is 0.4.
                        colorF.B = colorDefaultF.B * p.ColorB;
                        // RenderSizeX sizes both axes, so every quad is square. The frame's
                        // RenderQuad is mapped into that square. With InverseWidth 1/64, X1 0, X2
                        // 64 and RenderSizeX 32, the quad spans -16 to 16 around the particle.
                        var fvDeltaWidth = p.RenderSizeX * ff1.InverseWidth;
                        // Height also uses RenderSizeX, so with InverseHeight 1/32, Y1 0 and Y2 32
                        // the frame spans the whole square vertically whatever its width.
                        var fvDeltaHeight = p.RenderSizeX * ff1.InverseHeight;
                        var fvDeltaSX = p.RenderSizeX * 0.5f;var fvDeltaSY = fvDeltaSX;
                        // A trimmed frame sits inside the square. With InverseWidth 1/64, X1 8, X2
                        // 56 and RenderSizeX 32, X0 is -16 + 8 * 0.5 = -12 and X1 is -16 + 56 *
                        // 0.5 = 12.
                        var fvDeltaX0 = -fvDeltaSX + ff1.RenderQuad.X1 * fvDeltaWidth;
                        var fvDeltaY0 = -fvDeltaSY + ff1.RenderQuad.Y1 * fvDeltaHeight;
                        var fvDeltaX1 = -fvDeltaSX + ff1.RenderQuad.X2 * fvDeltaWidth;
                        var fvDeltaY1 = -fvDeltaSY + ff1.RenderQuad.Y2 * fvDeltaHeight;
                        // Only the quad's extent is scaled; position and RenderPosition are added
                        // unscaled.
                        var fvTx = position.X + p.RenderPosition.X;
                        // fvTx and fvTy are the point that the scaled corner offsets are added to.
                        var fvTy = position.Y + p.RenderPosition.Y;
                        // The identity rotation is written out so the vertex formulas match the
                        // rotating renderers. The offsets reduce to scale.X*dx and scale.Y*dy.
                        var fvScaleXdcos = 1f * scale.X;var fvScaleYdsin = -0f * scale.Y;
                        var fvScaleXdsin = 0f * scale.X;var fvScaleYdcos = 1f * scale.Y;
                        // Texture coordinates come straight from the frame's RenderQuad, so
                        // RenderSizeX and scale never change which part of the texture is sampled.
                        var fvObjU0 = ff1.RenderQuad.U1;
                        var fvObjV0 = ff1.RenderQuad.V1;
                        var fvObjU1 = ff1.RenderQuad.U2;
                        var fvObjV1 = ff1.RenderQuad.V2;
                        // Corners go (X0,Y1), (X0,Y0), (X1,Y0), (X1,Y1), each with the UV of the
                        // same corner. Positions and UVs must stay paired if the order changes.
                        pDest->Position.X = fvTx + (fvScaleXdcos * fvDeltaX0 + fvScaleYdsin * fvDeltaY1);
                        pDest->Position.Y = fvTy + (fvScaleXdsin * fvDeltaX0 + fvScaleYdcos * fvDeltaY1);
                        pDest->TextureCoordinates.X = fvObjU0;pDest->TextureCoordinates.Y = fvObjV1;
                        // All four vertices of a particle get the same colorF, so the tint is flat
                        // across the quad.
                        pDest->Color = colorF;
                        pDest[1].Position.X = fvTx + (fvScaleXdcos * fvDeltaX0 + fvScaleYdsin * fvDeltaY0);
                        pDest[1].Position.Y = fvTy + (fvScaleXdsin * fvDeltaX0 + fvScaleYdcos * fvDeltaY0);
                        pDest[1].TextureCoordinates.X = fvObjU0;pDest[1].TextureCoordinates.Y = fvObjV0;
                        pDest[1].Color = colorF;
                        // Vertices 1 and 2 share the Y0 edge and vertices 0 and 3 share the Y1
                        // edge, so the four corners go round the quad in order.
                        pDest[2].Position.X = fvTx + (fvScaleXdcos * fvDeltaX1 + fvScaleYdsin * fvDeltaY0);
                        pDest[2].Position.Y = fvTy + (fvScaleXdsin * fvDeltaX1 + fvScaleYdcos * fvDeltaY0);
                        pDest[2].TextureCoordinates.X = fvObjU1;pDest[2].TextureCoordinates.Y = fvObjV0;
                        pDest[2].Color = colorF;
                        pDest[3].Position.X = fvTx + (fvScaleXdcos * fvDeltaX1 + fvScaleYdsin * fvDeltaY1);
                        pDest[3].Position.Y = fvTy + (fvScaleXdsin * fvDeltaX1 + fvScaleYdcos * fvDeltaY1);
                        pDest[3].TextureCoordinates.X = fvObjU1;pDest[3].TextureCoordinates.Y = fvObjV1;
                        pDest[3].Color = colorF;
                        // This increment moves the read to the next record and ends the chunk.
                        // Without it the loop would never reach bufferLimit.
                        ++bufferPtr;
                        // Four vertices were written, so the pointer advances past all of them to
                        // the next quad.
                        pDest += 4;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Animated by Frame and rotated by Rotate, with no per-particle tint. Every vertex carries the
    /// layer colour as a byte Color.
    /// </summary>
    public class LayerRenderer5505096: LayerRenderer
    {
        /// <summary>
        /// Render walks the same chunks as the other renderers, but it turns each quad by the
        /// particle's Rotate and writes the layer colour with no per-particle arithmetic.
        /// </summary>
        public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
        {
            var ps = particleLayer.SpriteFrameSheet;
            // The return happens before UseQuadRenderBuffer, so for a layer without a sheet
            // batchStateManager is never called.
            if (ps == null)
                return;
            var refTx = ps.Texture;
            var count = particleLayer.ParticlesCount;
            // The colour is kept as Color rather than ColorF to match VertexPosition2DColorTexture
            // and the layout requested below.
            var colorDefaultF = color;
            // This is the only renderer here that requests the byte-colour layout. The other six
            // request LayoutPosition2DColorFTexture.
            var buffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorTexture.Description.IntType);
            fixed (byte* pParticlesData = particleLayer.ParticlesData)
            {
                // ParticlesData must hold ParticlesCount packed Particle5505096 records.
                var currentParticlePtr = (Particle5505096*)pParticlesData;
                // bufferPtr runs from 0 to ParticlesCount across all chunks and is the index of
                // the record read next.
                var bufferPtr = 0;
                for (; count > 0; )
                {
                    // Fewer than 10922 particles make one chunk, so 500 particles give a single
                    // chunk of 500.
                    var hasBufferSize = count > 10922 ? 10922 : count;
                    count -= hasBufferSize;
                    // For every chunk, PrepareBuffer with the sheet texture comes before
                    // AllocBuffer, the same order the other renderers use.
                    buffer.PrepareBuffer(refTx, hasBufferSize);
                    // This cast must stay in step with LayoutPosition2DColorTexture above, since
                    // the stride differs from the ColorF vertex.
                    var pDest = (VertexPosition2DColorTexture*)buffer.AllocBuffer(hasBufferSize);
                    // ff2 is used both by the wrap and by the shift of a negative result.
                    var ff2 = ps.FrameCount; var invff2 = ps.InverseFrameCount;
                    var bufferLimit = bufferPtr + hasBufferSize;
                    while (bufferPtr < bufferLimit)
                    {
                        var p = currentParticlePtr[bufferPtr];
                        // Negative results are wrapped by adding the frame count. With 5 frames,
                        // -1 becomes 4.
                        var frameIndex = MathHelper.Mod((int)p.Frame, ff2, invff2);
                        if (frameIndex < 0)
                            frameIndex += ff2;
                        var ff1 = ps.FrameArray[frameIndex];
                        // The particle has a single size, RenderSizeX, so the quad is square
                        // before scale and rotation are applied.
                        var fvDeltaWidth = p.RenderSizeX * ff1.InverseWidth;
                        var fvDeltaHeight = p.RenderSizeX * ff1.InverseHeight;
                        var fvDeltaSX = p.RenderSizeX * 0.5f;var fvDeltaSY = fvDeltaSX;
                        var fvDeltaX0 = -fvDeltaSX + ff1.RenderQuad.X1 * fvDeltaWidth;
                        var fvDeltaY0 = -fvDeltaSY + ff1.RenderQuad.Y1 * fvDeltaHeight;
                        var fvDeltaX1 = -fvDeltaSX + ff1.RenderQuad.X2 * fvDeltaWidth;
                        var fvDeltaY1 = -fvDeltaSY + ff1.RenderQuad.Y2 * fvDeltaHeight;
                        // The rotation turns the corner offsets around this pivot, which is the
                        // layer position plus RenderPosition, not around the layer position alone.
                        var fvTx = position.X + p.RenderPosition.X;
                        var fvTy = position.Y + p.RenderPosition.Y;
                        // Rotate is in degrees. Scale applies on local axes before the rotation,
                        // so at 90 degrees a corner (dx, dy) lands at (-scale.Y*dy, scale.X*dx).
                        MathHelper.CosSin(MathHelper.ToRadians(p.Rotate), out var cosr, out var sinr);
                        // At 0 degrees these reduce to the 1 * scale and 0 * scale terms of the
                        // unrotated renderers. At 180 degrees a corner (dx, dy) lands at
                        // (-scale.X*dx, -scale.Y*dy).
                        var fvScaleXdcos = cosr * scale.X;var fvScaleYdsin = -sinr * scale.Y;
                        var fvScaleXdsin = sinr * scale.X;var fvScaleYdcos = cosr * scale.Y;
                        // The UVs are not rotated. The image turns with the quad because each UV
                        // stays attached to its corner.
                        var fvObjU0 = ff1.RenderQuad.U1;
                        var fvObjV0 = ff1.RenderQuad.V1;
                        var fvObjU1 = ff1.RenderQuad.U2;
                        var fvObjV1 = ff1.RenderQuad.V2;
                        // With Rotate 90, scale 1, X0 -16 and Y1 16, this first vertex lands at
                        // about fvTx - 16, fvTy - 16.
                        pDest->Position.X = fvTx + (fvScaleXdcos * fvDeltaX0 + fvScaleYdsin * fvDeltaY1);
                        pDest->Position.Y = fvTy + (fvScaleXdsin * fvDeltaX0 + fvScaleYdcos * fvDeltaY1);
                        pDest->TextureCoordinates.X = fvObjU0;pDest->TextureCoordinates.Y = fvObjV1;
                        // All four corners of every particle get the same unchanged layer colour.
                        pDest->Color = colorDefaultF;
                        pDest[1].Position.X = fvTx + (fvScaleXdcos * fvDeltaX0 + fvScaleYdsin * fvDeltaY0);
                        pDest[1].Position.Y = fvTy + (fvScaleXdsin * fvDeltaX0 + fvScaleYdcos * fvDeltaY0);
                        pDest[1].TextureCoordinates.X = fvObjU0;pDest[1].TextureCoordinates.Y = fvObjV0;
                        pDest[1].Color = colorDefaultF;
                        pDest[2].Position.X = fvTx + (fvScaleXdcos * fvDeltaX1 + fvScaleYdsin * fvDeltaY0);
                        pDest[2].Position.Y = fvTy + (fvScaleXdsin * fvDeltaX1 + fvScaleYdcos * fvDeltaY0);
                        pDest[2].TextureCoordinates.X = fvObjU1;pDest[2].TextureCoordinates.Y = fvObjV0;
                        pDest[2].Color = colorDefaultF;
                        pDest[3].Position.X = fvTx + (fvScaleXdcos * fvDeltaX1 + fvScaleYdsin * fvDeltaY1);
                        pDest[3].Position.Y = fvTy + (fvScaleXdsin * fvDeltaX1 + fvScaleYdcos * fvDeltaY1);
                        pDest[3].TextureCoordinates.X = fvObjU1;pDest[3].TextureCoordinates.Y = fvObjV1;
                        pDest[3].Color = colorDefaultF;
                        ++bufferPtr;
                        // Pointer arithmetic steps in VertexPosition2DColorTexture units, so the
                        // stride follows the cast type.
                        pDest += 4;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Always draws frame 0, unrotated, with only alpha tinted per particle.
    /// </summary>
    public class LayerRenderer1179648: LayerRenderer
    {
        /// <summary>
        /// Render reads no frame count and no per-particle frame, so every quad uses the first
        /// entry of FrameArray.
        /// </summary>
        public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
        {
            var ps = particleLayer.SpriteFrameSheet;
            if (ps == null)
                return;
            var refTx = ps.Texture;
            var count = particleLayer.ParticlesCount;
            var colorDefaultF = new ColorF(color);
            var colorF = colorDefaultF;
            // This layout must stay paired with the VertexPosition2DColorFTexture cast below.
            var buffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
            fixed (byte* pParticlesData = particleLayer.ParticlesData)
            {
                // The bytes are reinterpreted as Particle1179648 records, so their layout and
                // number must match ParticlesCount.
                var currentParticlePtr = (Particle1179648*)pParticlesData;
                var bufferPtr = 0;
                for (; count > 0; )
                {
                    // Chunks hold at most 10922 particles, and bufferPtr keeps counting across
                    // them.
                    var hasBufferSize = count > 10922 ? 10922 : count;
                    count -= hasBufferSize;
                    // PrepareBuffer and AllocBuffer both receive a particle count, not the vertex
                    // count, which is four times larger.
                    buffer.PrepareBuffer(refTx, hasBufferSize);
                    var pDest = (VertexPosition2DColorFTexture*)buffer.AllocBuffer(hasBufferSize);
                    // The inner loop writes exactly hasBufferSize particles, from the current
                    // bufferPtr up to bufferLimit.
                    var bufferLimit = bufferPtr + hasBufferSize;
                    while (bufferPtr < bufferLimit)
                    {
                        var p = currentParticlePtr[bufferPtr];
                        // The frame never changes, so FrameArray needs at least one entry.
                        var ff1 = ps.FrameArray[(int)(0)];
                        // R, G and B stay at the layer colour. Alpha is the layer alpha times
                        // p.ColorA, for example 0.8 * 0.5 = 0.4.
                        colorF.A = colorDefaultF.A * p.ColorA;
                        // With InverseWidth 1/16 and RenderSizeX 8, fvDeltaWidth is 0.5, so each
                        // RenderQuad unit becomes half a unit of the quad.
                        var fvDeltaWidth = p.RenderSizeX * ff1.InverseWidth;
                        var fvDeltaHeight = p.RenderSizeX * ff1.InverseHeight;
                        var fvDeltaSX = p.RenderSizeX * 0.5f;var fvDeltaSY = fvDeltaSX;
                        var fvDeltaX0 = -fvDeltaSX + ff1.RenderQuad.X1 * fvDeltaWidth;
                        var fvDeltaY0 = -fvDeltaSY + ff1.RenderQuad.Y1 * fvDeltaHeight;
                        var fvDeltaX1 = -fvDeltaSX + ff1.RenderQuad.X2 * fvDeltaWidth;
                        var fvDeltaY1 = -fvDeltaSY + ff1.RenderQuad.Y2 * fvDeltaHeight;
                        // RenderPosition only moves the quad and never changes its size.
                        var fvTx = position.X + p.RenderPosition.X;
                        var fvTy = position.Y + p.RenderPosition.Y;
                        // With no rotation the offsets reduce to scale.X*dx and scale.Y*dy.
                        var fvScaleXdcos = 1f * scale.X;var fvScaleYdsin = -0f * scale.Y;
                        var fvScaleXdsin = 0f * scale.X;var fvScaleYdcos = 1f * scale.Y;
                        var fvObjU0 = ff1.RenderQuad.U1;
                        var fvObjV0 = ff1.RenderQuad.V1;
                        var fvObjU1 = ff1.RenderQuad.U2;
                        var fvObjV1 = ff1.RenderQuad.V2;
                        // Vertex 0 is the X0, Y1 corner. With scale 1 and an untrimmed 16-unit
                        // frame at RenderSizeX 8, it lies at fvTx - 4, fvTy + 4.
                        pDest->Position.X = fvTx + (fvScaleXdcos * fvDeltaX0 + fvScaleYdsin * fvDeltaY1);
                        pDest->Position.Y = fvTy + (fvScaleXdsin * fvDeltaX0 + fvScaleYdcos * fvDeltaY1);
                        pDest->TextureCoordinates.X = fvObjU0;pDest->TextureCoordinates.Y = fvObjV1;
                        pDest->Color = colorF;
                        pDest[1].Position.X = fvTx + (fvScaleXdcos * fvDeltaX0 + fvScaleYdsin * fvDeltaY0);
                        pDest[1].Position.Y = fvTy + (fvScaleXdsin * fvDeltaX0 + fvScaleYdcos * fvDeltaY0);
                        pDest[1].TextureCoordinates.X = fvObjU0;pDest[1].TextureCoordinates.Y = fvObjV0;
                        pDest[1].Color = colorF;
                        pDest[2].Position.X = fvTx + (fvScaleXdcos * fvDeltaX1 + fvScaleYdsin * fvDeltaY0);
                        pDest[2].Position.Y = fvTy + (fvScaleXdsin * fvDeltaX1 + fvScaleYdcos * fvDeltaY0);
                        pDest[2].TextureCoordinates.X = fvObjU1;pDest[2].TextureCoordinates.Y = fvObjV0;
                        pDest[2].Color = colorF;
                        pDest[3].Position.X = fvTx + (fvScaleXdcos * fvDeltaX1 + fvScaleYdsin * fvDeltaY1);
                        pDest[3].Position.Y = fvTy + (fvScaleXdsin * fvDeltaX1 + fvScaleYdcos * fvDeltaY1);
                        pDest[3].TextureCoordinates.X = fvObjU1;pDest[3].TextureCoordinates.Y = fvObjV1;
                        pDest[3].Color = colorF;
                        ++bufferPtr;
                        // pDest moves four vertices per particle, matching the four writes above.
                        pDest += 4;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Always draws frame 0, unrotated, with only green and blue tinted per particle.
    /// </summary>
    public class LayerRenderer1146880: LayerRenderer
    {
        /// <summary>
        /// Render has no frame wrap, so nothing in a particle changes which image is drawn. Only
        /// size, position, green and blue vary.
        /// </summary>
        public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
        {
            var ps = particleLayer.SpriteFrameSheet;
            if (ps == null)
                return;
            var refTx = ps.Texture;
            var count = particleLayer.ParticlesCount;
            var colorDefaultF = new ColorF(color);
            var colorF = colorDefaultF;
            // UseQuadRenderBuffer is called once per Render, and the returned buffer serves every
            // chunk.
            var buffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
            fixed (byte* pParticlesData = particleLayer.ParticlesData)
            {
                // The bytes are read as Particle1146880 records, whose layout must match what the
                // layer stores.
                var currentParticlePtr = (Particle1146880*)pParticlesData;
                var bufferPtr = 0;
                for (; count > 0; )
                {
                    // Exactly 10922 particles make one full chunk, after which count is zero and
                    // the loop ends.
                    var hasBufferSize = count > 10922 ? 10922 : count;
                    count -= hasBufferSize;
                    buffer.PrepareBuffer(refTx, hasBufferSize);
                    var pDest = (VertexPosition2DColorFTexture*)buffer.AllocBuffer(hasBufferSize);
                    // When there is a single chunk, bufferLimit equals ParticlesCount.
                    var bufferLimit = bufferPtr + hasBufferSize;
                    while (bufferPtr < bufferLimit)
                    {
                        var p = currentParticlePtr[bufferPtr];
                        // Only frame 0 is drawn, so FrameArray must not be empty.
                        var ff1 = ps.FrameArray[(int)(0)];
                        // R and A are never overwritten here, so they keep the layer value for
                        // every particle.
                        colorF.G = colorDefaultF.G * p.ColorG;
                        // With a layer blue of 1.0 and a p.ColorB of 0.25, the vertex blue is
                        // 0.25.
                        colorF.B = colorDefaultF.B * p.ColorB;
                        var fvDeltaWidth = p.RenderSizeX * ff1.InverseWidth;
                        var fvDeltaHeight = p.RenderSizeX * ff1.InverseHeight;
                        // Half the side is subtracted so that an untrimmed frame is centred on the
                        // pivot.
                        var fvDeltaSX = p.RenderSizeX * 0.5f;var fvDeltaSY = fvDeltaSX;
                        var fvDeltaX0 = -fvDeltaSX + ff1.RenderQuad.X1 * fvDeltaWidth;
                        var fvDeltaY0 = -fvDeltaSY + ff1.RenderQuad.Y1 * fvDeltaHeight;
                        var fvDeltaX1 = -fvDeltaSX + ff1.RenderQuad.X2 * fvDeltaWidth;
                        var fvDeltaY1 = -fvDeltaSY + ff1.RenderQuad.Y2 * fvDeltaHeight;
                        var fvTx = position.X + p.RenderPosition.X;
                        var fvTy = position.Y + p.RenderPosition.Y;
                        // A negative scale.X mirrors the quad. With scale.X -1, the X0 offset of
                        // -16 lands at +16.
                        var fvScaleXdcos = 1f * scale.X;var fvScaleYdsin = -0f * scale.Y;
                        var fvScaleXdsin = 0f * scale.X;var fvScaleYdcos = 1f * scale.Y;
                        var fvObjU0 = ff1.RenderQuad.U1;
                        var fvObjV0 = ff1.RenderQuad.V1;
                        var fvObjU1 = ff1.RenderQuad.U2;
                        var fvObjV1 = ff1.RenderQuad.V2;
                        // For an untrimmed 32-unit frame at RenderSizeX 32 and scale 2, vertex 0
                        // lies at fvTx - 32, fvTy + 32.
                        pDest->Position.X = fvTx + (fvScaleXdcos * fvDeltaX0 + fvScaleYdsin * fvDeltaY1);
                        pDest->Position.Y = fvTy + (fvScaleXdsin * fvDeltaX0 + fvScaleYdcos * fvDeltaY1);
                        pDest->TextureCoordinates.X = fvObjU0;pDest->TextureCoordinates.Y = fvObjV1;
                        pDest->Color = colorF;
                        pDest[1].Position.X = fvTx + (fvScaleXdcos * fvDeltaX0 + fvScaleYdsin * fvDeltaY0);
                        pDest[1].Position.Y = fvTy + (fvScaleXdsin * fvDeltaX0 + fvScaleYdcos * fvDeltaY0);
                        pDest[1].TextureCoordinates.X = fvObjU0;pDest[1].TextureCoordinates.Y = fvObjV0;
                        pDest[1].Color = colorF;
                        pDest[2].Position.X = fvTx + (fvScaleXdcos * fvDeltaX1 + fvScaleYdsin * fvDeltaY0);
                        pDest[2].Position.Y = fvTy + (fvScaleXdsin * fvDeltaX1 + fvScaleYdcos * fvDeltaY0);
                        pDest[2].TextureCoordinates.X = fvObjU1;pDest[2].TextureCoordinates.Y = fvObjV0;
                        pDest[2].Color = colorF;
                        pDest[3].Position.X = fvTx + (fvScaleXdcos * fvDeltaX1 + fvScaleYdsin * fvDeltaY1);
                        pDest[3].Position.Y = fvTy + (fvScaleXdsin * fvDeltaX1 + fvScaleYdcos * fvDeltaY1);
                        pDest[3].TextureCoordinates.X = fvObjU1;pDest[3].TextureCoordinates.Y = fvObjV1;
                        pDest[3].Color = colorF;
                        ++bufferPtr;
                        pDest += 4;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Animated by Frame and unrotated, with all four channels tinted per particle.
    /// </summary>
    public class LayerRenderer5488712: LayerRenderer
    {
        /// <summary>
        /// Render lets the particle multiply all four channels, so each vertex colour is the layer
        /// colour scaled channel by channel.
        /// </summary>
        public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
        {
            var ps = particleLayer.SpriteFrameSheet;
            if (ps == null)
                return;
            var refTx = ps.Texture;
            var count = particleLayer.ParticlesCount;
            var colorDefaultF = new ColorF(color);
            var colorF = colorDefaultF;
            var buffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
            fixed (byte* pParticlesData = particleLayer.ParticlesData)
            {
                // The raw bytes are read as Particle5488712 records, whose layout must match the
                // bytes the layer holds.
                var currentParticlePtr = (Particle5488712*)pParticlesData;
                var bufferPtr = 0;
                for (; count > 0; )
                {
                    // A count of 10923 gives chunks of 10922 and 1.
                    var hasBufferSize = count > 10922 ? 10922 : count;
                    count -= hasBufferSize;
                    // Each chunk gets its own PrepareBuffer and AllocBuffer pair, so pDest is
                    // fetched anew for each chunk.
                    buffer.PrepareBuffer(refTx, hasBufferSize);
                    var pDest = (VertexPosition2DColorFTexture*)buffer.AllocBuffer(hasBufferSize);
                    // The frame count and its inverse are read once per chunk, not per particle.
                    var ff2 = ps.FrameCount; var invff2 = ps.InverseFrameCount;
                    var bufferLimit = bufferPtr + hasBufferSize;
                    while (bufferPtr < bufferLimit)
                    {
                        // The record is read by value from the pinned bytes at index bufferPtr.
                        var p = currentParticlePtr[bufferPtr];
                        // Negative results are wrapped by adding the frame count. With 4 frames,
                        // -2 becomes 2.
                        var frameIndex = MathHelper.Mod((int)p.Frame, ff2, invff2);
                        if (frameIndex < 0)
                            frameIndex += ff2;
                        // The wrapped index must be below the length of FrameArray.
                        var ff1 = ps.FrameArray[frameIndex];
                        // All four channels are overwritten, so colorF carries nothing over from
                        // the previous particle.
                        colorF.R = colorDefaultF.R * p.ColorR;
                        // With a layer green of 0.5 and a p.ColorG of 0.5, the vertex green is
                        // 0.25.
                        colorF.G = colorDefaultF.G * p.ColorG;
                        colorF.B = colorDefaultF.B * p.ColorB;
                        // A p.ColorA of 0 gives every vertex of the particle zero alpha, yet its
                        // quad is still allocated and written.
                        colorF.A = colorDefaultF.A * p.ColorA;
                        // The quad is square with side RenderSizeX, centred on the particle before
                        // scaling.
                        var fvDeltaWidth = p.RenderSizeX * ff1.InverseWidth;
                        var fvDeltaHeight = p.RenderSizeX * ff1.InverseHeight;
                        var fvDeltaSX = p.RenderSizeX * 0.5f;var fvDeltaSY = fvDeltaSX;
                        var fvDeltaX0 = -fvDeltaSX + ff1.RenderQuad.X1 * fvDeltaWidth;
                        var fvDeltaY0 = -fvDeltaSY + ff1.RenderQuad.Y1 * fvDeltaHeight;
                        var fvDeltaX1 = -fvDeltaSX + ff1.RenderQuad.X2 * fvDeltaWidth;
                        var fvDeltaY1 = -fvDeltaSY + ff1.RenderQuad.Y2 * fvDeltaHeight;
                        // The layer position and RenderPosition are summed unscaled into the
                        // pivot.
                        var fvTx = position.X + p.RenderPosition.X;
                        var fvTy = position.Y + p.RenderPosition.Y;
                        var fvScaleXdcos = 1f * scale.X;var fvScaleYdsin = -0f * scale.Y;
                        var fvScaleXdsin = 0f * scale.X;var fvScaleYdcos = 1f * scale.Y;
                        var fvObjU0 = ff1.RenderQuad.U1;
                        var fvObjV0 = ff1.RenderQuad.V1;
                        var fvObjU1 = ff1.RenderQuad.U2;
                        var fvObjV1 = ff1.RenderQuad.V2;
                        // Vertex 0 gets the X0, Y1 corner with the U1, V2 texture coordinates of
                        // the frame.
                        pDest->Position.X = fvTx + (fvScaleXdcos * fvDeltaX0 + fvScaleYdsin * fvDeltaY1);
                        pDest->Position.Y = fvTy + (fvScaleXdsin * fvDeltaX0 + fvScaleYdcos * fvDeltaY1);
                        pDest->TextureCoordinates.X = fvObjU0;pDest->TextureCoordinates.Y = fvObjV1;
                        pDest->Color = colorF;
                        pDest[1].Position.X = fvTx + (fvScaleXdcos * fvDeltaX0 + fvScaleYdsin * fvDeltaY0);
                        pDest[1].Position.Y = fvTy + (fvScaleXdsin * fvDeltaX0 + fvScaleYdcos * fvDeltaY0);
                        pDest[1].TextureCoordinates.X = fvObjU0;pDest[1].TextureCoordinates.Y = fvObjV0;
                        pDest[1].Color = colorF;
                        pDest[2].Position.X = fvTx + (fvScaleXdcos * fvDeltaX1 + fvScaleYdsin * fvDeltaY0);
                        pDest[2].Position.Y = fvTy + (fvScaleXdsin * fvDeltaX1 + fvScaleYdcos * fvDeltaY0);
                        pDest[2].TextureCoordinates.X = fvObjU1;pDest[2].TextureCoordinates.Y = fvObjV0;
                        pDest[2].Color = colorF;
                        pDest[3].Position.X = fvTx + (fvScaleXdcos * fvDeltaX1 + fvScaleYdsin * fvDeltaY1);
                        pDest[3].Position.Y = fvTy + (fvScaleXdsin * fvDeltaX1 + fvScaleYdcos * fvDeltaY1);
                        pDest[3].TextureCoordinates.X = fvObjU1;pDest[3].TextureCoordinates.Y = fvObjV1;
                        pDest[3].Color = colorF;
                        ++bufferPtr;
                        pDest += 4;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Animated by Frame and unrotated, with only alpha tinted per particle.
    /// </summary>
    public class LayerRenderer5373960: LayerRenderer
    {
        /// <summary>
        /// Render combines the wrapped frame lookup with an alpha-only tint. The quad geometry is
        /// computed the same way as in the other unrotated renderers.
        /// </summary>
        public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
        {
            var ps = particleLayer.SpriteFrameSheet;
            if (ps == null)
                return;
            var refTx = ps.Texture;
            var count = particleLayer.ParticlesCount;
            var colorDefaultF = new ColorF(color);
            var colorF = colorDefaultF;
            var buffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
            fixed (byte* pParticlesData = particleLayer.ParticlesData)
            {
                // The bytes are read as Particle5373960 records, one per particle up to
                // ParticlesCount.
                var currentParticlePtr = (Particle5373960*)pParticlesData;
                var bufferPtr = 0;
                for (; count > 0; )
                {
                    // A count of 21844 gives two full chunks of 10922.
                    var hasBufferSize = count > 10922 ? 10922 : count;
                    count -= hasBufferSize;
                    // PrepareBuffer gets the sheet texture again for each chunk.
                    buffer.PrepareBuffer(refTx, hasBufferSize);
                    var pDest = (VertexPosition2DColorFTexture*)buffer.AllocBuffer(hasBufferSize);
                    // FrameCount and InverseFrameCount are both passed to Mod, while the shift
                    // below uses FrameCount alone.
                    var ff2 = ps.FrameCount; var invff2 = ps.InverseFrameCount;
                    var bufferLimit = bufferPtr + hasBufferSize;
                    while (bufferPtr < bufferLimit)
                    {
                        var p = currentParticlePtr[bufferPtr];
                        // Negative results are shifted into range by adding the frame count.
                        var frameIndex = MathHelper.Mod((int)p.Frame, ff2, invff2);
                        if (frameIndex < 0)
                            frameIndex += ff2;
                        // FrameArray must have an entry for every index from 0 to FrameCount - 1.
                        var ff1 = ps.FrameArray[frameIndex];
                        // R, G and B keep the layer colour. Only alpha follows the particle.
                        colorF.A = colorDefaultF.A * p.ColorA;
                        var fvDeltaWidth = p.RenderSizeX * ff1.InverseWidth;
                        var fvDeltaHeight = p.RenderSizeX * ff1.InverseHeight;
                        var fvDeltaSX = p.RenderSizeX * 0.5f;var fvDeltaSY = fvDeltaSX;
                        var fvDeltaX0 = -fvDeltaSX + ff1.RenderQuad.X1 * fvDeltaWidth;
                        var fvDeltaY0 = -fvDeltaSY + ff1.RenderQuad.Y1 * fvDeltaHeight;
                        var fvDeltaX1 = -fvDeltaSX + ff1.RenderQuad.X2 * fvDeltaWidth;
                        var fvDeltaY1 = -fvDeltaSY + ff1.RenderQuad.Y2 * fvDeltaHeight;
                        // The scaled offsets are added to this pivot after the frame has been
                        // fitted into the square.
                        var fvTx = position.X + p.RenderPosition.X;
                        var fvTy = position.Y + p.RenderPosition.Y;
                        // With no rotation, each vertex offset is simply scaled component by
                        // component.
                        var fvScaleXdcos = 1f * scale.X;var fvScaleYdsin = -0f * scale.Y;
                        var fvScaleXdsin = 0f * scale.X;var fvScaleYdcos = 1f * scale.Y;
                        var fvObjU0 = ff1.RenderQuad.U1;
                        var fvObjV0 = ff1.RenderQuad.V1;
                        var fvObjU1 = ff1.RenderQuad.U2;
                        var fvObjV1 = ff1.RenderQuad.V2;
                        pDest->Position.X = fvTx + (fvScaleXdcos * fvDeltaX0 + fvScaleYdsin * fvDeltaY1);
                        pDest->Position.Y = fvTy + (fvScaleXdsin * fvDeltaX0 + fvScaleYdcos * fvDeltaY1);
                        pDest->TextureCoordinates.X = fvObjU0;pDest->TextureCoordinates.Y = fvObjV1;
                        // With a layer alpha of 1.0 and a p.ColorA of 0.3, each vertex alpha is
                        // 0.3.
                        pDest->Color = colorF;
                        pDest[1].Position.X = fvTx + (fvScaleXdcos * fvDeltaX0 + fvScaleYdsin * fvDeltaY0);
                        pDest[1].Position.Y = fvTy + (fvScaleXdsin * fvDeltaX0 + fvScaleYdcos * fvDeltaY0);
                        pDest[1].TextureCoordinates.X = fvObjU0;pDest[1].TextureCoordinates.Y = fvObjV0;
                        pDest[1].Color = colorF;
                        pDest[2].Position.X = fvTx + (fvScaleXdcos * fvDeltaX1 + fvScaleYdsin * fvDeltaY0);
                        pDest[2].Position.Y = fvTy + (fvScaleXdsin * fvDeltaX1 + fvScaleYdcos * fvDeltaY0);
                        pDest[2].TextureCoordinates.X = fvObjU1;pDest[2].TextureCoordinates.Y = fvObjV0;
                        pDest[2].Color = colorF;
                        pDest[3].Position.X = fvTx + (fvScaleXdcos * fvDeltaX1 + fvScaleYdsin * fvDeltaY1);
                        pDest[3].Position.Y = fvTy + (fvScaleXdsin * fvDeltaX1 + fvScaleYdcos * fvDeltaY1);
                        pDest[3].TextureCoordinates.X = fvObjU1;pDest[3].TextureCoordinates.Y = fvObjV1;
                        pDest[3].Color = colorF;
                        // One record is consumed per iteration, so the chunk ends after
                        // hasBufferSize records.
                        ++bufferPtr;
                        pDest += 4;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Animated by Frame and unrotated, with red, blue and alpha tinted per particle.
    /// </summary>
    public class LayerRenderer5455880: LayerRenderer
    {
        /// <summary>
        /// Render follows the animated, unrotated path. Its only difference from
        /// LayerRenderer5488712 is that green is not multiplied by the particle.
        /// </summary>
        public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
        {
            var ps = particleLayer.SpriteFrameSheet;
            if (ps == null)
                return;
            var refTx = ps.Texture;
            var count = particleLayer.ParticlesCount;
            var colorDefaultF = new ColorF(color);
            var colorF = colorDefaultF;
            // The ColorF vertex layout is requested once and reused for every chunk.
            var buffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
            fixed (byte* pParticlesData = particleLayer.ParticlesData)
            {
                // The bytes are read as Particle5455880 records, whose layout must match what the
                // layer stores.
                var currentParticlePtr = (Particle5455880*)pParticlesData;
                var bufferPtr = 0;
                for (; count > 0; )
                {
                    // A count of 1 gives one chunk of 1.
                    var hasBufferSize = count > 10922 ? 10922 : count;
                    count -= hasBufferSize;
                    // The chunk's particle count, not its vertex count, goes to PrepareBuffer.
                    buffer.PrepareBuffer(refTx, hasBufferSize);
                    var pDest = (VertexPosition2DColorFTexture*)buffer.AllocBuffer(hasBufferSize);
                    // The frame count and its inverse are read per chunk and used for every
                    // particle in it.
                    var ff2 = ps.FrameCount; var invff2 = ps.InverseFrameCount;
                    var bufferLimit = bufferPtr + hasBufferSize;
                    while (bufferPtr < bufferLimit)
                    {
                        var p = currentParticlePtr[bufferPtr];
                        // Negative results are shifted into range by adding the frame count.
                        var frameIndex = MathHelper.Mod((int)p.Frame, ff2, invff2);
                        if (frameIndex < 0)
                            frameIndex += ff2;
                        // The wrapped index selects ff1, whose RenderQuad and inverse sizes drive
                        // the corner and UV maths below.
                        var ff1 = ps.FrameArray[frameIndex];
                        // G is never written, so it keeps the layer's green for every particle.
                        colorF.R = colorDefaultF.R * p.ColorR;
                        // With a layer red of 0.9 and a p.ColorR of 0.5, the vertex red is 0.45.
                        colorF.B = colorDefaultF.B * p.ColorB;
                        colorF.A = colorDefaultF.A * p.ColorA;
                        // Both inverse sizes are multiplied by RenderSizeX, so the width and
                        // height of the frame are fitted to the same side length.
                        var fvDeltaWidth = p.RenderSizeX * ff1.InverseWidth;
                        var fvDeltaHeight = p.RenderSizeX * ff1.InverseHeight;
                        var fvDeltaSX = p.RenderSizeX * 0.5f;var fvDeltaSY = fvDeltaSX;
                        var fvDeltaX0 = -fvDeltaSX + ff1.RenderQuad.X1 * fvDeltaWidth;
                        var fvDeltaY0 = -fvDeltaSY + ff1.RenderQuad.Y1 * fvDeltaHeight;
                        var fvDeltaX1 = -fvDeltaSX + ff1.RenderQuad.X2 * fvDeltaWidth;
                        var fvDeltaY1 = -fvDeltaSY + ff1.RenderQuad.Y2 * fvDeltaHeight;
                        // The pivot is the layer position plus RenderPosition, with neither
                        // scaled.
                        var fvTx = position.X + p.RenderPosition.X;
                        var fvTy = position.Y + p.RenderPosition.Y;
                        var fvScaleXdcos = 1f * scale.X;var fvScaleYdsin = -0f * scale.Y;
                        var fvScaleXdsin = 0f * scale.X;var fvScaleYdcos = 1f * scale.Y;
                        var fvObjU0 = ff1.RenderQuad.U1;
                        var fvObjV0 = ff1.RenderQuad.V1;
                        var fvObjU1 = ff1.RenderQuad.U2;
                        var fvObjV1 = ff1.RenderQuad.V2;
                        // Vertex 0 is written first at the X0, Y1 corner, and the other three
                        // follow round the quad.
                        pDest->Position.X = fvTx + (fvScaleXdcos * fvDeltaX0 + fvScaleYdsin * fvDeltaY1);
                        pDest->Position.Y = fvTy + (fvScaleXdsin * fvDeltaX0 + fvScaleYdcos * fvDeltaY1);
                        pDest->TextureCoordinates.X = fvObjU0;pDest->TextureCoordinates.Y = fvObjV1;
                        pDest->Color = colorF;
                        pDest[1].Position.X = fvTx + (fvScaleXdcos * fvDeltaX0 + fvScaleYdsin * fvDeltaY0);
                        pDest[1].Position.Y = fvTy + (fvScaleXdsin * fvDeltaX0 + fvScaleYdcos * fvDeltaY0);
                        pDest[1].TextureCoordinates.X = fvObjU0;pDest[1].TextureCoordinates.Y = fvObjV0;
                        pDest[1].Color = colorF;
                        pDest[2].Position.X = fvTx + (fvScaleXdcos * fvDeltaX1 + fvScaleYdsin * fvDeltaY0);
                        pDest[2].Position.Y = fvTy + (fvScaleXdsin * fvDeltaX1 + fvScaleYdcos * fvDeltaY0);
                        pDest[2].TextureCoordinates.X = fvObjU1;pDest[2].TextureCoordinates.Y = fvObjV0;
                        pDest[2].Color = colorF;
                        pDest[3].Position.X = fvTx + (fvScaleXdcos * fvDeltaX1 + fvScaleYdsin * fvDeltaY1);
                        pDest[3].Position.Y = fvTy + (fvScaleXdsin * fvDeltaX1 + fvScaleYdcos * fvDeltaY1);
                        pDest[3].TextureCoordinates.X = fvObjU1;pDest[3].TextureCoordinates.Y = fvObjV1;
                        pDest[3].Color = colorF;
                        // bufferPtr reaches bufferLimit after hasBufferSize particles, which hands
                        // control back to the chunk loop.
                        ++bufferPtr;
                        pDest += 4;
                    }
                }
            }
        }
    }
}
