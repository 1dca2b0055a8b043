/*
 * Renders each particle of a layer as one rotated, scaled, textured quad in a batched quad buffer,
 * choosing its sprite frame from the particle's Frame value. All vertices use the layer color as
 * given. Render pins the particle bytes as Particle5505024 records and processes them in batches
 * of at most 10922. For each batch it calls PrepareBuffer, then AllocBuffer, reads the frame count
 * once, and writes four vertices per particle. The particle's Rotate value turns the scaled corner
 * offsets around the particle position.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerRenderer5505024 : LayerRenderer
	{
		public LayerRenderer5505024()
		{
		}

		public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
			// No sprite sheet means nothing is drawn. Otherwise ParticlesData must contain
			// ParticlesCount complete records.
			if (spriteFrameSheet is null) return;
			Texture2D texture = spriteFrameSheet.Texture;
			int numberOfParticles = particleLayer.ParticlesCount;
			Color colorCurrent = color;
			// This layout must agree with the VertexPosition2DColorTexture cast below.
			IQuadRenderBuffer renderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorTexture.Description.IntType);
			fixed (byte* p = particleLayer.ParticlesData)
			{
				Particle5505024* p1 = (Particle5505024*)p;
				for (int I = 0; numberOfParticles > 0;)
				{
					// 21844 particles fill exactly two batches of 10922, and the loop then stops
					// because the remaining count is zero.
					int numberOfParticles_Buffer = numberOfParticles > 10922 ? 10922 : numberOfParticles;
					numberOfParticles -= numberOfParticles_Buffer;
					renderBuffer.PrepareBuffer(texture, numberOfParticles_Buffer);
					VertexPosition2DColorTexture* p2 = (VertexPosition2DColorTexture*)renderBuffer.AllocBuffer(numberOfParticles_Buffer);
					// These values are read once per batch and feed every Mod call in it.
					int renderFrame = spriteFrameSheet.FrameCount;
					double renderInverseFrame = spriteFrameSheet.InverseFrameCount;
					int Limit = I + numberOfParticles_Buffer;
					for (; I < Limit; I++)
					{
						Particle5505024* p1Local = &p1[I];
						var indexFrame = MathHelper.Mod((int)p1Local->Frame, renderFrame, renderInverseFrame);
						// A negative result is lifted by one frame count, so -3 with 5 frames
						// selects frame 2.
						if (indexFrame < 0) indexFrame += renderFrame;
						SpriteFrame frame = spriteFrameSheet.FrameArray[indexFrame];
						// The corners are the frame's RenderQuad coordinates scaled into
						// RenderSizeX and shifted back by half that size. The same size drives
						// both axes.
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
						// Scale is applied per axis before rotation. At Rotate 90 with scale (2,
						// 1), an offset of (1, 3) becomes (-3, 2).
						MathHelper.CosSin(MathHelper.ToRadians(p1Local->Rotate), out float cos, out float sin);
						float sx_cos = cos * scale.X;
						float sx_sin = -sin * scale.Y;
						float sy_sin = sin * scale.X;
						float sy_cos = cos * scale.Y;

						float uvRight = frame.RenderQuad.U1;
						float uvTop = frame.RenderQuad.V1;
						float uvLeft = frame.RenderQuad.U2;
						float uvBottom = frame.RenderQuad.V2;

						// Each vertex pairs a corner in the order right-bottom, right-top,
						// left-top, left-bottom with that corner's texture coordinate.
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
