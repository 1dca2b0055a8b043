/*
 * Turns every particle of a layer into one textured quad and writes its four vertices straight
 * into a batched quad buffer. The layer's raw byte array is pinned and read as Particle1130568
 * records. They are handled in capped batches, and each batch gets buffer space before it is
 * filled. Quads use sheet frame 0 and have no rotation. Each takes the layer color with red and
 * blue multiplied per particle.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerRenderer1130568 : LayerRenderer
    {
        public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
        {
            var frameSheet = particleLayer.SpriteFrameSheet;
            // With no frame sheet nothing is drawn and no quad buffer is requested.
            if (frameSheet == null)
                return;
            var texture = frameSheet.Texture;
            int particleRemain = particleLayer.ParticlesCount;
            var colorF = new ColorF(color);
            // colorOut starts as the layer color. Only R and B are rewritten per particle, so G
            // and A keep the layer's values.
            var colorOut = colorF;

            var renderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
            // Pinning keeps the array from moving while pointers into it are live. Indexing is
            // plain pointer arithmetic, so ParticlesData must hold at least ParticlesCount
            // records.
            fixed (byte* particleDataPtr = particleLayer.ParticlesData)
            {
                var particleDataPtrTyped = (Particle1130568*)particleDataPtr;
                int particleIndex = 0;
                while (particleRemain > 0)
                {
                    // Caps each batch at 10922 quads: 25000 particles give batches of 10922, 10922
                    // and 3156, and a count of zero skips the loop.
                    int quadCount = particleRemain > 10922 ? 10922 : particleRemain;
                    particleRemain -= quadCount;
                    renderBuffer.PrepareBuffer(texture, quadCount);
                    // PrepareBuffer has already been given the texture and count. The inner loop
                    // fills this region as quadCount groups of four vertices.
                    var vertexPtr = (VertexPosition2DColorFTexture*)(void*)renderBuffer.AllocBuffer(quadCount);
                    int renderCountEnd = particleIndex + quadCount;
                    while (particleIndex < renderCountEnd)
                    {
                        var particlePtr = &particleDataPtrTyped[particleIndex];
                        // Every particle uses frame 0, and the sheet's other frames are never
                        // read.
                        var frame = frameSheet.FrameArray[0];
                        colorOut.R = colorF.R * particlePtr->ColorR;
                        colorOut.B = colorF.B * particlePtr->ColorB;
                        float scaleX = particlePtr->RenderSizeX*frame.InverseWidth;
                        float scaleY = particlePtr->RenderSizeX*frame.InverseHeight;
                        float radiusScale = particlePtr->RenderSizeX*0.5f; 
                        float radiusY = radiusScale;
                        // Corners are centered on the particle. RenderSizeX 32, InverseWidth 1/64,
                        // X1 0 and X2 64 give scaleX 0.5, xyX1 -16 and xyX2 16. The Y extent is
                        // also driven by RenderSizeX.
                        float xyX1 = -radiusScale + frame.RenderQuad.X1 *scaleX;
                        float xyY1 = -radiusY + frame.RenderQuad.Y1 *scaleY;
                        float xyX2 = -radiusScale + frame.RenderQuad.X2 *scaleX;
                        float xyY2 = -radiusY + frame.RenderQuad.Y2 *scaleY;
                        float finalX = position.X + particlePtr->RenderPosition.X;
                        float finalY = position.Y + particlePtr->RenderPosition.Y;
                        // matB and matC are zero, so each corner lands at final + (scale.X * x,
                        // scale.Y * y).
                        float matA = 1f * scale.X;
                        float matB = -0f * scale.Y;
                        float matC = 0f * scale.X;
                        float matD = 1f * scale.Y;
                        float uvU1 = frame.RenderQuad.U1;
                        float uvV1 = frame.RenderQuad.V1;
                        float uvU2 = frame.RenderQuad.U2;
                        float uvV2 = frame.RenderQuad.V2;
                        // Corners go out as (x1,y2), (x1,y1), (x2,y1), (x2,y2), each paired with
                        // the matching U and V.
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
                        // particleIndex is not reset between batches, so the next batch resumes at
                        // the following particle.
                        vertexPtr += 4;
                    }
                    
                }
            }
        }
    }
}
