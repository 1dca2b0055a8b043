/*
 * Turns a layer's particles into square, unrotated textured quads from frame 0 of its sprite
 * sheet, tinting the red and green channels of the layer color per particle. Particle structs are
 * read in place from the pinned byte buffer, and their quads are written in batches into vertex
 * blocks the quad render buffer allocates after each PrepareBuffer call with the sheet's texture.
 * The caller's position offsets every quad, and its scale widens the corner offsets only.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerRenderer1097800 : LayerRenderer
    {
        public override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
        {
            SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
            // A null sprite sheet ends the call before any buffer state is touched.
            if (spriteFrameSheet is null)
                return;
            Texture2D texture = spriteFrameSheet.Texture;
            int particlesCount = particleLayer.ParticlesCount;
            ColorF color2 = new ColorF(color);
            // color2 is the layer color in float form; color3 starts equal to it, and only R and G
            // are replaced per particle, so B and A stay at the layer values.
            ColorF color3 = color2;
            IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
            fixed (byte* particlesData = particleLayer.ParticlesData)
            {
                // The raw bytes are treated as an array of Particle1097800, so their length must
                // cover ParticlesCount of those structs.
                Particle1097800* ptr2 = (Particle1097800*)particlesData;
                int num = 0;
                while (particlesCount > 0)
                {
                    // Each pass takes at most 10922 particles; 11000 particles make one batch of
                    // 10922 and a second of 78.
                    int num2 = (particlesCount > 10922) ? 10922 : particlesCount;
                    particlesCount -= num2;
                    quadRenderBuffer.PrepareBuffer(texture, num2);
                    // This block must hold four vertices for each of the num2 particles, since
                    // ptr3 advances by four per particle.
                    VertexPosition2DColorFTexture* ptr3 = (VertexPosition2DColorFTexture*)(void*)quadRenderBuffer.AllocBuffer(num2);
                    int i = num + num2;
                    while (num < i)
                    {
                        Particle1097800* ptr4 = ptr2 + num;
                        SpriteFrame spriteFrame = spriteFrameSheet.FrameArray[0];
                        // Tints multiply: a layer red of 0.8 with ColorR 0.5 gives 0.4 for this
                        // quad.
                        color3.R = color2.R * ptr4->ColorR;
                        color3.G = color2.G * ptr4->ColorG;
                        // num3 and num4 map frame coordinates into render units, and num5 is half
                        // the quad's side, since RenderSizeX sizes both axes.
                        float num3 = ptr4->RenderSizeX * spriteFrame.InverseWidth;
                        float num4 = ptr4->RenderSizeX * spriteFrame.InverseHeight;
                        float num5 = ptr4->RenderSizeX * 0.5f;
                        float num6 = num5;
                        // Corner offsets from the particle center; with a side of 20, half 10,
                        // scale factor 0.5 and frame X2 of 40, the right edge is -10 + 20 = 10.
                        float num7 = 0f - num5 + spriteFrame.RenderQuad.X1 * num3;
                        float num8 = 0f - num6 + spriteFrame.RenderQuad.Y1 * num4;
                        float num9 = 0f - num5 + spriteFrame.RenderQuad.X2 * num3;
                        float num10 = 0f - num6 + spriteFrame.RenderQuad.Y2 * num4;
                        float num11 = position.X + ptr4->RenderPosition.X;
                        float num12 = position.Y + ptr4->RenderPosition.Y;
                        // Identity rotation times scale, so corners are only stretched by scale.X
                        // and scale.Y around the center.
                        float num13 = 1f * scale.X;
                        float num14 = 0f - 0f * scale.Y;
                        float num15 = 0f * scale.X;
                        float num16 = 1f * scale.Y;
                        float u = spriteFrame.RenderQuad.U1;
                        float v = spriteFrame.RenderQuad.V1;
                        float u2 = spriteFrame.RenderQuad.U2;
                        float v2 = spriteFrame.RenderQuad.V2;
                        // Vertex order is bottom-left, top-left, top-right, bottom-right in frame
                        // terms, matching (U1,V2), (U1,V1), (U2,V1), (U2,V2).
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
