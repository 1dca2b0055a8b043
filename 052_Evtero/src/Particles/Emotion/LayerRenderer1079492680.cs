/*
 * Turns each particle of a layer into one textured, tinted quad in a batch quad buffer. Render
 * views the layer's raw particle bytes as Particle5750856 records and splits them into chunks of
 * at most 10922. For each chunk it prepares the buffer for the sheet's texture and allocates room
 * for that many particles. Then, per particle, it picks a sprite frame, multiplies the base color
 * by the particle's color, sizes, rotates and scales the frame's quad around the particle's render
 * position, and writes four vertices.
 */
namespace Evtero.Particles.Emotion
{
    using System;
    using Evtero.Sprite;
    using Evtero.Utils;
    using Evtero.Graphics;
    using Evtero.Graphics.Batching;

    public class LayerRenderer1079492680 : LayerRenderer
    {
        /// <inheritdoc />
        public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
        {
            SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
            // A layer without a sprite sheet draws nothing, and it returns before any buffer is
            // requested.
            if (spriteFrameSheet == null) return;
            Texture2D texture = spriteFrameSheet.Texture;

            int particles = particleLayer.ParticlesCount;
            var basedColor = new ColorF(color);
            // Reused for every particle; all four channels are overwritten each iteration, so only
            // basedColor carries across.
            ColorF temporaryColor = basedColor;
            // The buffer is picked by vertex layout, and its memory is later written as
            // VertexPosition2DColorFTexture records, so the two must agree.
            IQuadRenderBuffer currentBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
            // store values
            fixed (byte* particleArray = particleLayer.ParticlesData)
            {
                Particle5750856* particles_ = (Particle5750856*)particleArray;
                // The particle index is shared by all chunks and is not reset, so each chunk
                // continues where the previous one stopped.
                int i = 0;

                while (particles > 0)
                {
                    // Example: 25000 particles are sent as chunks of 10922, 10922 and 3156.
                    int remain = particles > 10922 ? 10922 : particles;
                    particles -= remain;

                    currentBuffer.PrepareBuffer(texture, remain);
                    // The pointer advances by four vertices per particle, one per quad corner.
                    VertexPosition2DColorFTexture* worker = (VertexPosition2DColorFTexture*)(IntPtr)currentBuffer.AllocBuffer(remain);

                    int frameCount = spriteFrameSheet.FrameCount;
                    double invFrameCount = spriteFrameSheet.InverseFrameCount;

                    for (int e = i + remain; i < e; i++)
                    {
                        Particle5750856* t = &particles_[i];

                        // The frame value is truncated and wrapped by the frame count. A negative
                        // result is shifted up by frameCount, so for example -1 with 8 frames
                        // becomes 7 and indexes stay inside FrameArray.
                        int frame = MathHelper.Mod((int)t->Frame, frameCount, invFrameCount);
                        if (frame < 0) frame += frameCount;
                        SpriteFrame spr = spriteFrameSheet.FrameArray[frame];

                        #region Color
                        temporaryColor.R = basedColor.R * t->ColorR;
                        temporaryColor.G = basedColor.G * t->ColorG;
                        temporaryColor.B = basedColor.B * t->ColorB;
                        temporaryColor.A = basedColor.A * t->ColorA;
                        #endregion

                        // Both axes derive from RenderSizeX. With RenderSizeX 32 and a 64-pixel
                        // frame, the scale is 0.5, so frame pixels map onto the particle's render
                        // size.
                        float renderScaleX = t->RenderSizeX * spr.InverseWidth;
                        float renderScaleY = t->RenderSizeX * spr.InverseHeight;
                        // Half the size, so the quad is centred on the particle. With RenderSizeX
                        // 32 and a full-frame RenderQuad from 0 to 64, x1 becomes -16 and x2
                        // becomes 16.
                        float width = t->RenderSizeX * 0.5f;
                        float height = width;

                        float x1 = -width + spr.RenderQuad.X1 * renderScaleX;
                        float y1 = -height + spr.RenderQuad.Y1 * renderScaleY;
                        float x2 = -width + spr.RenderQuad.X2 * renderScaleX;
                        float y2 = -height + spr.RenderQuad.Y2 * renderScaleY;

                        // The layer's position plus the particle's own render position gives the
                        // quad's centre in output space.
                        float transformX = position.X + t->RenderPosition.X;
                        float transformY = position.Y + t->RenderPosition.Y;

                        MathHelper.CosSin(MathHelper.ToRadians(t->Rotate), out float cos, out float sin);
                        // The local corner is scaled by scale.X and scale.Y, then rotated by
                        // Rotate degrees, as the matrix [cos -sin; sin cos] with the scale folded
                        // into its columns.
                        float transformA = cos * scale.X;
                        float transformB = -sin * scale.Y;
                        float transformC = sin * scale.X;
                        float transformD = cos * scale.Y;

                        float u1 = spr.RenderQuad.U1;
                        float v1 = spr.RenderQuad.V1;
                        float u2 = spr.RenderQuad.U2;
                        float v2 = spr.RenderQuad.V2;

                        // The corners are written in the order (x1,y2), (x1,y1), (x2,y1), (x2,y2),
                        // each with the UV of the matching texture corner.
                        worker->Position.X = transformX + (transformA * x1 + transformB * y2);
                        worker->Position.Y = transformY + (transformC * x1 + transformD * y2);
                        worker->TextureCoordinates.X = u1;
                        worker->TextureCoordinates.Y = v2;
                        worker->Color = temporaryColor;
                        worker++;

                        worker->Position.X = transformX + (transformA * x1 + transformB * y1);
                        worker->Position.Y = transformY + (transformC * x1 + transformD * y1);
                        worker->TextureCoordinates.X = u1;
                        worker->TextureCoordinates.Y = v1;
                        worker->Color = temporaryColor;
                        worker++;

                        worker->Position.X = transformX + (transformA * x2 + transformB * y1);
                        worker->Position.Y = transformY + (transformC * x2 + transformD * y1);
                        worker->TextureCoordinates.X = u2;
                        worker->TextureCoordinates.Y = v1;
                        worker->Color = temporaryColor;
                        worker++;

                        worker->Position.X = transformX + (transformA * x2 + transformB * y2);
                        worker->Position.Y = transformY + (transformC * x2 + transformD * y2);
                        worker->TextureCoordinates.X = u2;
                        worker->TextureCoordinates.Y = v2;
                        worker->Color = temporaryColor;
                        worker++;
                    }
                }
            }
        }
    }
}
