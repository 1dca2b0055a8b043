/*
 * Turns the particles of an IParticleSystem into textured, tinted quads in a batch buffer. Render
 * reads the live count and the array and picks each particle's sprite frame from its Frame value.
 * It sizes the quad from Size, rotates it by Rotate around the particle, and places it at the
 * render position plus the particle's emit position and offset. Nothing is drawn while
 * SpriteFrameSheet is null.
 */
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Particles;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Renderers
{
    public class ParticleRenderer
    {
        public readonly IParticleSystem ParticleSystem;
        public SpriteFrameSheet SpriteFrameSheet;

        public ParticleRenderer(IParticleSystem particleSystem)
        {
            ParticleSystem = particleSystem;
        }

        /// <summary>
        /// Writes four vertices per live particle through a raw pointer, so the AllocBuffer
        /// allocation must cover that many quads.
        /// </summary>
        public unsafe void Render(Vector2D position, ColorF color, BatchStateManager batcher)
        {
            if (SpriteFrameSheet != null)
            {
                var texture = SpriteFrameSheet.Texture;
                var particleCount = ParticleSystem.ParticleCount;
                var buffer = batcher.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
                buffer.PrepareBuffer(texture, particleCount);
                var vertices = (VertexPosition2DColorFTexture*)buffer.AllocBuffer(particleCount);
                var particles = ParticleSystem.Particles;
                var particleColor = ColorF.White;
                var frameCounnt = SpriteFrameSheet.FrameCount;
                var inverseFrameCount = SpriteFrameSheet.InverseFrameCount;
                for (var a = 0; a < particleCount; a += 1)
                {
                    var particle = particles[a];

                    // Frame is truncated and wrapped into the sheet's frame range. A negative
                    // result gets one frame count added, so -1 with 8 frames becomes 7.
                    var frameIndex = MathHelper.Mod((int)particle.Frame, frameCounnt, (float)inverseFrameCount);

                    if (frameIndex < 0)
                        frameIndex += frameCounnt;

                    // The caller's colour tints each particle by multiplying it channel by
                    // channel.
                    particleColor.R = particle.Color.R * color.R;
                    particleColor.G = particle.Color.G * color.G;
                    particleColor.B = particle.Color.B * color.B;
                    particleColor.A = particle.Color.A * color.A;

                    var spriteFrame = SpriteFrameSheet.FrameArray[frameIndex];

                    // Scales the frame's RenderQuad coordinates by Size times the inverse frame
                    // dimensions, then shifts them by half the size so the quad is centred on the
                    // particle. A quad spanning the whole frame ends up Size wide.
                    var vertexWidth = particle.Size * spriteFrame.InverseWidth;
                    var vertexHeight = particle.Size * spriteFrame.InverseHeight;
                    var groupHalfSize = particle.Size * 0.5f;
                    var vertexX1 = -groupHalfSize + (spriteFrame.RenderQuad.X1 * vertexWidth);
                    var vertexY1 = -groupHalfSize + (spriteFrame.RenderQuad.Y1 * vertexHeight);
                    var vertexX2 = -groupHalfSize + (spriteFrame.RenderQuad.X2 * vertexWidth);
                    var vertexY2 = -groupHalfSize + (spriteFrame.RenderQuad.Y2 * vertexHeight);
                    // The world position combines the caller's offset, the fixed emit position and
                    // the distance travelled.
                    var wx = position.X + particle.Position.X + particle.EmitPosition.X;
                    var wy = position.Y + particle.Position.Y + particle.EmitPosition.Y;

                    // Each corner is rotated about the particle centre with the standard 2D
                    // rotation x·cos − y·sin, x·sin + y·cos.
                    MathHelper.CosSin(MathHelper.ToRadians(particle.Rotate), out float costValue, out float sinValue);

                    var u1 = spriteFrame.RenderQuad.U1;
                    var v1 = spriteFrame.RenderQuad.V1;
                    var u2 = spriteFrame.RenderQuad.U2;
                    var v2 = spriteFrame.RenderQuad.V2;
                    // The corners go round the rectangle as (X1,Y2), (X1,Y1), (X2,Y1), (X2,Y2),
                    // each paired with its matching U and V. Reordering the corners therefore
                    // means moving their texture coordinates with them.
                    ref var v = ref vertices[0];
                    v.Position.X = wx + (costValue * vertexX1 + -sinValue * vertexY2);
                    v.Position.Y = wy + (sinValue * vertexX1 + costValue * vertexY2);
                    v.TextureCoordinates.X = u1;
                    v.TextureCoordinates.Y = v2;
                    v.Color = particleColor;
                    v = ref vertices[1];
                    v.Position.X = wx + (costValue * vertexX1 + -sinValue * vertexY1);
                    v.Position.Y = wy + (sinValue * vertexX1 + costValue * vertexY1);
                    v.TextureCoordinates.X = u1;
                    v.TextureCoordinates.Y = v1;
                    v.Color = particleColor;
                    v = ref vertices[2];
                    v.Position.X = wx + (costValue * vertexX2 + -sinValue * vertexY1);
                    v.Position.Y = wy + (sinValue * vertexX2 + costValue * vertexY1);
                    v.TextureCoordinates.X = u2;
                    v.TextureCoordinates.Y = v1;
                    v.Color = particleColor;
                    v = ref vertices[3];
                    v.Position.X = wx + (costValue * vertexX2 + -sinValue * vertexY2);
                    v.Position.Y = wy + (sinValue * vertexX2 + costValue * vertexY2);
                    v.TextureCoordinates.X = u2;
                    v.TextureCoordinates.Y = v2;
                    v.Color = particleColor;

                    // Advances to the next particle's four vertices.
                    vertices += 4;
                }
            }
        }
    }
}
