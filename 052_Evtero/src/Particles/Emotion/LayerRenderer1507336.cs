/*
 * Emits one textured quad per particle of a layer into the batch's quad buffer, each quad rotated
 * by the particle's Rotate. The pinned particle bytes are read as Particle1507336 records in
 * chunks of at most 10922, and each chunk gets PrepareBuffer and then AllocBuffer before its
 * vertices are written, four per particle. Quads use sprite frame 0 and a square size from
 * RenderSizeX. Their color is the layer color with blue and alpha multiplied by the particle's
 * channels.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Particles.Emotion {
	public class LayerRenderer1507336 : LayerRenderer {
		public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager) {
			SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
			// No sprite sheet means no texture or frames, so the layer is skipped.
			if (spriteFrameSheet is null)
				return;
			Texture2D texture = spriteFrameSheet.Texture;
			int localCount = particleLayer.ParticlesCount;
			ColorF colorFilter = new ColorF(color);
			// Red and green are left at the layer color; only blue and alpha are multiplied below.
			ColorF colorRender = colorFilter;
			IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
			fixed (byte* particlePtrBase = particleLayer.ParticlesData) {
				var particlePtr = (Particle1507336*)particlePtrBase;
				int particleCursor = 0;
				int numBatchsLast = localCount;
				while (numBatchsLast > 0) {
					// Example: 10923 particles need two chunks, of 10922 and 1.
					int numParticlesNeeded = numBatchsLast > 10922 ? 10922 : numBatchsLast;
					numBatchsLast -= numParticlesNeeded;
					// The texture and count go to PrepareBuffer before AllocBuffer is asked for
					// the same count, and this order is repeated for each chunk.
					quadRenderBuffer.PrepareBuffer(texture, numParticlesNeeded);
					var vertexPtr = (VertexPosition2DColorFTexture*)quadRenderBuffer.AllocBuffer(numParticlesNeeded);
					int particleEnd = particleCursor + numParticlesNeeded;
					for (; particleCursor < particleEnd; ++particleCursor) {
						var ParticlePtr = &particlePtr[particleCursor];
						// Index 0 is used for every particle, so the layer shows one image
						// whatever else the sheet holds.
						SpriteFrame currentFrameDesc = spriteFrameSheet.FrameArray[0];
						colorRender.B = colorFilter.B * ParticlePtr->ColorB;
						colorRender.A = colorFilter.A * ParticlePtr->ColorA;
						float ScalarThisWidth = ParticlePtr->RenderSizeX * currentFrameDesc.InverseWidth;
						float ScalarThisHeight = ParticlePtr->RenderSizeX * currentFrameDesc.InverseHeight;
						float ScalarThisXmove = ParticlePtr->RenderSizeX * 0.5f;
						float ScalarThisYmove = ScalarThisXmove;
						// Y follows the same rule as X. With RenderSizeX 16, InverseHeight 1/32,
						// Y1 8 and Y2 24, the corners land at -4 and +4.
						float QuadVertexFromX = -ScalarThisXmove + currentFrameDesc.RenderQuad.X1 * ScalarThisWidth;
						float QuadVertexFromY = -ScalarThisYmove + currentFrameDesc.RenderQuad.Y1 * ScalarThisHeight;
						float QuadVertexToX = -ScalarThisXmove + currentFrameDesc.RenderQuad.X2 * ScalarThisWidth;
						float QuadVertexToY = -ScalarThisYmove + currentFrameDesc.RenderQuad.Y2 * ScalarThisHeight;
						float ParticleOffsetX = position.X + ParticlePtr->RenderPosition.X;
						float ParticleOffsetY = position.Y + ParticlePtr->RenderPosition.Y;
						// Each corner is scaled per axis and then rotated. Rotate 180 gives cos −1
						// and sin 0, turning (x, y) into (−scale.X·x, −scale.Y·y).
						MathHelper.CosSin(MathHelper.ToRadians(ParticlePtr->Rotate), out float cos, out float sin);
						float cosScaleX = cos * scale.X;
						float sinNegScaleY = -sin * scale.Y;
						float sinScaleX = sin * scale.X;
						float cosScaleY = cos * scale.Y;
						float textureFromU = currentFrameDesc.RenderQuad.U1;
						float textureFromV = currentFrameDesc.RenderQuad.V1;
						float textureToU = currentFrameDesc.RenderQuad.U2;
						float textureToV = currentFrameDesc.RenderQuad.V2;
						// ParticleOffset is added after rotation, so turning a particle never
						// moves its centre.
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
