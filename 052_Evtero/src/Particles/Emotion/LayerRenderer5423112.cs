/*
 * Writes one textured quad per particle of a layer into the batch's quad buffer, choosing each
 * quad's sprite frame from the particle's Frame value. Particle5423112 records are read from the
 * pinned byte array in chunks of at most 10922, and for each chunk PrepareBuffer and AllocBuffer
 * run before four vertices per particle are filled. Quads are square from RenderSizeX, scaled but
 * not rotated. Red, green and alpha are the layer color times the particle's values.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Particles.Emotion {
	public class LayerRenderer5423112 : LayerRenderer {
		public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager) {
			SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
			// With no sprite sheet there are no frames to index, so nothing is drawn.
			if (spriteFrameSheet is null)
				return;
			Texture2D texture = spriteFrameSheet.Texture;
			int localCount = particleLayer.ParticlesCount;
			ColorF colorFilter = new ColorF(color);
			// Blue is never reassigned per particle, so every quad keeps the layer color's blue.
			ColorF colorRender = colorFilter;
			IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
			fixed (byte* particlePtrBase = particleLayer.ParticlesData) {
				var particlePtr = (Particle5423112*)particlePtrBase;
				int particleCursor = 0;
				int numBatchsLast = localCount;
				while (numBatchsLast > 0) {
					// Example: 15000 particles are split into 10922 and 4078.
					int numParticlesNeeded = numBatchsLast > 10922 ? 10922 : numBatchsLast;
					numBatchsLast -= numParticlesNeeded;
					quadRenderBuffer.PrepareBuffer(texture, numParticlesNeeded);
					// Four vertices per particle are written from here, so the allocation must
					// cover 4 × numParticlesNeeded vertices.
					var vertexPtr = (VertexPosition2DColorFTexture*)quadRenderBuffer.AllocBuffer(numParticlesNeeded);
					// The frame count and its inverse are read once per chunk and shared by every
					// particle in it.
					int numFrames = spriteFrameSheet.FrameCount;
					double inverseNumFrames = spriteFrameSheet.InverseFrameCount;
					int particleEnd = particleCursor + numParticlesNeeded;
					for (; particleCursor < particleEnd; ++particleCursor) {
						var ParticlePtr = &particlePtr[particleCursor];
						// Frame is truncated toward zero and reduced by the frame count. With 5
						// frames, Frame 7.6 becomes 7 and then frame 2.
						int currentFrame = MathHelper.Mod((int)ParticlePtr->Frame, numFrames, inverseNumFrames);
						// If the result is negative, as −1 would be, adding numFrames turns it
						// into 4, keeping the index inside FrameArray.
						if (currentFrame < 0)
							currentFrame += numFrames;
						SpriteFrame currentFrameDesc = spriteFrameSheet.FrameArray[currentFrame];
						colorRender.R = colorFilter.R * ParticlePtr->ColorR;
						colorRender.G = colorFilter.G * ParticlePtr->ColorG;
						colorRender.A = colorFilter.A * ParticlePtr->ColorA;
						// Both axes use RenderSizeX, so the quad is square. With size 32,
						// InverseWidth 1/32, X1 0 and X2 32, the corners are -16 and +16.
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
						// Fixed cos 1 and sin 0 cancel the cross terms, so each corner is its
						// offset times scale.X or scale.Y.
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
						// Corners go (From X, To Y), (From X, From Y), (To X, From Y), (To X, To
						// Y), each taking the U and V of the chosen frame's matching corner.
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
