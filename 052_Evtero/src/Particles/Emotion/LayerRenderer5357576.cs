/*
 * Turns each particle of a layer into a square, unrotated quad whose sprite frame comes from the
 * particle's own Frame value, with red, green and blue tinted per particle and alpha from the
 * layer color. Render reads Particle5357576 structs from the pinned particle bytes and writes
 * quads in batches of up to 10922 into blocks from the quad render buffer. Frame values wrap
 * around the sheet's frame count, so animations repeat over the frames present.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerRenderer5357576 : LayerRenderer
    {
        public override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
        {
            SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
            // Returns at once when the layer lacks a sprite sheet.
            if (spriteFrameSheet is null)
                return;
            Texture2D texture = spriteFrameSheet.Texture;
            int particlesCount = particleLayer.ParticlesCount;
            ColorF color2 = new ColorF(color);
            // R, G and B of color3 are rewritten for every particle, while A stays at the layer's
            // alpha.
            ColorF color3 = color2;
            IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
            fixed (byte* particlesData = particleLayer.ParticlesData)
            {
                // The byte buffer is viewed as Particle5357576 structs and must be at least
                // ParticlesCount of them long.
                Particle5357576* ptr2 = (Particle5357576*)particlesData;
                int num = 0;
                while (particlesCount > 0)
                {
                    // Splits work into batches of at most 10922; 21844 particles make exactly two
                    // full batches.
                    int num2 = (particlesCount > 10922) ? 10922 : particlesCount;
                    particlesCount -= num2;
                    quadRenderBuffer.PrepareBuffer(texture, num2);
                    // The returned block must take four vertices per particle, matching the ptr3
                    // += 4 stride.
                    VertexPosition2DColorFTexture* ptr3 = (VertexPosition2DColorFTexture*)(void*)quadRenderBuffer.AllocBuffer(num2);
                    // frameCount and inverseFrameCount are fetched per batch and handed to Mod as
                    // a pair.
                    int frameCount = spriteFrameSheet.FrameCount;
                    double inverseFrameCount = spriteFrameSheet.InverseFrameCount;
                    int i = num + num2;
                    while (num < i)
                    {
                        Particle5357576* ptr4 = ptr2 + num;
                        // The cast truncates Frame, e.g. 9.5 to 9; with 3 frames Mod then wraps it
                        // to 0 if it yields the remainder.
                        int num3 = MathHelper.Mod((int)ptr4->Frame, frameCount, inverseFrameCount);
                        // A negative result, such as -2 with 3 frames, becomes 1 after adding
                        // frameCount, so FrameArray is never indexed below zero.
                        if (num3 < 0)
                        {
                            num3 += frameCount;
                        }
                        SpriteFrame spriteFrame = spriteFrameSheet.FrameArray[num3];
                        // Each color channel is the product of layer and particle values: red 1.0
                        // by ColorR 0.3 gives 0.3.
                        color3.R = color2.R * ptr4->ColorR;
                        color3.G = color2.G * ptr4->ColorG;
                        color3.B = color2.B * ptr4->ColorB;
                        // The selected frame's inverse size turns frame coordinates into render
                        // units; RenderSizeX drives both sides.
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
                        // No rotation: the matrix only scales the corner offsets.
                        float num14 = 1f * scale.X;
                        float num15 = 0f - 0f * scale.Y;
                        float num16 = 0f * scale.X;
                        float num17 = 1f * scale.Y;
                        float u = spriteFrame.RenderQuad.U1;
                        float v = spriteFrame.RenderQuad.V1;
                        float u2 = spriteFrame.RenderQuad.U2;
                        float v2 = spriteFrame.RenderQuad.V2;
                        // Vertex order is (X1,Y2), (X1,Y1), (X2,Y1), (X2,Y2) with the frame's
                        // matching UV corners.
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
