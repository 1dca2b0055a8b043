/*
 * Draws a layer's particles as rotated square quads, choosing each particle's sprite frame from
 * its Frame value and tinting red, green and alpha per particle while blue stays at the layer
 * color. Render reads Particle5685320 structs from the pinned byte buffer, emits quads in batches
 * of up to 10922 into the quad render buffer, and for each particle wraps the frame index, sizes
 * and centers the quad, scales and rotates it by the particle's angle in degrees, and moves it to
 * the caller's position plus the particle's own.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerRenderer5685320 : LayerRenderer
    {
        public override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
        {
            SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
            // No sprite sheet, no texture or frames: the method returns without drawing.
            if (spriteFrameSheet is null)
                return;
            Texture2D texture = spriteFrameSheet.Texture;
            int particlesCount = particleLayer.ParticlesCount;
            ColorF color2 = new ColorF(color);
            // color3 starts as the layer color; R, G and A are replaced per particle, and B stays
            // fixed for all quads.
            ColorF color3 = color2;
            IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
            fixed (byte* particlesData = particleLayer.ParticlesData)
            {
                // The pinned array is reinterpreted as Particle5685320 structs and must hold
                // ParticlesCount of them.
                Particle5685320* ptr2 = (Particle5685320*)particlesData;
                int num = 0;
                while (particlesCount > 0)
                {
                    // Batches are capped at 10922 quads, so 10923 particles need a second batch of
                    // 1.
                    int num2 = (particlesCount > 10922) ? 10922 : particlesCount;
                    particlesCount -= num2;
                    quadRenderBuffer.PrepareBuffer(texture, num2);
                    // Four vertices per particle must fit in the returned block; num counts
                    // particles across every batch.
                    VertexPosition2DColorFTexture* ptr3 = (VertexPosition2DColorFTexture*)(void*)quadRenderBuffer.AllocBuffer(num2);
                    // The frame count and its inverse are read per batch and used together by Mod
                    // below.
                    int frameCount = spriteFrameSheet.FrameCount;
                    double inverseFrameCount = spriteFrameSheet.InverseFrameCount;
                    int i = num + num2;
                    while (num < i)
                    {
                        Particle5685320* ptr4 = ptr2 + num;
                        // Truncating Frame 4.2 gives 4; with 3 frames, Mod wraps it to 1 if it
                        // returns the remainder.
                        int num3 = MathHelper.Mod((int)ptr4->Frame, frameCount, inverseFrameCount);
                        // Negative results such as -1 with 3 frames become 2 here, keeping the
                        // index within FrameArray.
                        if (num3 < 0)
                        {
                            num3 += frameCount;
                        }
                        SpriteFrame spriteFrame = spriteFrameSheet.FrameArray[num3];
                        color3.R = color2.R * ptr4->ColorR;
                        color3.G = color2.G * ptr4->ColorG;
                        // Alpha is tinted per particle as well, so ColorA 0 leaves a fully
                        // transparent quad that is still written.
                        color3.A = color2.A * ptr4->ColorA;
                        // The chosen frame's inverse size maps its coordinates to render units,
                        // and RenderSizeX fixes both sides of the square.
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
                        // Rotate is in degrees; s and s2 are used as its cosine and sine.
                        MathHelper.CosSin(MathHelper.ToRadians(ptr4->Rotate), out float s, out float s2);
                        // Scale is applied first, then rotation; at Rotate 90 with unit scale the
                        // offset (5, 0) becomes (0, 5).
                        float num14 = s * scale.X;
                        float num15 = 0f - s2 * scale.Y;
                        float num16 = s2 * scale.X;
                        float num17 = s * scale.Y;
                        float u = spriteFrame.RenderQuad.U1;
                        float v = spriteFrame.RenderQuad.V1;
                        float u2 = spriteFrame.RenderQuad.U2;
                        float v2 = spriteFrame.RenderQuad.V2;
                        // The four corners follow (X1,Y2), (X1,Y1), (X2,Y1), (X2,Y2) with matching
                        // UVs from the selected frame.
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
