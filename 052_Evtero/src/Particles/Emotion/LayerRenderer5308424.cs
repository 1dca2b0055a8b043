/*
 * Draws each particle of a layer as a square, unrotated quad whose sprite frame is picked per
 * particle from its Frame value, with only the blue channel tinted per particle. Render reads
 * Particle5308424 structs from the pinned byte buffer and emits quads in batches of up to 10922
 * into the quad render buffer. Each particle's Frame is wrapped into the sheet's frame range, so
 * an animation loops rather than running off the frame array.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerRenderer5308424 : LayerRenderer
    {
        public override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
        {
            SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
            // A layer with no sprite sheet is skipped before any buffer is selected.
            if (spriteFrameSheet is null)
                return;
            Texture2D texture = spriteFrameSheet.Texture;
            int particlesCount = particleLayer.ParticlesCount;
            ColorF color2 = new ColorF(color);
            // Only B of this working color changes per particle; R, G and A keep the layer color.
            ColorF color3 = color2;
            IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
            fixed (byte* particlesData = particleLayer.ParticlesData)
            {
                // ParticlesData must hold ParticlesCount Particle5308424 structs; fixed pins it
                // for the pointer reads.
                Particle5308424* ptr2 = (Particle5308424*)particlesData;
                int num = 0;
                while (particlesCount > 0)
                {
                    // At most 10922 quads per batch, so 12000 particles become 10922 and 1078.
                    int num2 = (particlesCount > 10922) ? 10922 : particlesCount;
                    particlesCount -= num2;
                    quadRenderBuffer.PrepareBuffer(texture, num2);
                    // Room for four vertices per particle of the batch, since ptr3 moves four
                    // vertices per particle.
                    VertexPosition2DColorFTexture* ptr3 = (VertexPosition2DColorFTexture*)(void*)quadRenderBuffer.AllocBuffer(num2);
                    // Frame count and its inverse are read once per batch and passed together to
                    // Mod.
                    int frameCount = spriteFrameSheet.FrameCount;
                    double inverseFrameCount = spriteFrameSheet.InverseFrameCount;
                    int i = num + num2;
                    while (num < i)
                    {
                        Particle5308424* ptr4 = ptr2 + num;
                        // The int cast drops the fraction, so 6.7 becomes 6; with 4 frames Mod
                        // then wraps it to 2 when it returns the remainder.
                        int num3 = MathHelper.Mod((int)ptr4->Frame, frameCount, inverseFrameCount);
                        // A negative remainder, e.g. -1 from a negative Frame with 4 frames, is
                        // shifted by frameCount to 3, keeping the index inside FrameArray.
                        if (num3 < 0)
                        {
                            num3 += frameCount;
                        }
                        SpriteFrame spriteFrame = spriteFrameSheet.FrameArray[num3];
                        color3.B = color2.B * ptr4->ColorB;
                        // Because the frame changes per particle, its size and render quad are
                        // read here for each quad; RenderSizeX sets both sides of a square.
                        float num4 = ptr4->RenderSizeX * spriteFrame.InverseWidth;
                        float num5 = ptr4->RenderSizeX * spriteFrame.InverseHeight;
                        float num6 = ptr4->RenderSizeX * 0.5f;
                        float num7 = num6;
                        float num8 = 0f - num6 + spriteFrame.RenderQuad.X1 * num4;
                        float num9 = 0f - num7 + spriteFrame.RenderQuad.Y1 * num5;
                        float num10 = 0f - num6 + spriteFrame.RenderQuad.X2 * num4;
                        float num11 = 0f - num7 + spriteFrame.RenderQuad.Y2 * num5;
                        float num12 = position.X + ptr4->RenderPosition.X;
                        float num13 = position.Y + ptr4->RenderPosition.Y;
                        // Scale-only matrix: scale stretches the corner offsets, not the particle
                        // position.
                        float num14 = 1f * scale.X;
                        float num15 = 0f - 0f * scale.Y;
                        float num16 = 0f * scale.X;
                        float num17 = 1f * scale.Y;
                        float u = spriteFrame.RenderQuad.U1;
                        float v = spriteFrame.RenderQuad.V1;
                        float u2 = spriteFrame.RenderQuad.U2;
                        float v2 = spriteFrame.RenderQuad.V2;
                        // Corners go (X1,Y2), (X1,Y1), (X2,Y1), (X2,Y2) with UVs matched to the
                        // chosen frame.
                        ptr3->Position.X = num12 + (num14 * num8 + num15 * num11);
                        ptr3->Position.Y = num13 + (num16 * num8 + num17 * num11);
                        ptr3->TextureCoordinates.X = u;
                        ptr3->TextureCoordinates.Y = v2;
                        ptr3->Color = color3;
                        ptr3[1].Position.X = num12 + (num14 * num8 + num15 * num9);
                        ptr3[1].Position.Y = num13 + (num16 * num8 + num17 * num9);
                        ptr3[1].TextureCoordinates.X = u;
                        ptr3[1].TextureCoordinates.Y = v;
                        ptr3[1].Color = color3;
                        ptr3[2].Position.X = num12 + (num14 * num10 + num15 * num9);
                        ptr3[2].Position.Y = num13 + (num16 * num10 + num17 * num9);
                        ptr3[2].TextureCoordinates.X = u2;
                        ptr3[2].TextureCoordinates.Y = v;
                        ptr3[2].Color = color3;
                        ptr3[3].Position.X = num12 + (num14 * num10 + num15 * num11);
                        ptr3[3].Position.Y = num13 + (num16 * num10 + num17 * num11);
                        ptr3[3].TextureCoordinates.X = u2;
                        ptr3[3].TextureCoordinates.Y = v2;
                        ptr3[3].Color = color3;
                        num++;
                        ptr3 += 4;
                    }
                }
            }
        }
    }
}
