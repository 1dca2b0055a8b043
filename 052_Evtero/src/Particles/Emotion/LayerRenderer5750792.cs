/*
 * Draws each particle of a layer as a rotated, scaled, textured quad, picking its sprite frame by
 * wrapping the particle's Frame value into the sheet's frame count. Particles are read directly
 * from the layer's bytes in chunks of at most 10922; each chunk prepares the buffer with the
 * sheet's single texture and then writes four vertices per particle. All four color channels are
 * the caller's color times the particle's color.
 */
namespace Evtero.Particles.Emotion
{
    using System.Runtime.CompilerServices;
    using Evtero.Graphics;
    using Evtero.Graphics.Batching;
    using Evtero.Sprite;
    using Evtero.Utils;

    public class LayerRenderer5750792 : LayerRenderer
    {
        public unsafe override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
        {
            SpriteFrameSheet frameSheet = particleLayer.SpriteFrameSheet;
            // A layer with no frame sheet is skipped, since the texture and frames both come from
            // it.
            if (frameSheet is null)
            {
                return;
            }
            var texture = frameSheet.Texture;
            var particlesCount = particleLayer.ParticlesCount;
            var colorf = new ColorF(color);
            // Every channel is rewritten per particle, so this copy matters only as a starting
            // value.
            var renderColor = colorf;

            var renderBuffer = batchStateManager.UseQuadRenderBuffer((int)Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);

            fixed (byte* bytesPtr = particleLayer.ParticlesData)
            {
                // The pinned bytes are indexed as particle structs without a length check;
                // ParticlesData must hold ParticlesCount of them.
                var ptr = (Particle5750792*)bytesPtr;
                int index = 0;
                while (particlesCount > 0)
                {
                    // With 10922 particles there is exactly one full chunk; with 10930 the second
                    // chunk holds 8.
                    int spawnCount = particlesCount > 10922 ? 10922 : particlesCount;
                    particlesCount -= spawnCount;
                    renderBuffer.PrepareBuffer(texture, spawnCount);
                    // Frame count and inverse come from the sheet once per chunk and feed the Mod
                    // call for each particle.
                    var vertexesPtr = (VertexPosition2DColorFTexture*)renderBuffer.AllocBuffer(spawnCount); var frameCount = frameSheet.FrameCount;
                    var inverseFrameCount = frameSheet.InverseFrameCount;
                    // batchEnd is absolute because index carries on across chunks.
                    var batchEnd = index + spawnCount;
                    while (index < batchEnd)
                    {
                        var particlePtr = &ptr[index];
                        // Frame is cast to int and wrapped, so a particle whose frame counter runs
                        // past the last frame cycles back into the sheet.
                        int frameIndex=MathHelper.Mod((int)particlePtr->Frame,frameCount,inverseFrameCount);
                        // A negative Mod result is brought into range: -2 with 5 frames becomes 3.
                        if (frameIndex < 0)
                        {
                            frameIndex += frameCount;
                        }
                        // The selected frame supplies the quad offsets, size divisors and UVs for
                        // this particle only.
                        SpriteFrame frame=frameSheet.FrameArray[frameIndex];
                        (renderColor.R, renderColor.G, renderColor.B, renderColor.A) = (colorf.R * particlePtr->ColorR, colorf.G * particlePtr->ColorG, colorf.B * particlePtr->ColorB, colorf.A * particlePtr->ColorA);

                        float sizeWidthScaleRate = particlePtr->RenderSizeX * frame.InverseWidth, sizeHeightScaleRate = particlePtr->RenderSizeX * frame.InverseHeight;
                        // hh equals hw, so RenderSizeX sets the extent on both axes.
                        float hw = particlePtr->RenderSizeX * 0.5f, hh = hw;
                        // Subtracting the half size centres the frame's quad on the particle
                        // position.
                        float rqWidth1 = -hw + frame.RenderQuad.X1 * sizeWidthScaleRate, rqHeight1 = -hh + frame.RenderQuad.Y1 * sizeHeightScaleRate;
                        float rqWidth2 = -hw + frame.RenderQuad.X2 * sizeWidthScaleRate, rqHeight2 = -hh + frame.RenderQuad.Y2 * sizeHeightScaleRate;
                        // The layer position and particle offset are added after scaling and
                        // rotation, so neither is scaled.
                        float posX = position.X + particlePtr->RenderPosition.X, posY = position.Y + particlePtr->RenderPosition.Y;
                        // Rotate is in degrees; ToRadians converts it before the cosine and sine
                        // are taken.
                        MathHelper.CosSin(MathHelper.ToRadians(particlePtr->Rotate), out var cos, out var sin);
                        // With Rotate 90, a local corner (w, h) ends at (-sy·h, sx·w) relative to
                        // the particle.
                        float xcos = cos * scale.X, xsin = -sin * scale.Y, ysin = sin * scale.X, ycos = cos * scale.Y;
                        float u1 = frame.RenderQuad.U1, v1 = frame.RenderQuad.V1;
                        float u2 = frame.RenderQuad.U2, v2 = frame.RenderQuad.V2;
                        // Corner order is (X1, Y2), (X1, Y1), (X2, Y1), (X2, Y2), each written
                        // with its matching UV.
                        vertexesPtr->Position.X = posX + (xcos * rqWidth1 + xsin * rqHeight2);
                        vertexesPtr->Position.Y = posY + (ysin * rqWidth1 + ycos * rqHeight2);
                        vertexesPtr->TextureCoordinates.X = u1;
                        vertexesPtr->TextureCoordinates.Y = v2;
                        vertexesPtr->Color = renderColor;
                        vertexesPtr[1].Position.X = posX + (xcos * rqWidth1 + xsin * rqHeight1);
                        vertexesPtr[1].Position.Y = posY + (ysin * rqWidth1 + ycos * rqHeight1);
                        vertexesPtr[1].TextureCoordinates.X = u1;
                        vertexesPtr[1].TextureCoordinates.Y = v1;
                        vertexesPtr[1].Color = renderColor;
                        vertexesPtr[2].Position.X = posX + (xcos * rqWidth2 + xsin * rqHeight1);
                        vertexesPtr[2].Position.Y = posY + (ysin * rqWidth2 + ycos * rqHeight1);
                        vertexesPtr[2].TextureCoordinates.X = u2;
                        vertexesPtr[2].TextureCoordinates.Y = v1;
                        vertexesPtr[2].Color = renderColor;
                        vertexesPtr[3].Position.X = posX + (xcos * rqWidth2 + xsin * rqHeight2);
                        vertexesPtr[3].Position.Y = posY + (ysin * rqWidth2 + ycos * rqHeight2);
                        vertexesPtr[3].TextureCoordinates.X = u2;
                        vertexesPtr[3].TextureCoordinates.Y = v2;
                        vertexesPtr[3].Color = renderColor;
                        index++;
                        // Each particle fills four vertices, so the pointer steps one quad.
                        vertexesPtr += 4;
                    }
                }
            }
        }
    }
}
