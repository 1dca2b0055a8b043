/*
 * Turns a layer's particles into textured, colored quads for the batcher. The abstract base routes
 * the in-parameter Render to a by-value form, which throws NotSupportedException unless a subclass
 * overrides one of them. UniversalLayerRenderer reads the particle buffer as Particle structs and
 * writes four vertices per particle, in batches. It picks the sprite frame and the rotation from
 * the flags it was built with.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    public abstract class LayerRenderer
    {
        /// <summary>
        /// The entry point. Renderers generated with by-value arguments override the other form,
        /// which this one falls back to.
        /// </summary>
        public virtual void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color,
            BatchStateManager batcher)
            => Render(particleLayer, position, scale, color, batcher);

        public virtual void Render(Layer particleLayer, Vector2D position, Vector2D scale, Color color, BatchStateManager batcher)
            => throw new System.NotSupportedException(GetType().Name + " overrides no Render.");
    }
    public class UniversalLayerRenderer : LayerRenderer
    {
        /// <summary>
        /// Set at construction; decides whether frame animation applies and which rotation mode is
        /// used for every particle.
        /// </summary>
        private readonly ParticlesFlags _flags;
        public UniversalLayerRenderer(ParticlesFlags flags)
        {
            _flags = flags;
        }
        public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale,
            in Color color, BatchStateManager batchStateManager)
        {
            var sprite = particleLayer.SpriteFrameSheet;
            // A layer without a sprite sheet draws nothing.
            if (sprite is null)
                return;

            var texture = sprite.Texture;

            var vertexLayoutIntType = Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType;
            int particleCount = particleLayer.ParticlesCount;
            var wColor = new ColorF(color);
            var renderBuffer = batchStateManager.UseQuadRenderBuffer(vertexLayoutIntType);
            fixed (byte* pBase = particleLayer.ParticlesData)
            {
                // The buffer is indexed in steps of sizeof(Particle), so the layer's updater must
                // lay particles out as Particle structs. Only the first ParticlesCount entries are
                // read.
                var pBuffer = (Particle*)pBase;
                int offset = 0;
                while (particleCount > 0)
                {
                    // note: max number of particles per batch = 2^16 / 6
                    int batchItemCount = particleCount > 0x2AAA ? 0x2AAA : particleCount;
                    // For example, 25000 particles are drawn as batches of 10922, 10922 and 3156.
                    // The offset carries across batches, so each batch continues where the
                    // previous one stopped.
                    particleCount -= batchItemCount;

                    renderBuffer.PrepareBuffer(texture, batchItemCount);
                    var pVertex = (VertexPosition2DColorFTexture*)renderBuffer.AllocBuffer(batchItemCount);

                    var frameCount = sprite.FrameCount;
                    var inverseFrameCount = sprite.InverseFrameCount;
                    int last = offset + batchItemCount;
                    while (offset < last)
                    {
                        var pP = &pBuffer[offset]; // particle

                        int frameIndex;
                        SpriteFrame spriteFrame;
                        if ((_flags & ParticlesFlags.Frame) != 0)
                        {
                            frameIndex = MathHelper.Mod((int)pP->Frame, frameCount, inverseFrameCount);
                            // If Mod returns a negative remainder, adding frameCount brings it
                            // into range; for example, -1 with 8 frames becomes 7.
                            if (frameIndex < 0) frameIndex += frameCount;
                            spriteFrame = sprite.FrameArray[frameIndex];
                        }
                        else
                        {
                            // Without the Frame flag, every particle uses the first frame.
                            spriteFrame = sprite.FrameArray[0];
                        }

                        // The caller's color tints each particle channel by multiplication; for
                        // example, alpha 0.5 times a particle alpha of 0.8 gives 0.4.
                        var pRenderColor = new ColorF
                        {
                            R = wColor.R * pP->ColorR,
                            G = wColor.G * pP->ColorG,
                            B = wColor.B * pP->ColorB,
                            A = wColor.A * pP->ColorA,
                        };
                        // sizeX and sizeY map frame pixels to the render size. With RenderSizeX
                        // 32, InverseWidth 1/16 and a quad from X1 0 to X2 16, sizeX is 2 and the
                        // corners land at -16 and +16, centred on the particle.
                        float sizeX = pP->RenderSizeX * spriteFrame.InverseWidth;
                        float sizeY = pP->RenderSizeY * spriteFrame.InverseHeight;
                        float quadWidthUnit = pP->RenderSizeX * 0.5f;
                        float quadHeightUnit = pP->RenderSizeY * 0.5f;
                        float vertexX00 = -quadWidthUnit + spriteFrame.RenderQuad.X1 * sizeX;
                        float vertexY00 = -quadHeightUnit + spriteFrame.RenderQuad.Y1 * sizeY;
                        float vertexX10 = -quadWidthUnit + spriteFrame.RenderQuad.X2 * sizeX;
                        float vertexY10 = -quadHeightUnit + spriteFrame.RenderQuad.Y2 * sizeY;

                        // Particle positions are relative; the caller's position offsets all of
                        // them.
                        float rX = position.X + pP->RenderPosition.X;
                        float rY = position.Y + pP->RenderPosition.Y;

                        float cos = 1.0f;
                        float sin = 0.0f;
                        if ((_flags & ParticlesFlags.Rotate) != 0)
                        {
                            // Rotate is read in degrees and takes priority over RotateByDirection
                            // when both flags are set. With neither flag, cos 1 and sin 0 leave
                            // the quad unrotated.
                            MathHelper.CosSin(MathHelper.ToRadians(pP->Rotate), out cos, out sin);
                        }
                        else if ((_flags & ParticlesFlags.RotateByDirection) != 0)
                        {
                            Vector2D norm = default;
                            // The normalized direction is used directly as the cosine and sine, so
                            // the quad's X axis points along the particle's motion.
                            Vector2D.Normalize(in pP->Direction, out norm);
                            cos = norm.X;
                            sin = norm.Y;
                        }

                        // These entries equal a rotation matrix times a diagonal scale, so each
                        // corner is first scaled along its own axes and then rotated.
                        float m00 = cos * scale.X;
                        float m01 = -sin * scale.Y;
                        float m10 = sin * scale.X;
                        float m11 = cos * scale.Y;

                        float u0 = spriteFrame.RenderQuad.U1;
                        float v0 = spriteFrame.RenderQuad.V1;
                        float u1 = spriteFrame.RenderQuad.U2;
                        float v1 = spriteFrame.RenderQuad.V2;
                        // Corners are written in a cycle, (X1,Y2), (X1,Y1), (X2,Y1), (X2,Y2), each
                        // paired with the texture corner (U1,V2), (U1,V1), (U2,V1), (U2,V2).
                        pVertex[0].Position.X = rX + (m00 * vertexX00 + m01 * vertexY10);
                        pVertex[0].Position.Y = rY + (m10 * vertexX00 + m11 * vertexY10);
                        pVertex[0].TextureCoordinates.X = u0;
                        pVertex[0].TextureCoordinates.Y = v1;
                        pVertex[0].Color = pRenderColor;
                        pVertex[1].Position.X = rX + (m00 * vertexX00 + m01 * vertexY00);
                        pVertex[1].Position.Y = rY + (m10 * vertexX00 + m11 * vertexY00);
                        pVertex[1].TextureCoordinates.X = u0;
                        pVertex[1].TextureCoordinates.Y = v0;
                        pVertex[1].Color = pRenderColor;
                        pVertex[2].Position.X = rX + (m00 * vertexX10 + m01 * vertexY00);
                        pVertex[2].Position.Y = rY + (m10 * vertexX10 + m11 * vertexY00);
                        pVertex[2].TextureCoordinates.X = u1;
                        pVertex[2].TextureCoordinates.Y = v0;
                        pVertex[2].Color = pRenderColor;
                        pVertex[3].Position.X = rX + (m00 * vertexX10 + m01 * vertexY10);
                        pVertex[3].Position.Y = rY + (m10 * vertexX10 + m11 * vertexY10);
                        pVertex[3].TextureCoordinates.X = u1;
                        pVertex[3].TextureCoordinates.Y = v1;
                        pVertex[3].Color = pRenderColor;

                        offset++;
                        // Moves past this particle's four vertices.
                        pVertex += 4;
                    }
                }
            }
        }
    }
}
