/*
 * Draws every particle of a layer as a rotated, scaled, textured quad in a batched quad buffer,
 * taking frame 0 of the sprite sheet for all of them. The layer color is converted once to ColorF.
 * Each particle tints all four channels by multiplying them with its ColorR, ColorG, ColorB and
 * ColorA. Particles are read from the pinned byte array as Particle1556480 records and emitted in
 * batches of at most 10922. Each batch is prepared with PrepareBuffer and filled through
 * AllocBuffer at four vertices per particle.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerRenderer1556480 : LayerRenderer
	{
		public LayerRenderer1556480()
		{
		}

		/// <summary>
		/// Skips drawing when there is no sprite sheet. The byte array must hold ParticlesCount
		/// full records, because the pointers are not bounds-checked.
		/// </summary>
		public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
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
				Particle1556480* p1 = (Particle1556480*)p;
				for (int I = 0; numberOfParticles > 0;)
				{
					// A layer of 30000 particles is split into 10922, 10922 and 8156. The outer
					// loop ends once the remaining count reaches zero.
					int numberOfParticles_Buffer = numberOfParticles > 10922 ? 10922 : numberOfParticles;
					numberOfParticles -= numberOfParticles_Buffer;
					renderBuffer.PrepareBuffer(texture, numberOfParticles_Buffer);
					VertexPosition2DColorFTexture* p2 = (VertexPosition2DColorFTexture*)renderBuffer.AllocBuffer(numberOfParticles_Buffer);
					int Limit = I + numberOfParticles_Buffer;
					for (; I < Limit; I++)
					{
						Particle1556480* p1Local = &p1[I];
						// All particles share frame 0, so FrameArray needs at least one entry.
						SpriteFrame frame = spriteFrameSheet.FrameArray[0];
						// All four channels are rewritten for each particle, so the shared
						// colorCurrent never carries a previous particle's tint. Start red 0.5
						// with ColorR 0.5 gives 0.25.
						colorCurrent.R = colorStart.R * p1Local->ColorR;
						colorCurrent.G = colorStart.G * p1Local->ColorG;
						colorCurrent.B = colorStart.B * p1Local->ColorB;
						colorCurrent.A = colorStart.A * p1Local->ColorA;
						float invW = p1Local->RenderSizeX * frame.InverseWidth;
						float invH = p1Local->RenderSizeX * frame.InverseHeight;
						float halfW = p1Local->RenderSizeX * 0.5f;
						float halfH = halfW;
						// The frame-space X1, X2, Y1 and Y2 are scaled by the particle size times
						// the frame's inverse size, then shifted by half the size. RenderSizeX
						// sizes both axes.
						float right = -halfW + frame.RenderQuad.X1 * invW;
						float top = -halfH + frame.RenderQuad.Y1 * invH;
						float left = -halfW + frame.RenderQuad.X2 * invW;
						float bottom = -halfH + frame.RenderQuad.Y2 * invH;

						float posX = position.X + p1Local->RenderPosition.X;
						float posY = position.Y + p1Local->RenderPosition.Y;
						// The offset is scaled per axis and then rotated by Rotate converted to
						// radians. At Rotate 180, cos is -1 and sin is about 0, which mirrors
						// every offset through the particle center.
						MathHelper.CosSin(MathHelper.ToRadians(p1Local->Rotate), out float cos, out float sin);
						float sx_cos = cos * scale.X;
						float sx_sin = -sin * scale.Y;
						float sy_sin = sin * scale.X;
						float sy_cos = cos * scale.Y;

						float uvRight = frame.RenderQuad.U1;
						float uvTop = frame.RenderQuad.V1;
						float uvLeft = frame.RenderQuad.U2;
						float uvBottom = frame.RenderQuad.V2;

						// Vertices and texture coordinates are written corner by corner in the
						// same order, so any reordering must move both together.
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
