/*
 * Turns each live particle of a layer into a textured, tinted quad and writes its four vertices
 * straight into a quad render buffer taken from the batch state manager. Particles are read as
 * Particle5750856 records from the layer's raw byte data, which stays pinned for the whole pass.
 * They go out in chunks, and each chunk is prepared and allocated on the buffer before its
 * vertices are filled. Every quad is scaled by the layer scale, rotated by the particle angle and
 * placed at the layer, emitter and particle offsets added together.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerRenderer39305288 : LayerRenderer
    {
        #region  implementation methods

        /// <summary>
        /// Only writes vertices. The color argument tints every particle, and position and scale
        /// apply to the whole layer. When the layer has no sprite frame sheet, nothing is drawn and
        /// no buffer is requested.
        /// </summary>
        public override unsafe void Render(
            Layer particleLayer,
            in Vector2D position,
            in Vector2D scale,
            in Color color,
            BatchStateManager batchStateManager
        )
        {
            SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;

            if (spriteFrameSheet == null) {
                return;
            }

            int particleCount = particleLayer.ParticlesCount;
            ColorF layerColor = new ColorF(color);
            ColorF vertexColor = layerColor;

            // The buffer is picked by the vertex layout id, which matches the
            // VertexPosition2DColorFTexture records written below.
            int quadRenderBufferIntType = Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType;
            IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(quadRenderBufferIntType);

            // Pinning keeps the byte array from moving while raw pointers into it are in use.
            fixed (byte* lParticlesData = particleLayer.ParticlesData) {
                Particle5750856* particleArray = (Particle5750856*)lParticlesData;
                int particleIndex = 0;

                while (particleCount > 0) {
                    // A chunk holds at most 10922 particles, so 25000 particles go out as 10922,
                    // 10922 and 3156, each with its own PrepareBuffer and AllocBuffer call.
                    int renderCount = particleCount > 10922 ? 10922 : particleCount;
                    particleCount -= renderCount;
                    quadRenderBuffer.PrepareBuffer(spriteFrameSheet.Texture, renderCount);
                    // The space returned is filled four vertices per particle, and destBuffer
                    // moves forward by four after each quad.
                    VertexPosition2DColorFTexture* destBuffer = (VertexPosition2DColorFTexture*)quadRenderBuffer.AllocBuffer(renderCount);

                    int frameCount = spriteFrameSheet.FrameCount;
                    double frameCountInv = spriteFrameSheet.InverseFrameCount;
                    int limitIndex = particleIndex + renderCount;

                    while (particleIndex < limitIndex) {
                        Particle5750856* particleRef = &particleArray[particleIndex];
                        // The particle frame is wrapped into the sheet. A negative remainder is
                        // shifted up by frameCount, so with 8 frames a remainder of -1 selects
                        // frame 7.
                        int frameIndex = MathHelper.Mod((int)((*particleRef).Frame), frameCount, frameCountInv);

                        if (frameIndex < 0) {
                            frameIndex += frameCount;
                        }

                        SpriteFrame frame = spriteFrameSheet.FrameArray[frameIndex];
                        // Each channel is the layer color times the particle color, so a layer
                        // alpha of 0.5 halves every particle's alpha.
                        vertexColor.R = layerColor.R * (*particleRef).ColorR;
                        vertexColor.G = layerColor.G * (*particleRef).ColorG;
                        vertexColor.B = layerColor.B * (*particleRef).ColorB;
                        vertexColor.A = layerColor.A * (*particleRef).ColorA;
                        float scaleX = (*particleRef).SizeX * frame.InverseWidth;
                        float scaleY = (*particleRef).SizeX * frame.InverseHeight;
                        float halfWidth = (*particleRef).SizeX * 0.5f;
                        float halfHeight = halfWidth;
                        // Corners are offsets from the particle centre: the frame's render quad,
                        // scaled from frame units to particle size, is moved back by half the size
                        // so it sits around the centre.
                        float left = -halfWidth + frame.RenderQuad.X1 * scaleX;
                        float top = -halfHeight + frame.RenderQuad.Y1 * scaleY;
                        float right = -halfWidth + frame.RenderQuad.X2 * scaleX;
                        float bottom = -halfHeight + frame.RenderQuad.Y2 * scaleY;
                        // The centre is the layer position plus the point where the particle was
                        // emitted plus how far it has moved since.
                        float positionX = position.X + (*particleRef).EmitPosition.X + (*particleRef).Position.X;
                        float positionY = position.Y + (*particleRef).EmitPosition.Y + (*particleRef).Position.Y;

                        // Rotate is in degrees. The matrix scales a corner by the layer scale
                        // first and then rotates it.
                        MathHelper.CosSin(MathHelper.ToRadians((*particleRef).Rotate), out float cos, out float sin);
                        float m11 = cos * scale.X;
                        float m12 = -sin * scale.Y;
                        float m21 = sin * scale.X;
                        float m22 = cos * scale.Y;

                        float u1 = frame.RenderQuad.U1;
                        float v1 = frame.RenderQuad.V1;
                        float u2 = frame.RenderQuad.U2;
                        float v2 = frame.RenderQuad.V2;

                        // Vertices go bottom-left, top-left, top-right, bottom-right, with U1 and
                        // U2 on the left and right edges and V1 on the top and V2 on the bottom.
                        destBuffer->Position.X = positionX + (m11 * left + m12 * bottom);
                        destBuffer->Position.Y = positionY + (m21 * left + m22 * bottom);
                        destBuffer->TextureCoordinates.X = u1;
                        destBuffer->TextureCoordinates.Y = v2;
                        destBuffer->Color = vertexColor;

                        destBuffer[1].Position.X = positionX + (m11 * left + m12 * top);
                        destBuffer[1].Position.Y = positionY + (m21 * left + m22 * top);
                        destBuffer[1].TextureCoordinates.X = u1;
                        destBuffer[1].TextureCoordinates.Y = v1;
                        destBuffer[1].Color = vertexColor;

                        destBuffer[2].Position.X = positionX + (m11 * right + m12 * top);
                        destBuffer[2].Position.Y = positionY + (m21 * right + m22 * top);
                        destBuffer[2].TextureCoordinates.X = u2;
                        destBuffer[2].TextureCoordinates.Y = v1;
                        destBuffer[2].Color = vertexColor;

                        destBuffer[3].Position.X = positionX + (m11 * right + m12 * bottom);
                        destBuffer[3].Position.Y = positionY + (m21 * right + m22 * bottom);
                        destBuffer[3].TextureCoordinates.X = u2;
                        destBuffer[3].TextureCoordinates.Y = v2;
                        destBuffer[3].Color = vertexColor;

                        particleIndex++;
                        destBuffer += 4;
                    }
                }
            }
        }
        #endregion
    }
}
