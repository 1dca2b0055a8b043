/*
 * Renders a layer's particles as rotated square quads from frame 0 of the sprite sheet, with
 * green, blue and alpha tinted per particle and red left at the layer color. The method reads
 * Particle1540096 structs from the pinned byte buffer, fills the quad render buffer in batches of
 * up to 10922 quads, and writes four vertices for each particle: corners offset from the center,
 * scaled, rotated by the particle's angle in degrees, then moved to the caller's position plus the
 * particle's own.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerRenderer1540096 : LayerRenderer
    {
        public override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
        {
            SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
            // Nothing can be drawn without a sprite sheet, so the method returns early.
            if (spriteFrameSheet is null)
                return;
            Texture2D texture = spriteFrameSheet.Texture;
            int particlesCount = particleLayer.ParticlesCount;
            ColorF color2 = new ColorF(color);
            // color3 inherits the layer color; only G, B and A are replaced per particle, so R is
            // the same on every quad.
            ColorF color3 = color2;
            IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
            fixed (byte* particlesData = particleLayer.ParticlesData)
            {
                // Assumes the byte buffer holds ParticlesCount packed Particle1540096 structs;
                // pinning keeps it in place during the loop.
                Particle1540096* ptr2 = (Particle1540096*)particlesData;
                int num = 0;
                while (particlesCount > 0)
                {
                    // Batch size is at most 10922; a count of 5 is one batch of 5, and 0 skips the
                    // loop entirely.
                    int num2 = (particlesCount > 10922) ? 10922 : particlesCount;
                    particlesCount -= num2;
                    quadRenderBuffer.PrepareBuffer(texture, num2);
                    // AllocBuffer must return room for four vertices per particle in this batch.
                    VertexPosition2DColorFTexture* ptr3 = (VertexPosition2DColorFTexture*)(void*)quadRenderBuffer.AllocBuffer(num2);
                    int i = num + num2;
                    while (num < i)
                    {
                        Particle1540096* ptr4 = ptr2 + num;
                        SpriteFrame spriteFrame = spriteFrameSheet.FrameArray[0];
                        color3.G = color2.G * ptr4->ColorG;
                        color3.B = color2.B * ptr4->ColorB;
                        // Per-channel multiply: layer alpha 1.0 with ColorA 0.25 gives alpha 0.25
                        // on this quad.
                        color3.A = color2.A * ptr4->ColorA;
                        // RenderSizeX is used for width and height alike; num5 is half that side
                        // and centers the quad on the particle.
                        float num3 = ptr4->RenderSizeX * spriteFrame.InverseWidth;
                        float num4 = ptr4->RenderSizeX * spriteFrame.InverseHeight;
                        float num5 = ptr4->RenderSizeX * 0.5f;
                        float num6 = num5;
                        float num7 = 0f - num5 + spriteFrame.RenderQuad.X1 * num3;
                        float num8 = 0f - num6 + spriteFrame.RenderQuad.Y1 * num4;
                        float num9 = 0f - num5 + spriteFrame.RenderQuad.X2 * num3;
                        float num10 = 0f - num6 + spriteFrame.RenderQuad.Y2 * num4;
                        float num11 = position.X + ptr4->RenderPosition.X;
                        float num12 = position.Y + ptr4->RenderPosition.Y;
                        // The particle's Rotate is taken in degrees, and s and s2 are used as its
                        // cosine and sine.
                        MathHelper.CosSin(MathHelper.ToRadians(ptr4->Rotate), out float s, out float s2);
                        // The matrix scales the offsets, then rotates them; at 0 degrees s is 1
                        // and s2 is 0, leaving only scale.X and scale.Y.
                        float num13 = s * scale.X;
                        float num14 = 0f - s2 * scale.Y;
                        float num15 = s2 * scale.X;
                        float num16 = s * scale.Y;
                        float u = spriteFrame.RenderQuad.U1;
                        float v = spriteFrame.RenderQuad.V1;
                        float u2 = spriteFrame.RenderQuad.U2;
                        float v2 = spriteFrame.RenderQuad.V2;
                        // Corner order (X1,Y2), (X1,Y1), (X2,Y1), (X2,Y2) with UVs (U1,V2),
                        // (U1,V1), (U2,V1), (U2,V2).
                        ptr3->Position.X = num11 + (num13 * num7 + num14 * num10);
                        ptr3->Position.Y = num12 + (num15 * num7 + num16 * num10);
                        ptr3->TextureCoordinates.X = u;
                        ptr3->TextureCoordinates.Y = v2;
                        ptr3->Color = color3;
                        ptr3[1].Position.X = num11 + (num13 * num7 + num14 * num8);
                        ptr3[1].Position.Y = num12 + (num15 * num7 + num16 * num8);
                        ptr3[1].TextureCoordinates.X = u;
                        ptr3[1].TextureCoordinates.Y = v;
                        ptr3[1].Color = color3;
                        ptr3[2].Position.X = num11 + (num13 * num9 + num14 * num8);
                        ptr3[2].Position.Y = num12 + (num15 * num9 + num16 * num8);
                        ptr3[2].TextureCoordinates.X = u2;
                        ptr3[2].TextureCoordinates.Y = v;
                        ptr3[2].Color = color3;
                        ptr3[3].Position.X = num11 + (num13 * num9 + num14 * num10);
                        ptr3[3].Position.Y = num12 + (num15 * num9 + num16 * num10);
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
