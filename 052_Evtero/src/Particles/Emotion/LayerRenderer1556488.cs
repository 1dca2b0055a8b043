/*
 * Emits one rotated, textured quad per particle into a batched quad buffer. The layer's byte array
 * is pinned and read as Particle1556488 records. Records are processed in batches whose buffer
 * space is prepared and allocated first. Quads use frame 0 and are positioned, rotated and scaled
 * per particle. The layer color is fully modulated, with all four channels multiplied by the
 * particle's own color.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerRenderer1556488 : LayerRenderer
    {
        public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
        {
            var frameSheet = particleLayer.SpriteFrameSheet;
            // With no frame sheet the method returns at once.
            if (frameSheet == null)
                return;
            var texture = frameSheet.Texture;
            int particleRemain = particleLayer.ParticlesCount;
            var colorF = new ColorF(color);
            // All four channels are rewritten per particle, so no color carries over from one
            // particle to the next.
            var colorOut = colorF;

            var renderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
            // The pin holds for the whole loop, and unchecked indexing requires at least
            // ParticlesCount records.
            fixed (byte* particleDataPtr = particleLayer.ParticlesData)
            {
                var particleDataPtrTyped = (Particle1556488*)particleDataPtr;
                int particleIndex = 0;
                while (particleRemain > 0)
                {
                    // Batches are capped at 10922 quads: 10923 particles give 10922 and then 1.
                    int quadCount = particleRemain > 10922 ? 10922 : particleRemain;
                    particleRemain -= quadCount;
                    renderBuffer.PrepareBuffer(texture, quadCount);
                    // Each particle consumes four consecutive vertices of this allocation.
                    var vertexPtr = (VertexPosition2DColorFTexture*)(void*)renderBuffer.AllocBuffer(quadCount);
                    int renderCountEnd = particleIndex + quadCount;
                    while (particleIndex < renderCountEnd)
                    {
                        var particlePtr = &particleDataPtrTyped[particleIndex];
                        // Every particle reads frame 0.
                        var frame = frameSheet.FrameArray[0];
                        colorOut.R = colorF.R * particlePtr->ColorR;
                        colorOut.G = colorF.G * particlePtr->ColorG;
                        colorOut.B = colorF.B * particlePtr->ColorB;
                        // The layer color is multiplied channel by channel: a layer color of (1,
                        // 0.5, 1, 1) and a particle color of (0.5, 1, 1, 0.5) give (0.5, 0.5, 1,
                        // 0.5).
                        colorOut.A = colorF.A * particlePtr->ColorA;
                        float scaleX = particlePtr->RenderSizeX*frame.InverseWidth;
                        float scaleY = particlePtr->RenderSizeX*frame.InverseHeight;
                        float radiusScale = particlePtr->RenderSizeX*0.5f; 
                        float radiusY = radiusScale;
                        // The quad is centered on the particle. RenderSizeX 64 with InverseWidth
                        // 1/64, X1 0 and X2 64 gives X from -32 to 32.
                        float xyX1 = -radiusScale + frame.RenderQuad.X1 *scaleX;
                        float xyY1 = -radiusY + frame.RenderQuad.Y1 *scaleY;
                        float xyX2 = -radiusScale + frame.RenderQuad.X2 *scaleX;
                        float xyY2 = -radiusY + frame.RenderQuad.Y2 *scaleY;
                        float finalX = position.X + particlePtr->RenderPosition.X;
                        float finalY = position.Y + particlePtr->RenderPosition.Y;
                        // Each particle's own Rotate value feeds cosine and sine.
                        MathHelper.CosSin(MathHelper.ToRadians(particlePtr->Rotate),out float rotCos,out float rotSin);
                        // The scale is applied before the rotation, giving final + (cos*sx*x -
                        // sin*sy*y, sin*sx*x + cos*sy*y).
                        float matA = rotCos * scale.X;
                        float matB = -rotSin * scale.Y;
                        float matC = rotSin * scale.X;
                        float matD = rotCos * scale.Y;
                        float uvU1 = frame.RenderQuad.U1;
                        float uvV1 = frame.RenderQuad.V1;
                        float uvU2 = frame.RenderQuad.U2;
                        float uvV2 = frame.RenderQuad.V2;
                        // The order is (x1,y2), (x1,y1), (x2,y1), (x2,y2), and the texture
                        // coordinates follow the same corners.
                        vertexPtr->Position.X = finalX + (matA * xyX1 + matB * xyY2);
                        vertexPtr->Position.Y = finalY + (matC * xyX1 + matD * xyY2);
                        vertexPtr->TextureCoordinates.X = uvU1;
                        vertexPtr->TextureCoordinates.Y = uvV2;
                        vertexPtr->Color = colorOut;
                        vertexPtr[1].Position.X = finalX + (matA * xyX1 + matB * xyY1);
                        vertexPtr[1].Position.Y = finalY + (matC * xyX1 + matD * xyY1);
                        vertexPtr[1].TextureCoordinates.X = uvU1;
                        vertexPtr[1].TextureCoordinates.Y = uvV1;
                        vertexPtr[1].Color = colorOut;
                        vertexPtr[2].Position.X = finalX + (matA * xyX2 + matB * xyY1);
                        vertexPtr[2].Position.Y = finalY + (matC * xyX2 + matD * xyY1);
                        vertexPtr[2].TextureCoordinates.X = uvU2;
                        vertexPtr[2].TextureCoordinates.Y = uvV1;
                        vertexPtr[2].Color = colorOut;
                        vertexPtr[3].Position.X = finalX + (matA * xyX2 + matB * xyY2);
                        vertexPtr[3].Position.Y = finalY + (matC * xyX2 + matD * xyY2);
                        vertexPtr[3].TextureCoordinates.X = uvU2;
                        vertexPtr[3].TextureCoordinates.Y = uvV2;
                        vertexPtr[3].Color = colorOut;
                        particleIndex++;
                        // particleIndex persists across batches so the following batch picks up
                        // where this one ended.
                        vertexPtr += 4;
                    }
                    
                }
            }
        }
    }
}
