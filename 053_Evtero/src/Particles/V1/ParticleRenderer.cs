/*
 * Writes one textured, coloured and rotated quad per particle into a quad batch. For each particle
 * it picks a sprite frame, turns the frame's source rectangle into texture coordinates, and
 * multiplies the particle colour by the tint. It then writes four vertices through a raw pointer
 * into the buffer taken from the batch manager.
 */
using System;
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;
using VertexLayout = Evtero.Graphics.VertexLayout;

namespace Evtero.Particles.V1
{
	public class ParticleRenderer
	{
		public ParticleRenderer()
		{
		}

		/// <summary>
		/// Renders the particles of particleSystem
		/// using the frames specified by frameSheet onto the batch specified 
		/// by manager.
		/// </summary>
		public unsafe void Render(Vector2D position, Color color,
			IParticleSystem particleSystem,
            SpriteFrameSheet frameSheet, BatchStateManager manager)
		{
			// A missing frame sheet or particle system draws nothing and leaves the batch
			// untouched.
			if (frameSheet == null || particleSystem == null)
			{
				return;
			}

			var objectParticles = particleSystem.Particles;
			var basePixel = Color.White;

			var texture = frameSheet.Texture;
			// These are the texture's inverse sizes, which turn pixel coordinates into 0–1 texture
			// coordinates.
			float u1 = texture.InverseWidth;
			float v1 = texture.InverseHeight;

			int particleCount = particleSystem.ParticleCount;
			int particleFramesCount = frameSheet.FrameCount;
			double inverseFrameCount = frameSheet.InverseFrameCount;
			// render particles per frame

			IQuadRenderBuffer buffer =
				manager.UseQuadRenderBuffer(VertexLayout
					.LayoutPosition2DColorTexture.Description.IntType);
            // Space is prepared for particleCount quads with this texture before the vertex block
            // is allocated.
            buffer.PrepareBuffer(texture, particleCount);

			var vertices = (VertexPosition2DColorTexture*) buffer.AllocBuffer(particleCount);
			for (int i = 0; i < particleCount; i++)
			{
				var particle = objectParticles[i];

				// The particle's frame is wrapped to a frame index, using the precomputed inverse
				// count.
				int frameNumber = MathHelper.Mod((int) particle.Frame, particleFramesCount, (float) inverseFrameCount);

                // C# negative modulo
                if (frameNumber < 0)
                {
                    // With 4 frames, a wrapped value of -1 becomes 3.
                    frameNumber += particleFramesCount;
                }

				SpriteFrame frame = frameSheet.FrameArray[frameNumber];
				Rectangle sourceRect = frame.SourceRectangle;

				// Example: a texture 128 wide and a rectangle at X=32 with Width=16 give s1 = 0.25
				// and s2 = 0.375.
				float s1 = sourceRect.X * u1;
				float t1 = sourceRect.Y * v1;
				float s2 = (sourceRect.X + sourceRect.Width) * u1;
				float t2 = (sourceRect.Y + sourceRect.Height) * v1;

				// Each channel is the particle colour times the tint. Products below 0 become 0,
				// products above 1 become 255, and others are scaled by 255; for example, 0.5 ×
				// 0.8 = 0.4 gives 102.
				float pr = particle.Color.R * color.R;
				float pg = particle.Color.G * color.G;
				float pb = particle.Color.B * color.B;
				float pa = particle.Color.A * color.A;
				if (pr < 0f)
				{
					pr = 0f;
				}
				else if (pr > 1f)
				{
					pr = 255f;
				}
				else
				{
					pr *= 255f;
				}
				if (pg < 0f)
				{
					pg = 0f;
				}
				else if (pg > 1f)
				{
					pg = 255f;
				}
				else
				{
					pg *= 255f;
				}
				if (pb < 0f)
				{
					pb = 0f;
				}
				else if (pb > 1f)
				{
					pb = 255f;
				}
				else
				{
					pb *= 255f;
				}
				if (pa < 0f)
				{
					pa = 0f;
				}
				else if (pa > 1f)
				{
					pa = 255f;
				}
				else
				{
					pa *= 255f;
				}
				// basePixel is reused for each particle; only its packed Argb value is replaced.
				basePixel.Argb = Color.PackColor((byte)pr, (byte)pg, (byte)pb, (byte)pa);

				// write vertex data
				float scaleFactorX = particle.Size * frame.InverseWidth;
				// The quad is scaled from frame pixels to particle size and centred on the origin.
				// With Size 32, a frame 64 wide (InverseWidth 1/64) and RenderQuad.X1 = 0, this
				// gives x1 = -16 and x2 = 16.
				float scaleFactorY = particle.Size * frame.InverseHeight;
				float offset = particle.Size * 0.5f;
				float x1 = -offset + frame.RenderQuad.X1 * scaleFactorX;
				float y1 = -offset + frame.RenderQuad.Y1 * scaleFactorY;
				float x2 = -offset + sourceRect.Width * scaleFactorX + frame.RenderQuad.X1 * scaleFactorX;
				float y2 = -offset + sourceRect.Height * scaleFactorY + frame.RenderQuad.Y1 * scaleFactorY;

				// The quad centre is the draw position plus the emit position plus the particle
				// offset.
				float originX = position.X + particle.EmitPosition.X + particle.Position.X;
				float originY = position.Y + particle.EmitPosition.Y + particle.Position.Y;
				// Rotate is in degrees; each corner (x, y) is rotated to (x·cos − y·sin, x·sin +
				// y·cos) and then moved to the origin.
				float angle = MathHelper.ToRadians(particle.Rotate);
				float cosAngle = (float)Math.Cos(angle);
				float sinAngle = (float)Math.Sin(angle);

				// The corners go in order (x1,y2), (x1,y1), (x2,y1), (x2,y2), and each takes the
				// texture coordinate of the same corner.
				vertices->Position.X = originX + (cosAngle * x1) + (-sinAngle * y2);
				vertices->Position.Y = originY + (sinAngle * x1) + (cosAngle * y2);
				vertices->TextureCoordinates.X = s1;
				vertices->TextureCoordinates.Y = t2;
				vertices->Color = basePixel;
				vertices++;

				vertices->Position.X = originX + (cosAngle * x1) + (-sinAngle * y1);
				vertices->Position.Y = originY + (sinAngle * x1) + (cosAngle * y1);
				vertices->TextureCoordinates.X = s1;
				vertices->TextureCoordinates.Y = t1;
				vertices->Color = basePixel;
				vertices++;

				vertices->Position.X = originX + (cosAngle * x2) + (-sinAngle * y1);
				vertices->Position.Y = originY + (sinAngle * x2) + (cosAngle * y1);
				vertices->TextureCoordinates.X = s2;
				vertices->TextureCoordinates.Y = t1;
				vertices->Color = basePixel;
				vertices++;

				vertices->Position.X = originX + (cosAngle * x2) + (-sinAngle * y2);
				vertices->Position.Y = originY + (sinAngle * x2) + (cosAngle * y2);
				vertices->TextureCoordinates.X = s2;
				vertices->TextureCoordinates.Y = t2;
				vertices->Color = basePixel;
				// The pointer moves on one vertex per corner, so the loop writes four vertices per
				// particle.
				vertices++;

			}
		}
	}
}
