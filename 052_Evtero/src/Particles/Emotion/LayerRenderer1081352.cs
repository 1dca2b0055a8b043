/*
 * Draws every particle of a layer as a square, unrotated textured quad cut from the first frame of
 * the layer's sprite sheet, with only the green channel tinted per particle. Render reads packed
 * particle structs straight from the layer's byte buffer and writes four vertices per particle
 * into blocks handed out by the quad render buffer, one block per batch.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerRenderer1081352 : LayerRenderer
    {
        public override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
        {
            SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
            // Without a sprite sheet there is neither texture nor frame, so nothing is drawn and
            // no quad buffer is requested.
            if (spriteFrameSheet is null)
                return;
            Texture2D texture = spriteFrameSheet.Texture;
            int particlesCount = particleLayer.ParticlesCount;
            ColorF color2 = new ColorF(color);
            // color3 is a working copy: only its G channel is rewritten for each particle, so R, B
            // and A keep the layer color on every quad.
            ColorF color3 = color2;
            IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
            // Pinning stops the byte array from moving while raw pointers into it are live; the
            // array must hold ParticlesCount structs of Particle1081352.
            fixed (byte* particlesData = particleLayer.ParticlesData)
            {
                Particle1081352* ptr2 = (Particle1081352*)particlesData;
                int num = 0;
                while (particlesCount > 0)
                {
                    // A batch holds at most 10922 quads, so 25000 particles go out as 10922, 10922
                    // and 3156.
                    int num2 = (particlesCount > 10922) ? 10922 : particlesCount;
                    particlesCount -= num2;
                    quadRenderBuffer.PrepareBuffer(texture, num2);
                    // Four vertices are written per particle, so this block must fit 4 * num2
                    // vertices; num keeps counting across batches while ptr3 restarts at each new
                    // block.
                    VertexPosition2DColorFTexture* ptr3 = (VertexPosition2DColorFTexture*)(void*)quadRenderBuffer.AllocBuffer(num2);
                    int i = num + num2;
                    while (num < i)
                    {
                        Particle1081352* ptr4 = ptr2 + num;
                        SpriteFrame spriteFrame = spriteFrameSheet.FrameArray[0];
                        color3.G = color2.G * ptr4->ColorG;
                        // RenderSizeX sizes both axes, so each quad is square; with size 32 and
                        // InverseWidth 1/64, num3 is 0.5, and frame X1 0 and X2 64 put the corners
                        // at -16 and 16 around the center.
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
                        // Scale-only matrix with no rotation: scale stretches the corner offsets
                        // around the center but not the particle's RenderPosition.
                        float num13 = 1f * scale.X;
                        float num14 = 0f - 0f * scale.Y;
                        float num15 = 0f * scale.X;
                        float num16 = 1f * scale.Y;
                        float u = spriteFrame.RenderQuad.U1;
                        float v = spriteFrame.RenderQuad.V1;
                        float u2 = spriteFrame.RenderQuad.U2;
                        float v2 = spriteFrame.RenderQuad.V2;
                        // Corners go (X1,Y2), (X1,Y1), (X2,Y1), (X2,Y2), each paired with the
                        // matching U and V.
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
