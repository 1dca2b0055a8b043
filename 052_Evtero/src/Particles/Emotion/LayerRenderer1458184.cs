/*
 * Draws the particles of a layer as textured, rotated quads in a quad render buffer. Render pins
 * the layer's raw particle bytes and reads them as Particle1458184 records. It splits them into
 * batches of at most 10922. For each particle it writes four vertices from the sheet's first
 * frame, the particle's size, position, rotation and tint, and the layer's position, scale and
 * color. The particle index carries on across batches, so each batch picks up where the last one
 * stopped.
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
    public class LayerRenderer1458184: LayerRenderer
    {
        public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
        {
            var ps = particleLayer.SpriteFrameSheet;
            // Without a frame sheet there is no texture, so nothing is drawn.
            if (ps == null)
                return;
            var refTx = ps.Texture;
            var count = particleLayer.ParticlesCount;
            var colorDefaultF = new ColorF(color);
            // colorF is reused for every particle, and only R and A are overwritten, so G and B
            // keep the layer color's values.
            var colorF = colorDefaultF;
            var buffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
            // Pinning keeps the particle array in place while raw pointers read it.
            fixed (byte* pParticlesData = particleLayer.ParticlesData)
            {
                var currentParticlePtr = (Particle1458184*)pParticlesData;
                var bufferPtr = 0;
                for (; count > 0; )
                {
                    // For example, 25000 particles give batches of 10922, 10922 and 3156.
                    var hasBufferSize = count > 10922 ? 10922 : count;
                    count -= hasBufferSize;
                    buffer.PrepareBuffer(refTx, hasBufferSize);
                    // The loop below writes four vertices per particle here, in the order 0..3.
                    var pDest = (VertexPosition2DColorFTexture*)buffer.AllocBuffer(hasBufferSize);
                    // bufferPtr is never reset, so the limit is relative to the particles already
                    // drawn.
                    var bufferLimit = bufferPtr + hasBufferSize;
                    while (bufferPtr < bufferLimit)
                    {
                        var p = currentParticlePtr[bufferPtr];
                        var ff1 = ps.FrameArray[(int)(0)];
                        colorF.R = colorDefaultF.R * p.ColorR;
                        colorF.A = colorDefaultF.A * p.ColorA;
                        // These factors map the frame's render quad onto the particle's size
                        // around its centre. With RenderSizeX 16 the half-size is 8, so each
                        // corner offset is -8 plus the frame's corner coordinate times the
                        // matching factor.
                        var fvDeltaWidth = p.RenderSizeX * ff1.InverseWidth;
                        var fvDeltaHeight = p.RenderSizeX * ff1.InverseHeight;
                        var fvDeltaSX = p.RenderSizeX * 0.5f;var fvDeltaSY = fvDeltaSX;
                        var fvDeltaX0 = -fvDeltaSX + ff1.RenderQuad.X1 * fvDeltaWidth;
                        var fvDeltaY0 = -fvDeltaSY + ff1.RenderQuad.Y1 * fvDeltaHeight;
                        var fvDeltaX1 = -fvDeltaSX + ff1.RenderQuad.X2 * fvDeltaWidth;
                        var fvDeltaY1 = -fvDeltaSY + ff1.RenderQuad.Y2 * fvDeltaHeight;
                        var fvTx = position.X + p.RenderPosition.X;
                        var fvTy = position.Y + p.RenderPosition.Y;
                        MathHelper.CosSin(MathHelper.ToRadians(p.Rotate), out var cosr, out var sinr);
                        // Together these terms apply a per-axis scale and then a rotation: x' =
                        // cos·sx·dx − sin·sy·dy and y' = sin·sx·dx + cos·sy·dy.
                        var fvScaleXdcos = cosr * scale.X;var fvScaleYdsin = -sinr * scale.Y;
                        var fvScaleXdsin = sinr * scale.X;var fvScaleYdcos = cosr * scale.Y;
                        var fvObjU0 = ff1.RenderQuad.U1;
                        var fvObjV0 = ff1.RenderQuad.V1;
                        var fvObjU1 = ff1.RenderQuad.U2;
                        var fvObjV1 = ff1.RenderQuad.V2;
                        // The corners go (X0,Y1), (X0,Y0), (X1,Y0), (X1,Y1), each paired with the
                        // UV at the same corner.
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
                        // Each particle takes four vertices, so the destination pointer steps past
                        // the whole quad.
                        pDest += 4;
                    }
                }
            }
        }
    }
}
