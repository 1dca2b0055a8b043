/*
 * Renders a particle layer as rotated, tinted, textured quads, one per particle, written directly
 * into a batched quad buffer. Particles are read from the layer's pinned bytes in groups of at
 * most 10922. Each group prepares the buffer for the sheet's texture and allocates its quads, then
 * fills four vertices per particle. The sheet's first frame is drawn for every particle.
 */
using System.Runtime.CompilerServices;
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerRenderer1540104 : LayerRenderer
    {
        public override unsafe void Render(
                Layer particleLayer,
                in Vector2D position,
                in Vector2D scale,
                in Color color,
                BatchStateManager batchStateManager)
        {
            var spriteFrameSheet = particleLayer.SpriteFrameSheet;
            // A layer with no frame sheet returns without queuing anything.
            if (spriteFrameSheet == null) {
                return;
            }
            var texture = spriteFrameSheet.Texture;


var particlesCount = particleLayer.ParticlesCount;
var spriteFrameArray = spriteFrameSheet.FrameArray;
ColorF colorOrigin = new ColorF(color);

// Only G, B and A come from the particle; R stays the tint's red for every quad.
ColorF colorNew = colorOrigin;

var renderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
fixed (byte* particlesDataPtr = particleLayer.ParticlesData) {
    // The raw bytes are read as Particle1540104 records, so their layout must match that struct.
    var particlesData = (Particle1540104*)particlesDataPtr;
    int particleIndex = default;
    while (particlesCount > 0) {
        // Caps each group at 10922; a remainder of, say, 500 becomes a final group of 500.
        var countPreGroup = particlesCount > 10922 ? 10922 : particlesCount;
        particlesCount -= countPreGroup;

        renderBuffer.PrepareBuffer(texture, countPreGroup);
        var renderQuadPtr = (VertexPosition2DColorFTexture*)renderBuffer.AllocBuffer(countPreGroup);
        // The index does not restart per group, so the end is the current index plus the group
        // size.
        var particleIndexEnd = particleIndex + countPreGroup;
        do {
            var particleData = particlesData + particleIndex;

var spriteFrame = spriteFrameArray[0];

// The particle rendering code part can be copied from other renderer.
colorNew.G = colorOrigin.G * particleData->ColorG;
colorNew.B = colorOrigin.B * particleData->ColorB;
colorNew.A = colorOrigin.A * particleData->ColorA;
// Width and height scaling both use RenderSizeX, and the half-size offset centres the quad on the
// particle.
var xFactor = particleData->RenderSizeX * spriteFrame.InverseWidth;
var yFactor = particleData->RenderSizeX * spriteFrame.InverseHeight;
var xCoordinateCore = particleData->RenderSizeX * 0.5f;
var yCoordinateCore = xCoordinateCore;
var x1 = -xCoordinateCore + spriteFrame.RenderQuad.X1 * xFactor;
var y1 = -yCoordinateCore + spriteFrame.RenderQuad.Y1 * yFactor;
var x2 = -xCoordinateCore + spriteFrame.RenderQuad.X2 * xFactor;
var y2 = -yCoordinateCore + spriteFrame.RenderQuad.Y2 * yFactor;
var renderPositionX = position.X + particleData->RenderPosition.X;
// Positions are added after the transform, so rotation and scale act around the quad's centre.
var renderPositionY = position.Y + particleData->RenderPosition.Y;

MathHelper.CosSin(MathHelper.ToRadians(particleData->Rotate), out var cos, out var sin);

// Together these form a scale-then-rotate matrix; with an angle of 0 and scale (2,1), the corner
// (-8,8) becomes (-16,8).
var cosxScaleX = cos * scale.X;
var negativesinxScaleY = -sin * scale.Y;
var sinxScaleX = sin * scale.X;
var cosxScaleY = cos * scale.Y;

var u1 = spriteFrame.RenderQuad.U1;
var v1 = spriteFrame.RenderQuad.V1;
var u2 = spriteFrame.RenderQuad.U2;
var v2 = spriteFrame.RenderQuad.V2;

// Corners are (x1,y2), (x1,y1), (x2,y1), (x2,y2), each paired with the matching u/v, after which
// the pointer steps by 4.
renderQuadPtr->Position.X = renderPositionX + (cosxScaleX * x1 + negativesinxScaleY * y2);
renderQuadPtr->Position.Y = renderPositionY + (sinxScaleX * x1 + cosxScaleY * y2);
renderQuadPtr->TextureCoordinates.X = u1;
renderQuadPtr->TextureCoordinates.Y = v2;
renderQuadPtr->Color = colorNew;

(renderQuadPtr + 1)->Position.X = renderPositionX + (cosxScaleX * x1 + negativesinxScaleY * y1);
(renderQuadPtr + 1)->Position.Y = renderPositionY + (sinxScaleX * x1 + cosxScaleY * y1);
(renderQuadPtr + 1)->TextureCoordinates.X = u1;
(renderQuadPtr + 1)->TextureCoordinates.Y = v1;

(renderQuadPtr + 1)->Color = colorNew;

(renderQuadPtr + 2)->Position.X = renderPositionX + (cosxScaleX * x2 + negativesinxScaleY * y1);
(renderQuadPtr + 2)->Position.Y = renderPositionY + (sinxScaleX * x2 + cosxScaleY * y1);
(renderQuadPtr + 2)->TextureCoordinates.X = u2;
(renderQuadPtr + 2)->TextureCoordinates.Y = v1;

(renderQuadPtr + 2)->Color = colorNew;

(renderQuadPtr + 3)->Position.X = renderPositionX + (cosxScaleX * x2 + negativesinxScaleY * y2);
(renderQuadPtr + 3)->Position.Y = renderPositionY + (sinxScaleX * x2 + cosxScaleY * y2);
(renderQuadPtr + 3)->TextureCoordinates.X = u2;
(renderQuadPtr + 3)->TextureCoordinates.Y = v2;

(renderQuadPtr + 3)->Color = colorNew;

++particleIndex;
renderQuadPtr += 4;
            } while (particleIndex < particleIndexEnd);
        }
    }
}
    }
}
