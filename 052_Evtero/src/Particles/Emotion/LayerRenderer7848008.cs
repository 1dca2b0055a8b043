/*
 * Turns each particle of a layer into a rotated, scaled, tinted quad in a batched quad buffer,
 * with an animated sprite frame and separate width and height. The layer color becomes a ColorF
 * start value, and each particle multiplies all four channels by its own ColorR, ColorG, ColorB
 * and ColorA. Particles are read from pinned bytes as Particle7848008 records in batches of at
 * most 10922. Each batch is opened with PrepareBuffer and filled through AllocBuffer, four
 * vertices per particle. The frame count is read once per batch to wrap each particle's Frame into
 * the sheet.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerRenderer7848008 : LayerRenderer
	{
		public LayerRenderer7848008()
		{
		}

		/// <summary>
		/// Returns early when there is no sprite sheet. The particle bytes must hold ParticlesCount
		/// records, since the raw pointer walk has no bounds check.
		/// </summary>
		public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
			if (spriteFrameSheet is null) return;
			Texture2D texture = spriteFrameSheet.Texture;
			int numberOfParticles = particleLayer.ParticlesCount;
			ColorF colorStart = new ColorF(color);
			ColorF colorCurrent = colorStart;
			// The float-color layout must match the VertexPosition2DColorFTexture type the
			// allocation is cast to.
			IQuadRenderBuffer renderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
			fixed (byte* p = particleLayer.ParticlesData)
			{
				Particle7848008* p1 = (Particle7848008*)p;
				for (int I = 0; numberOfParticles > 0;)
				{
					int numberOfParticles_Buffer = numberOfParticles > 10922 ? 10922 : numberOfParticles;
					numberOfParticles -= numberOfParticles_Buffer;
					renderBuffer.PrepareBuffer(texture, numberOfParticles_Buffer);
					VertexPosition2DColorFTexture* p2 = (VertexPosition2DColorFTexture*)renderBuffer.AllocBuffer(numberOfParticles_Buffer);
					// The count and its inverse stay fixed for the whole batch and are passed
					// together to Mod.
					int renderFrame = spriteFrameSheet.FrameCount;
					double renderInverseFrame = spriteFrameSheet.InverseFrameCount;
					int Limit = I + numberOfParticles_Buffer;
					for (; I < Limit; I++)
					{
						Particle7848008* p1Local = &p1[I];
						var indexFrame = MathHelper.Mod((int)p1Local->Frame, renderFrame, renderInverseFrame);
						// Negative results are wrapped up by the frame count, so -2 with 6 frames
						// selects frame 4.
						if (indexFrame < 0) indexFrame += renderFrame;
						SpriteFrame frame = spriteFrameSheet.FrameArray[indexFrame];
						// All four channels are rewritten for each particle, so the shared
						// colorCurrent never leaks one particle's tint into the next. Start alpha
						// 0.6 with ColorA 0.5 gives 0.3.
						colorCurrent.R = colorStart.R * p1Local->ColorR;
						colorCurrent.G = colorStart.G * p1Local->ColorG;
						colorCurrent.B = colorStart.B * p1Local->ColorB;
						colorCurrent.A = colorStart.A * p1Local->ColorA;
						// Width and height come from RenderSizeX and RenderSizeY separately. With
						// sizes 10 and 4, InverseWidth 0.05, InverseHeight 0.1, X from 0 to 20 and
						// Y from 0 to 10, right is -5, left 5, top -2 and bottom 2.
						float invW = p1Local->RenderSizeX * frame.InverseWidth;
						float invH = p1Local->RenderSizeY * frame.InverseHeight;
						float halfW = p1Local->RenderSizeX * 0.5f;
						float halfH = p1Local->RenderSizeY * 0.5f;
						float right = -halfW + frame.RenderQuad.X1 * invW;
						float top = -halfH + frame.RenderQuad.Y1 * invH;
						float left = -halfW + frame.RenderQuad.X2 * invW;
						float bottom = -halfH + frame.RenderQuad.Y2 * invH;

						float posX = position.X + p1Local->RenderPosition.X;
						float posY = position.Y + p1Local->RenderPosition.Y;
						// Rotate passes through ToRadians into CosSin, and each offset is scaled
						// per axis and then rotated about the particle position. At Rotate 90 with
						// scale 1, the offset (2, 0) becomes (0, 2).
						MathHelper.CosSin(MathHelper.ToRadians(p1Local->Rotate), out float cos, out float sin);
						float sx_cos = cos * scale.X;
						float sx_sin = -sin * scale.Y;
						float sy_sin = sin * scale.X;
						float sy_cos = cos * scale.Y;

						float uvRight = frame.RenderQuad.U1;
						float uvTop = frame.RenderQuad.V1;
						float uvLeft = frame.RenderQuad.U2;
						float uvBottom = frame.RenderQuad.V2;

						// Corners go right-bottom, right-top, left-top, left-bottom, each with its
						// own texture coordinate, and p2 then steps four vertices ahead.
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
