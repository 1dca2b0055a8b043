#define LAYOUT_POSITION_2D_COLORF_TEXTURE
using System;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Particle Engine Renderer for Particle1228872.
    /// </summary>
    public class LayerRenderer1228872 : LayerRenderer
    {
        /// <summary>
        /// Render Layer.
        /// </summary>
        /// <param name="particleLayer"><see cref="Layer"/> to render.</param>
        /// <param name="position">Rendering position.</param>
        /// <param name="scale">Rendering scale.</param>
        /// <param name="color">Rendering blend color.</param>
        /// <param name="batchStateManager">BatchStateManager.</param>
        public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
        {
#if LAYOUT_POSITION_2D_COLORF_TEXTURE
            SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
            if (spriteFrameSheet == null)
                return;

            // Prepare
            Evtero.Graphics.Texture2D texture = spriteFrameSheet.Texture;

            int particlesCount = particleLayer.ParticlesCount;
            ColorF colorF = new ColorF(color);
            ColorF particleColorF = colorF;

            IQuadRenderBuffer vert_buffer = batchStateManager.UseQuadRenderBuffer(Evtero.Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);

            fixed(Byte* particleP = particleLayer.ParticlesData)
            {
            Particle1228872* particles = (Particle1228872*)particleP;
            int particleI = 0;
            while(particlesCount > 0)
            {
                int count = particlesCount > 10922 ? 10922 : particlesCount;
                particlesCount -= count;

                vert_buffer.PrepareBuffer(texture, count);
                Evtero.Graphics.VertexPosition2DColorFTexture* vert = (Evtero.Graphics.VertexPosition2DColorFTexture*)vert_buffer.AllocBuffer(count);

                int particleEnd = particleI + count;
                while(particleI < particleEnd)
                {
                    Particle1228872* particle = &particles[particleI];
                    SpriteFrame frame = spriteFrameSheet.FrameArray[0];

                    particleColorF.R = colorF.R * particle->ColorR;
                    particleColorF.G = colorF.G * particle->ColorG;
                    particleColorF.A = colorF.A * particle->ColorA;

                    float scaleX = particle->RenderSizeX * frame.InverseWidth;
                    float scaleY = particle->RenderSizeX * frame.InverseHeight;

                    float halfWidth = particle->RenderSizeX / 2;
                    float halfHeight = halfWidth;
                    float x1 = -halfWidth + frame.RenderQuad.X1 * scaleX;
                    float y1 = -halfHeight + frame.RenderQuad.Y1 * scaleY;
                    float x2 = -halfWidth + frame.RenderQuad.X2 * scaleX;
                    float y2 = -halfHeight + frame.RenderQuad.Y2 * scaleY;

                    float tx = position.X + particle->RenderPosition.X;
                    float ty = position.Y + particle->RenderPosition.Y;

                    float sx = 1 * scale.X;
                    float sy = -0 * scale.Y;
                    float ex = 0 * scale.X;
                    float ey = 1 * scale.Y;

                    float u1 = frame.RenderQuad.U1;
                    float v1 = frame.RenderQuad.V1;
                    float u2 = frame.RenderQuad.U2;
                    float v2 = frame.RenderQuad.V2;

                    (*vert).Position.X = tx + (sx * x1 + sy * y2);
                    (*vert).Position.Y = ty + (ex * x1 + ey * y2);
                    (*vert).TextureCoordinates.X = u1;
                    (*vert).TextureCoordinates.Y = v2;
                    (*vert).Color = particleColorF;

                    vert[1].Position.X = tx + (sx * x1 + sy * y1);
                    vert[1].Position.Y = ty + (ex * x1 + ey * y1);
                    vert[1].TextureCoordinates.X = u1;
                    vert[1].TextureCoordinates.Y = v1;
                    vert[1].Color = particleColorF;
                    
                    vert[2].Position.X = tx + (sx * x2 + sy * y1);
                    vert[2].Position.Y = ty + (ex * x2 + ey * y1);
                    vert[2].TextureCoordinates.X = u2;
                    vert[2].TextureCoordinates.Y = v1;
                    vert[2].Color = particleColorF;
                    
                    vert[3].Position.X = tx + (sx * x2 + sy * y2);
                    vert[3].Position.Y = ty + (ex * x2 + ey * y2);
                    vert[3].TextureCoordinates.X = u2;
                    vert[3].TextureCoordinates.Y = v2;
                    vert[3].Color = particleColorF;
                    
                    particleI++;
                    vert += 4;
                }
            }
            }
#endif
        }
    }
}
