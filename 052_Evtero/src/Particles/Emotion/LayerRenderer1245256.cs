/*
 * Turns each particle of a layer into one textured, colored quad of four vertices in the batch's
 * quad buffer. Render pins the layer's raw bytes, reads them as Particle1245256 records, and fills
 * the buffer chunk by chunk, calling PrepareBuffer and then AllocBuffer before each chunk is
 * written. Every quad uses sprite frame 0, takes a square size from RenderSizeX, and is scaled but
 * never rotated. Its color is the layer color with blue and alpha multiplied by the particle's own
 * values.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Particles.Emotion {
	public class LayerRenderer1245256 : LayerRenderer {
		public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager) {
			SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
			// With no sprite sheet there is neither a texture nor a frame to draw, so nothing is
			// written and no buffer space is requested.
			if (spriteFrameSheet is null)
				return;
			Texture2D texture = spriteFrameSheet.Texture;
			int localCount = particleLayer.ParticlesCount;
			ColorF colorFilter = new ColorF(color);
			// Only B and A are overwritten per particle, so R and G keep the layer color's values
			// on every quad.
			ColorF colorRender = colorFilter;
			IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
			// The byte array must hold at least ParticlesCount records, because the pointer is
			// indexed by particle number with no length check.
			fixed (byte* particlePtrBase = particleLayer.ParticlesData) {
				var particlePtr = (Particle1245256*)particlePtrBase;
				int particleCursor = 0;
				int numBatchsLast = localCount;
				while (numBatchsLast > 0) {
					// For 25000 particles the chunks are 10922, 10922 and 3156; a count of zero or
					// less skips the loop entirely.
					int numParticlesNeeded = numBatchsLast > 10922 ? 10922 : numBatchsLast;
					numBatchsLast -= numParticlesNeeded;
					quadRenderBuffer.PrepareBuffer(texture, numParticlesNeeded);
					// Each particle below writes four vertices, so the region returned here must
					// hold 4 × numParticlesNeeded of them.
					var vertexPtr = (VertexPosition2DColorFTexture*)quadRenderBuffer.AllocBuffer(numParticlesNeeded);
					int particleEnd = particleCursor + numParticlesNeeded;
					for (; particleCursor < particleEnd; ++particleCursor) {
						var ParticlePtr = &particlePtr[particleCursor];
						SpriteFrame currentFrameDesc = spriteFrameSheet.FrameArray[0];
						colorRender.B = colorFilter.B * ParticlePtr->ColorB;
						colorRender.A = colorFilter.A * ParticlePtr->ColorA;
						// RenderSizeX drives both axes, so the quad is square before scaling. With
						// RenderSizeX 32, InverseWidth 1/64, X1 0 and X2 64, the corners land at
						// -16 and +16, centred on the particle.
						float ScalarThisWidth = ParticlePtr->RenderSizeX * currentFrameDesc.InverseWidth;
						float ScalarThisHeight = ParticlePtr->RenderSizeX * currentFrameDesc.InverseHeight;
						float ScalarThisXmove = ParticlePtr->RenderSizeX * 0.5f;
						float ScalarThisYmove = ScalarThisXmove;
						float QuadVertexFromX = -ScalarThisXmove + currentFrameDesc.RenderQuad.X1 * ScalarThisWidth;
						float QuadVertexFromY = -ScalarThisYmove + currentFrameDesc.RenderQuad.Y1 * ScalarThisHeight;
						float QuadVertexToX = -ScalarThisXmove + currentFrameDesc.RenderQuad.X2 * ScalarThisWidth;
						float QuadVertexToY = -ScalarThisYmove + currentFrameDesc.RenderQuad.Y2 * ScalarThisHeight;
						float ParticleOffsetX = position.X + ParticlePtr->RenderPosition.X;
						float ParticleOffsetY = position.Y + ParticlePtr->RenderPosition.Y;
						// Fixed cos 1 and sin 0 make the cross terms zero, leaving each corner as
						// its offset times scale.X or scale.Y.
						float cos = 1f;
						float sin = 0f;
						float cosScaleX = cos * scale.X;
						float sinNegScaleY = -sin * scale.Y;
						float sinScaleX = sin * scale.X;
						float cosScaleY = cos * scale.Y;
						float textureFromU = currentFrameDesc.RenderQuad.U1;
						float textureFromV = currentFrameDesc.RenderQuad.V1;
						float textureToU = currentFrameDesc.RenderQuad.U2;
						float textureToV = currentFrameDesc.RenderQuad.V2;
						// Corners run (From X, To Y), (From X, From Y), (To X, From Y), (To X, To
						// Y), each paired with the U and V of the same corner so the image is not
						// flipped on the quad.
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
