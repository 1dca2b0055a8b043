/*
 * Writes one textured quad per particle into a batched quad buffer, drawing every particle with
 * frame 0 of the layer's sprite sheet. The layer color is converted once to ColorF. For each
 * particle only alpha is multiplied by the particle's ColorA, while red, green and blue keep the
 * layer values. Particles are read straight from the pinned particle bytes as Particle1179656
 * records and emitted in batches. Each batch is opened with PrepareBuffer and filled through
 * AllocBuffer, four vertices per particle, scaled but not rotated.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerRenderer1179656 : LayerRenderer
	{
		public LayerRenderer1179656()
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
			// This float-color layout must agree with the VertexPosition2DColorFTexture cast of
			// AllocBuffer's memory.
			IQuadRenderBuffer renderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
			fixed (byte* p = particleLayer.ParticlesData)
			{
				Particle1179656* p1 = (Particle1179656*)p;
				for (int I = 0; numberOfParticles > 0;)
				{
					// Each batch holds at most 10922 particles, so 12000 particles become batches
					// of 10922 and 1078. A count of zero never enters the loop.
					int numberOfParticles_Buffer = numberOfParticles > 10922 ? 10922 : numberOfParticles;
					numberOfParticles -= numberOfParticles_Buffer;
					renderBuffer.PrepareBuffer(texture, numberOfParticles_Buffer);
					VertexPosition2DColorFTexture* p2 = (VertexPosition2DColorFTexture*)renderBuffer.AllocBuffer(numberOfParticles_Buffer);
					int Limit = I + numberOfParticles_Buffer;
					for (; I < Limit; I++)
					{
						Particle1179656* p1Local = &p1[I];
						SpriteFrame frame = spriteFrameSheet.FrameArray[0];
						// colorCurrent is shared by all particles, but alpha is rewritten before
						// each use, so no value carries over. Layer alpha 0.8 with ColorA 0.5
						// gives 0.4.
						colorCurrent.A = colorStart.A * p1Local->ColorA;
						// The corner offsets around the particle center come from RenderSizeX, the
						// frame-space quad coordinates and the frame's inverse sizes.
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
						// Rotation is fixed at zero, so corner offsets are only multiplied by
						// scale.X and scale.Y.
						float sx_cos = 1 * scale.X;
						float sx_sin = -(+0) * scale.Y;
						float sy_sin = 0 * scale.X;
						float sy_cos = 1 * scale.Y;

						float uvRight = frame.RenderQuad.U1;
						float uvTop = frame.RenderQuad.V1;
						float uvLeft = frame.RenderQuad.U2;
						float uvBottom = frame.RenderQuad.V2;

						// Each particle fills four consecutive vertices, and p2 then advances by
						// 4. The corner order and texture-coordinate order must stay paired.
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
