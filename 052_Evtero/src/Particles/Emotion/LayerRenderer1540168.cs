/*
 * Builds one rotated, textured quad per particle of a layer in the batch's quad buffer, four
 * vertices each. The pinned particle bytes are read as Particle1540168 records and handled in
 * chunks of at most 10922, each starting with PrepareBuffer and AllocBuffer for its count. All
 * quads use sprite frame 0 and a square size from RenderSizeX. Green, blue and alpha are the layer
 * color multiplied by the particle's values.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Particles.Emotion {
	public class LayerRenderer1540168 : LayerRenderer {
		public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager) {
			SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
			// A layer without a sprite sheet is skipped and requests no buffer space.
			if (spriteFrameSheet is null)
				return;
			Texture2D texture = spriteFrameSheet.Texture;
			int localCount = particleLayer.ParticlesCount;
			ColorF colorFilter = new ColorF(color);
			// Red is never reassigned in the loop, so every quad keeps the layer color's red.
			ColorF colorRender = colorFilter;
			IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
			// The array is pinned so the pointers stay valid, and it must hold ParticlesCount
			// records, since pointer indexing is unchecked.
			fixed (byte* particlePtrBase = particleLayer.ParticlesData) {
				var particlePtr = (Particle1540168*)particlePtrBase;
				int particleCursor = 0;
				int numBatchsLast = localCount;
				while (numBatchsLast > 0) {
					// Example: 21844 particles make exactly two full chunks of 10922.
					int numParticlesNeeded = numBatchsLast > 10922 ? 10922 : numBatchsLast;
					numBatchsLast -= numParticlesNeeded;
					quadRenderBuffer.PrepareBuffer(texture, numParticlesNeeded);
					var vertexPtr = (VertexPosition2DColorFTexture*)quadRenderBuffer.AllocBuffer(numParticlesNeeded);
					int particleEnd = particleCursor + numParticlesNeeded;
					for (; particleCursor < particleEnd; ++particleCursor) {
						var ParticlePtr = &particlePtr[particleCursor];
						// Frame 0 is used for every particle, so all quads in the layer show the
						// same image.
						SpriteFrame currentFrameDesc = spriteFrameSheet.FrameArray[0];
						colorRender.G = colorFilter.G * ParticlePtr->ColorG;
						colorRender.B = colorFilter.B * ParticlePtr->ColorB;
						colorRender.A = colorFilter.A * ParticlePtr->ColorA;
						float ScalarThisWidth = ParticlePtr->RenderSizeX * currentFrameDesc.InverseWidth;
						float ScalarThisHeight = ParticlePtr->RenderSizeX * currentFrameDesc.InverseHeight;
						float ScalarThisXmove = ParticlePtr->RenderSizeX * 0.5f;
						float ScalarThisYmove = ScalarThisXmove;
						// Subtracting half of RenderSizeX centres the quad. With size 8,
						// InverseWidth 1/16, X1 4 and X2 12, the corners are -2 and +2.
						float QuadVertexFromX = -ScalarThisXmove + currentFrameDesc.RenderQuad.X1 * ScalarThisWidth;
						float QuadVertexFromY = -ScalarThisYmove + currentFrameDesc.RenderQuad.Y1 * ScalarThisHeight;
						float QuadVertexToX = -ScalarThisXmove + currentFrameDesc.RenderQuad.X2 * ScalarThisWidth;
						float QuadVertexToY = -ScalarThisYmove + currentFrameDesc.RenderQuad.Y2 * ScalarThisHeight;
						float ParticleOffsetX = position.X + ParticlePtr->RenderPosition.X;
						float ParticleOffsetY = position.Y + ParticlePtr->RenderPosition.Y;
						// Rotate is converted to radians. Scaling comes before rotation, and
						// ParticleOffset is added afterwards, so the quad turns about its own
						// centre.
						MathHelper.CosSin(MathHelper.ToRadians(ParticlePtr->Rotate), out float cos, out float sin);
						float cosScaleX = cos * scale.X;
						float sinNegScaleY = -sin * scale.Y;
						float sinScaleX = sin * scale.X;
						float cosScaleY = cos * scale.Y;
						float textureFromU = currentFrameDesc.RenderQuad.U1;
						float textureFromV = currentFrameDesc.RenderQuad.V1;
						float textureToU = currentFrameDesc.RenderQuad.U2;
						float textureToV = currentFrameDesc.RenderQuad.V2;
						// Corners go (From X, To Y), (From X, From Y), (To X, From Y), (To X, To
						// Y), each with the U and V of the same corner.
						vertexPtr->Position.X = ParticleOffsetX + (cosScaleX * QuadVertexFromX + sinNegScaleY * QuadVertexToY);
						vertexPtr->Position.Y = ParticleOffsetY + (sinScaleX * QuadVertexFromX + cosScaleY * QuadVertexToY);
						vertexPtr->TextureCoordinates.X = textureFromU;
						vertexPtr->TextureCoordinates.Y = textureToV;
						vertexPtr->Color = colorRender;
						vertexPtr[1].Position.X = ParticleOffsetX + (cosScaleX * QuadVertexFromX + sinNegScaleY * QuadVertexFromY);
						vertexPtr[1].Position.Y = ParticleOffsetY + (sinScaleX * QuadVertexFromX + cosScaleY * QuadVertexFromY);
						vertexPtr[1].TextureCoordinates.X = textureFromU;
						vertexPtr[1].TextureCoordinates.Y = textureFromV;
						vertexPtr[1].Color = colorRender;
						vertexPtr[2].Position.X = ParticleOffsetX + (cosScaleX * QuadVertexToX + sinNegScaleY * QuadVertexFromY);
						vertexPtr[2].Position.Y = ParticleOffsetY + (sinScaleX * QuadVertexToX + cosScaleY * QuadVertexFromY);
						vertexPtr[2].TextureCoordinates.X = textureToU;
						vertexPtr[2].TextureCoordinates.Y = textureFromV;
						vertexPtr[2].Color = colorRender;
						vertexPtr[3].Position.X = ParticleOffsetX + (cosScaleX * QuadVertexToX + sinNegScaleY * QuadVertexToY);
						vertexPtr[3].Position.Y = ParticleOffsetY + (sinScaleX * QuadVertexToX + cosScaleY * QuadVertexToY);
						vertexPtr[3].TextureCoordinates.X = textureToU;
						vertexPtr[3].TextureCoordinates.Y = textureToV;
						vertexPtr[3].Color = colorRender;
						// next particle
						vertexPtr += 4;
					}
				}
			}
		}
	}
}
