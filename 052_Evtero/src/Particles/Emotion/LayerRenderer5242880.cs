/*
 * Draws each particle of a layer as one scaled, unrotated, textured quad into a batched quad
 * buffer, picking a sprite frame per particle from its Frame value. Every vertex takes the layer
 * color unchanged. Particles are read from the pinned byte array as Particle5242880 records and
 * emitted in batches of up to 10922. Each batch is opened by PrepareBuffer and filled through
 * AllocBuffer at four vertices per particle. The frame count and its inverse are read once per
 * batch and used to wrap each particle's frame index.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerRenderer5242880 : LayerRenderer
	{
		public LayerRenderer5242880()
		{
		}

		public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
			// Returns without drawing when there is no sprite sheet. ParticlesData must hold
			// ParticlesCount whole records for the pointer walk.
			if (spriteFrameSheet is null) return;
			Texture2D texture = spriteFrameSheet.Texture;
			int numberOfParticles = particleLayer.ParticlesCount;
			Color colorCurrent = color;
			// The layout requested here must match the VertexPosition2DColorTexture cast of the
			// allocated memory.
			IQuadRenderBuffer renderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorTexture.Description.IntType);
			fixed (byte* p = particleLayer.ParticlesData)
			{
				Particle5242880* p1 = (Particle5242880*)p;
				for (int I = 0; numberOfParticles > 0;)
				{
					// With a cap of 10922, 10923 particles give one full batch and a second batch
					// of one.
					int numberOfParticles_Buffer = numberOfParticles > 10922 ? 10922 : numberOfParticles;
					numberOfParticles -= numberOfParticles_Buffer;
					renderBuffer.PrepareBuffer(texture, numberOfParticles_Buffer);
					VertexPosition2DColorTexture* p2 = (VertexPosition2DColorTexture*)renderBuffer.AllocBuffer(numberOfParticles_Buffer);
					// The count and its inverse are passed together to Mod for each particle in
					// the batch.
					int renderFrame = spriteFrameSheet.FrameCount;
					double renderInverseFrame = spriteFrameSheet.InverseFrameCount;
					int Limit = I + numberOfParticles_Buffer;
					for (; I < Limit; I++)
					{
						Particle5242880* p1Local = &p1[I];
						var indexFrame = MathHelper.Mod((int)p1Local->Frame, renderFrame, renderInverseFrame);
						// A negative remainder is shifted up by the frame count, so a result of -1
						// with 8 frames becomes frame 7.
						if (indexFrame < 0) indexFrame += renderFrame;
						SpriteFrame frame = spriteFrameSheet.FrameArray[indexFrame];
						// The offsets come from the chosen frame's RenderQuad, so frames whose
						// RenderQuad differ give quads of different extent at the same
						// RenderSizeX.
						float invW = p1Local->RenderSizeX * frame.InverseWidth;
						float invH = p1Local->RenderSizeX * frame.InverseHeight;
						float halfW = p1Local->RenderSizeX * 0.5f;
						float halfH = halfW;
						float right = -halfW + frame.RenderQuad.X1 * invW;
						float top = -halfH + frame.RenderQuad.Y1 * invH;
						float left = -halfW + frame.RenderQuad.X2 * invW;
						float bottom = -halfH + frame.RenderQuad.Y2 * invH;

						float posX = position.X + p1Local->RenderPosition.X;
						float posY = position.Y + p1Local->RenderPosition.Y;
						// Rotation is fixed at cos 1 and sin 0, so offsets are only scaled: scale
						// (0.5, 0.5) halves them.
						float sx_cos = 1 * scale.X;
						float sx_sin = -(+0) * scale.Y;
						float sy_sin = 0 * scale.X;
						float sy_cos = 1 * scale.Y;

						float uvRight = frame.RenderQuad.U1;
						float uvTop = frame.RenderQuad.V1;
						float uvLeft = frame.RenderQuad.U2;
						float uvBottom = frame.RenderQuad.V2;

						// Corners are written right-bottom, right-top, left-top, left-bottom, with
						// matching texture coordinates from the chosen frame.
						p2->Position.X = posX + (sx_cos * right + sx_sin * bottom);
						p2->Position.Y = posY + (sy_sin * right + sy_cos * bottom);
						p2->TextureCoordinates.X = uvRight;
						p2->TextureCoordinates.Y = uvBottom;
						p2->Color = colorCurrent;
						p2[1].Position.X = posX + (sx_cos * right + sx_sin * top);
						p2[1].Position.Y = posY + (sy_sin * right + sy_cos * top);
						p2[1].TextureCoordinates.X = uvRight;
						p2[1].TextureCoordinates.Y = uvTop;
						p2[1].Color = colorCurrent;
						p2[2].Position.X = posX + (sx_cos * left + sx_sin * top);
						p2[2].Position.Y = posY + (sy_sin * left + sy_cos * top);
						p2[2].TextureCoordinates.X = uvLeft;
						p2[2].TextureCoordinates.Y = uvTop;
						p2[2].Color = colorCurrent;
						p2[3].Position.X = posX + (sx_cos * left + sx_sin * bottom);
						p2[3].Position.Y = posY + (sy_sin * left + sy_cos * bottom);
						p2[3].TextureCoordinates.X = uvLeft;
						p2[3].TextureCoordinates.Y = uvBottom;
						p2[3].Color = colorCurrent;

						p2 += 4;
					}
				}
			}
		}
	}
}
