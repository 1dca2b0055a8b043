/*
 * Converts each particle of a layer into one rotated, scaled, textured quad in a batched quad
 * buffer, always using frame 0 of the sprite sheet. The layer color is turned into a ColorF once,
 * and each particle scales only its alpha by ColorA. Render pins the particle bytes and reads
 * Particle1441792 records. For each batch of at most 10922 particles it calls PrepareBuffer and
 * AllocBuffer, then writes four vertices per particle, rotated by that particle's Rotate value.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerRenderer1441792 : LayerRenderer
	{
		public LayerRenderer1441792()
		{
		}

		public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
			if (spriteFrameSheet is null) return;
			Texture2D texture = spriteFrameSheet.Texture;
			int numberOfParticles = particleLayer.ParticlesCount;
			ColorF colorStart = new ColorF(color);
			ColorF colorCurrent = colorStart;
			// The requested layout must match the VertexPosition2DColorFTexture pointer cast
			// below, since both fix the size of each vertex written.
			IQuadRenderBuffer renderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
			fixed (byte* p = particleLayer.ParticlesData)
			{
				Particle1441792* p1 = (Particle1441792*)p;
				for (int I = 0; numberOfParticles > 0;)
				{
					// For example, 11000 particles are drawn as one batch of 10922 followed by one
					// of 78.
					int numberOfParticles_Buffer = numberOfParticles > 10922 ? 10922 : numberOfParticles;
					numberOfParticles -= numberOfParticles_Buffer;
					renderBuffer.PrepareBuffer(texture, numberOfParticles_Buffer);
					VertexPosition2DColorFTexture* p2 = (VertexPosition2DColorFTexture*)renderBuffer.AllocBuffer(numberOfParticles_Buffer);
					int Limit = I + numberOfParticles_Buffer;
					for (; I < Limit; I++)
					{
						Particle1441792* p1Local = &p1[I];
						SpriteFrame frame = spriteFrameSheet.FrameArray[0];
						// Only alpha is rewritten for each particle. Layer alpha 1 with ColorA 0.3
						// gives 0.3, and red, green and blue keep the layer values.
						colorCurrent.A = colorStart.A * p1Local->ColorA;
						// The corner offsets come from the frame's RenderQuad mapped into
						// RenderSizeX and shifted back by half that size. Both axes use the same
						// size.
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
						// Rotate goes through ToRadians before CosSin. The offset is scaled per
						// axis and then rotated: X = cos*sx*dx - sin*sy*dy and Y = sin*sx*dx +
						// cos*sy*dy. At Rotate 90 and scale 1, an offset of (2, 0) moves to (0,
						// 2).
						MathHelper.CosSin(MathHelper.ToRadians(p1Local->Rotate), out float cos, out float sin);
						float sx_cos = cos * scale.X;
						float sx_sin = -sin * scale.Y;
						float sy_sin = sin * scale.X;
						float sy_cos = cos * scale.Y;

						float uvRight = frame.RenderQuad.U1;
						float uvTop = frame.RenderQuad.V1;
						float uvLeft = frame.RenderQuad.U2;
						float uvBottom = frame.RenderQuad.V2;

						// Each particle gets four vertices in the order right-bottom, right-top,
						// left-top, left-bottom, and each vertex carries the texture coordinate of
						// the same corner.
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
