/*
 * Builds one textured quad per particle of a layer into a batched quad buffer. Every particle uses
 * frame 0 of the layer's sprite sheet and the layer-wide color. Render pins the particle bytes,
 * reads them as Particle1048576 records and fills four vertices per particle in batches, calling
 * PrepareBuffer and then AllocBuffer for each batch. Each quad is centered on the particle
 * position plus the given offset, uses RenderSizeX for both axes, and is scaled without rotation.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;

namespace Evtero.Particles.Emotion
{
	public class LayerRenderer1048576 : LayerRenderer
	{
		public LayerRenderer1048576()
		{
		}

		/// <summary>
		/// Returns early when the layer has no sprite sheet. ParticlesData must hold at least
		/// ParticlesCount records, because the pointer walk checks no length.
		/// </summary>
		public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
			if (spriteFrameSheet is null) return;
			Texture2D texture = spriteFrameSheet.Texture;
			int numberOfParticles = particleLayer.ParticlesCount;
			Color colorCurrent = color;
			// This layout must match the VertexPosition2DColorTexture cast below, or vertices are
			// written with the wrong stride.
			IQuadRenderBuffer renderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorTexture.Description.IntType);
			fixed (byte* p = particleLayer.ParticlesData)
			{
				Particle1048576* p1 = (Particle1048576*)p;
				for (int I = 0; numberOfParticles > 0;)
				{
					int numberOfParticles_Buffer = numberOfParticles > 10922 ? 10922 : numberOfParticles;
					numberOfParticles -= numberOfParticles_Buffer;
					renderBuffer.PrepareBuffer(texture, numberOfParticles_Buffer);
					VertexPosition2DColorTexture* p2 = (VertexPosition2DColorTexture*)renderBuffer.AllocBuffer(numberOfParticles_Buffer);
					int Limit = I + numberOfParticles_Buffer;
					for (; I < Limit; I++)
					{
						Particle1048576* p1Local = &p1[I];
						SpriteFrame frame = spriteFrameSheet.FrameArray[0];
						// With size 10, InverseWidth 0.05, X1 0 and X2 20, right is -5 and left is
						// 5, so the quad sits centered on the particle.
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
						// With cos fixed at 1 and sin at 0, offsets are only scaled: scale (2, 3)
						// turns (-5, 5) into (-10, 15).
						float sx_cos = 1 * scale.X;
						float sx_sin = -(+0) * scale.Y;
						float sy_sin = 0 * scale.X;
						float sy_cos = 1 * scale.Y;

						float uvRight = frame.RenderQuad.U1;
						float uvTop = frame.RenderQuad.V1;
						float uvLeft = frame.RenderQuad.U2;
						float uvBottom = frame.RenderQuad.V2;

						// Corners are written right-bottom, right-top, left-top, left-bottom, and
						// the texture coordinates follow the same corners.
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
