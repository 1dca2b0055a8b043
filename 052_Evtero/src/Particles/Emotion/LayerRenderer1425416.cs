/*
 * Writes one rotated, textured quad per particle of a layer into the batch's quad buffer.
 * Particle1425416 records are read straight from the pinned byte array in chunks of at most 10922,
 * and for each chunk PrepareBuffer and AllocBuffer are called before four vertices per particle
 * are filled in. Every quad shows sprite frame 0 at a square size from RenderSizeX, turned by the
 * particle's Rotate. It is tinted by the layer color with red, green and blue multiplied by the
 * particle.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Particles.Emotion {
	public class LayerRenderer1425416 : LayerRenderer {
		public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager) {
			SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
			// Returning early on a missing sprite sheet also means the particle data is never
			// read.
			if (spriteFrameSheet is null)
				return;
			Texture2D texture = spriteFrameSheet.Texture;
			int localCount = particleLayer.ParticlesCount;
			ColorF colorFilter = new ColorF(color);
			// Alpha is never changed per particle, so every quad carries the layer color's alpha.
			ColorF colorRender = colorFilter;
			IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
			// The byte array stays pinned while the pointers are in use and has to hold
			// ParticlesCount records, since pointer indexing has no bounds check.
			fixed (byte* particlePtrBase = particleLayer.ParticlesData) {
				var particlePtr = (Particle1425416*)particlePtrBase;
				int particleCursor = 0;
				int numBatchsLast = localCount;
				while (numBatchsLast > 0) {
					// Worked split: 30000 particles make chunks of 10922, 10922 and 8156.
					int numParticlesNeeded = numBatchsLast > 10922 ? 10922 : numBatchsLast;
					numBatchsLast -= numParticlesNeeded;
					quadRenderBuffer.PrepareBuffer(texture, numParticlesNeeded);
					var vertexPtr = (VertexPosition2DColorFTexture*)quadRenderBuffer.AllocBuffer(numParticlesNeeded);
					int particleEnd = particleCursor + numParticlesNeeded;
					for (; particleCursor < particleEnd; ++particleCursor) {
						var ParticlePtr = &particlePtr[particleCursor];
						SpriteFrame currentFrameDesc = spriteFrameSheet.FrameArray[0];
						colorRender.R = colorFilter.R * ParticlePtr->ColorR;
						colorRender.G = colorFilter.G * ParticlePtr->ColorG;
						colorRender.B = colorFilter.B * ParticlePtr->ColorB;
						// Both scalars use RenderSizeX, so width and height match. A frame
						// rectangle X1..X2 of 0..64 with InverseWidth 1/64 and size 20 becomes
						// -10..10.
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
						// Corners are scaled and rotated before ParticleOffset is added, so the
						// quad turns about the particle's centre. With Rotate 0, cos is 1 and sin
						// is 0, and only the scaling remains.
						MathHelper.CosSin(MathHelper.ToRadians(ParticlePtr->Rotate), out float cos, out float sin);
						float cosScaleX = cos * scale.X;
						float sinNegScaleY = -sin * scale.Y;
						float sinScaleX = sin * scale.X;
						float cosScaleY = cos * scale.Y;
						float textureFromU = currentFrameDesc.RenderQuad.U1;
						float textureFromV = currentFrameDesc.RenderQuad.V1;
						float textureToU = currentFrameDesc.RenderQuad.U2;
						float textureToV = currentFrameDesc.RenderQuad.V2;
						// All four corners share one color and go (From X, To Y), (From X, From
						// Y), (To X, From Y), (To X, To Y), each with the texture coordinates of
						// the same corner.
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
