/*
 * Builds one textured, tinted, rotated quad per particle of a layer and writes the vertices
 * straight into a quad render buffer taken from the batch state manager. The layer's raw particle
 * bytes are pinned and read as Particle5750856 records. The layer's sprite frame sheet supplies
 * the texture and each frame's quad and UV rectangle. Particles go out in chunks: for each chunk
 * the buffer is first prepared for the texture and count, then space is allocated, and four
 * vertices per particle are filled in particle order.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerRenderer22528072 : LayerRenderer
    {
        public override unsafe void Render(Layer particleLayer, Vector2D position, Vector2D scale, Color color, BatchStateManager batchStateManager)
        {
            SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
            // A layer with no sprite frame sheet draws nothing, and no quad buffer is requested.
            if (spriteFrameSheet == null)
                return;

            Texture2D texture2D = spriteFrameSheet.Texture;

            {
                int particlesCount = particleLayer.ParticlesCount;
                // Each vertex gets this tint times its particle's colour.
                ColorF tint = new ColorF(color);
                ColorF colorF = tint;

                int baseIndex = 0;
                IQuadRenderBuffer quadRenderBuffer;
                // Pinning keeps the particle array from moving while raw pointers into it are read
                // for the whole draw.
                fixed (byte* particlesDataPointer = particleLayer.ParticlesData)
                {
                    Particle5750856* layerParticlesPointer = (Particle5750856*)particlesDataPointer;
                    quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
                    int chunkParticlesCount;
                    while (particlesCount > 0)
                    {
                        chunkParticlesCount = particlesCount;
                        // Each chunk holds at most 10922 particles, so 25000 particles go out as
                        // 10922, 10922 and then 3156.
                        if (chunkParticlesCount > 10922)
                            chunkParticlesCount = 10922;

                        // baseIndex is not reset between chunks, so each chunk picks up at the
                        // particle where the previous one stopped.
                        particlesCount -= chunkParticlesCount;
                        quadRenderBuffer.PrepareBuffer(texture2D, chunkParticlesCount);
                        VertexPosition2DColorFTexture* vertexPointer = (VertexPosition2DColorFTexture*)
                            quadRenderBuffer.AllocBuffer(chunkParticlesCount);

                        int frameCount = spriteFrameSheet.FrameCount;
                        double inverseFrameCount = spriteFrameSheet.InverseFrameCount;
                        int limit = baseIndex + chunkParticlesCount;
                        while (baseIndex < limit)
                        {
                            Particle5750856* particle = &layerParticlesPointer[baseIndex];

                            // The float frame is truncated and wrapped into the sheet. If the
                            // remainder comes back negative, frameCount is added, so with 8 frames
                            // a remainder of -3 becomes 5.
                            int frameIndex = MathHelper.Mod((int)particle->Frame, frameCount, inverseFrameCount);
                            if (frameIndex < 0)
                                frameIndex += frameCount;
                            SpriteFrame spriteFrame = spriteFrameSheet.FrameArray[frameIndex];
                            // Each vertex colour is the caller's tint multiplied channel by
                            // channel with the particle colour; a tint alpha of 0.5 and a particle
                            // alpha of 0.8 give 0.4.
                            colorF.R = tint.R * particle->ColorR;
                            colorF.G = tint.G * particle->ColorG;
                            colorF.B = tint.B * particle->ColorB;
                            colorF.A = tint.A * particle->ColorA;

                            // These factors turn the frame's RenderQuad coordinates into particle
                            // units, and the half size then centres them. With SizeX 32 and an
                            // InverseWidth of 1/64, a RenderQuad from 0 to 64 becomes -16 to 16.
                            float sizeX = particle->SizeX * spriteFrame.InverseWidth;
                            float sizeY = particle->SizeX * spriteFrame.InverseHeight;
                            float halfSizeX = particle->SizeX * 0.5f;
                            float halfSizeY = halfSizeX;
                            float particleLeftX = -halfSizeX + spriteFrame.RenderQuad.X1 * sizeX;
                            float particleTopY = -halfSizeY + spriteFrame.RenderQuad.Y1 * sizeY;
                            float particleRightX = -halfSizeX + spriteFrame.RenderQuad.X2 * sizeX;
                            float particleBottomY = -halfSizeY + spriteFrame.RenderQuad.Y2 * sizeY;

                            // The quad centre is the draw position plus the particle's emit point
                            // plus its offset from that point.
                            float translateX = position.X + particle->EmitPosition.X + particle->Position.X;
                            float translateY = position.Y + particle->EmitPosition.Y + particle->Position.Y;
                            float rotationCos;
                            float rotationSin;
                            // Rotate is in degrees and is converted to radians before the cosine
                            // and sine are taken.
                            MathHelper.CosSin(MathHelper.ToRadians(particle->Rotate), out rotationCos, out rotationSin);

                            // These products are the rotation matrix with scale.X on local x and
                            // scale.Y on local y, so a corner (lx, ly) maps to (cos*sx*lx -
                            // sin*sy*ly, sin*sx*lx + cos*sy*ly). At 90 degrees that is (-sy*ly,
                            // sx*lx).
                            float scaleCos = rotationCos * scale.X;
                            float scaleSin = rotationSin * scale.X;
                            float scaleCos2 = rotationSin * scale.Y;
                            float scaleSin2 = rotationCos * scale.Y;

                            float u1 = spriteFrame.RenderQuad.U1;
                            float v1 = spriteFrame.RenderQuad.V1;
                            float u2 = spriteFrame.RenderQuad.U2;
                            float v2 = spriteFrame.RenderQuad.V2;

                            // Corners are written left-bottom, left-top, right-top, right-bottom,
                            // with V2 on the bottom edge and V1 on the top edge.
                            vertexPointer[0].Position.X = translateX + (scaleCos * particleLeftX - scaleCos2 * particleBottomY);
                            vertexPointer[0].Position.Y = translateY + (scaleSin * particleLeftX + scaleSin2 * particleBottomY);
                            vertexPointer[0].TextureCoordinates.X = u1;
                            vertexPointer[0].TextureCoordinates.Y = v2;
                            vertexPointer[0].Color = colorF;

                            vertexPointer[1].Position.X = translateX + (scaleCos * particleLeftX - scaleCos2 * particleTopY);
                            vertexPointer[1].Position.Y = translateY + (scaleSin * particleLeftX + scaleSin2 * particleTopY);
                            vertexPointer[1].TextureCoordinates.X = u1;
                            vertexPointer[1].TextureCoordinates.Y = v1;
                            vertexPointer[1].Color = colorF;

                            vertexPointer[2].Position.X = translateX + (scaleCos * particleRightX - scaleCos2 * particleTopY);
                            vertexPointer[2].Position.Y = translateY + (scaleSin * particleRightX + scaleSin2 * particleTopY);
                            vertexPointer[2].TextureCoordinates.X = u2;
                            vertexPointer[2].TextureCoordinates.Y = v1;
                            vertexPointer[2].Color = colorF;

                            vertexPointer[3].Position.X = translateX + (scaleCos * particleRightX - scaleCos2 * particleBottomY);
                            vertexPointer[3].Position.Y = translateY + (scaleSin * particleRightX + scaleSin2 * particleBottomY);
                            vertexPointer[3].TextureCoordinates.X = u2;
                            vertexPointer[3].TextureCoordinates.Y = v2;
                            vertexPointer[3].Color = colorF;

                            // Moves on to the next particle and the next block of four vertices.
                            baseIndex++;
                            vertexPointer += 4;
                        }
                    }
                }
            }
        }
    }
}
