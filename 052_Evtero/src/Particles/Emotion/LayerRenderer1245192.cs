/*
 * Emits one textured quad per particle of a layer into a batched quad buffer, each using frame 0
 * of the sprite sheet. The layer color becomes a ColorF start value. For each particle, blue and
 * alpha are set to the start value times the particle's ColorB and ColorA, while red and green
 * stay at the layer color. Particles are read from pinned bytes as Particle1245192 records and
 * written in capped batches, with PrepareBuffer then AllocBuffer per batch and four vertices per
 * particle, scaled and not rotated.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;

namespace Evtero.Particles.Emotion
{
	public class LayerRenderer1245192 : LayerRenderer
	{
		public LayerRenderer1245192()
		{
		}

		/// <summary>
		/// Nothing is drawn when the layer has no sprite sheet. The pointer loop relies on
		/// ParticlesData containing ParticlesCount whole records.
		/// </summary>
		public unsafe override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
			if (spriteFrameSheet is null) return;
			Texture2D texture = spriteFrameSheet.Texture;
			int numberOfParticles = particleLayer.ParticlesCount;
			ColorF colorStart = new ColorF(color);
			ColorF colorCurrent = colorStart;
			IQuadRenderBuffer renderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
			fixed (byte* p = particleLayer.ParticlesData)
			{
				Particle1245192* p1 = (Particle1245192*)p;
				for (int I = 0; numberOfParticles > 0;)
				{
					int numberOfParticles_Buffer = numberOfParticles > 10922 ? 10922 : numberOfParticles;
					numberOfParticles -= numberOfParticles_Buffer;
					renderBuffer.PrepareBuffer(texture, numberOfParticles_Buffer);
					VertexPosition2DColorFTexture* p2 = (VertexPosition2DColorFTexture*)renderBuffer.AllocBuffer(numberOfParticles_Buffer);
					int Limit = I + numberOfParticles_Buffer;
					for (; I < Limit; I++)
					{
						Particle1245192* p1Local = &p1[I];
						// Frame 0 is read for every particle, so the sheet must have at least one
						// frame.
						SpriteFrame frame = spriteFrameSheet.FrameArray[0];
						// Blue and alpha are overwritten for each particle, so the shared
						// colorCurrent carries nothing over from the previous one. Start blue 1
						// with ColorB 0.25 gives 0.25.
						colorCurrent.B = colorStart.B * p1Local->ColorB;
						colorCurrent.A = colorStart.A * p1Local->ColorA;
						float invW = p1Local->RenderSizeX * frame.InverseWidth;
						float invH = p1Local->RenderSizeX * frame.InverseHeight;
						float halfW = p1Local->RenderSizeX * 0.5f;
						float halfH = halfW;
						// With RenderSizeX 8, InverseHeight 0.1, Y1 0 and Y2 10, top is -4 and
						// bottom is 4.
						float right = -halfW + frame.RenderQuad.X1 * invW;
						float top = -halfH + frame.RenderQuad.Y1 * invH;
						float left = -halfW + frame.RenderQuad.X2 * invW;
						float bottom = -halfH + frame.RenderQuad.Y2 * invH;

						float posX = position.X + p1Local->RenderPosition.X;
						float posY = position.Y + p1Local->RenderPosition.Y;
						// Constant cos 1 and sin 0 leave the offsets unrotated, and scale
						// multiplies X and Y separately.
						float sx_cos = 1 * scale.X;
						float sx_sin = -(+0) * scale.Y;
						float sy_sin = 0 * scale.X;
						float sy_cos = 1 * scale.Y;

						float uvRight = frame.RenderQuad.U1;
						float uvTop = frame.RenderQuad.V1;
						float uvLeft = frame.RenderQuad.U2;
						float uvBottom = frame.RenderQuad.V2;

						// The vertex order right-bottom, right-top, left-top, left-bottom must
						// match the texture coordinates written with it.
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
