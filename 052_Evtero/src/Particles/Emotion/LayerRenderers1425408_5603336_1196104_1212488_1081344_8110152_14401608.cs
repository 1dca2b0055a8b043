/*
 * Seven LayerRenderer subclasses turn a particle layer's packed particle bytes into textured,
 * tinted quads in a shared quad render buffer. Each Render pins the layer's byte array, reads it
 * as its own particle struct, and walks it in segments of at most 10922 particles. For each
 * segment it prepares the builder with the sheet texture, allocates vertex space and writes four
 * corner vertices per particle. The variants differ in three ways: the sprite frame they use
 * (always the first, or one picked from the particle's Frame), which color channels get
 * per-particle factors, and whether each quad is rotated by an angle, by a direction vector or not
 * at all. Each one returns without drawing when the layer has no sprite sheet.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Graphics.VertexLayout;
using Evtero.Sprite;
using Evtero.Utils;
using Evtero.Resource;
using System;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
	#pragma warning disable CA1707
	/// <summary>
	/// Draws every particle with the sheet's first frame, rotated by the particle's Rotate angle in
	/// degrees. The tint is multiplied per particle in R, G and B, while alpha stays the layer
	/// color's alpha.
	/// </summary>
	public class LayerRenderer1425408 : LayerRenderer
	{
		public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			var sprites = particleLayer.SpriteFrameSheet;
			// With no sprite sheet there is no texture or frame to draw, so the method leaves
			// before it touches the batch builder.
			if (sprites == null)
			{
				return;
			}

			var texture = sprites.Texture;
			var renderCount = particleLayer.ParticlesCount;

			// colorU starts as a copy of the layer tint, and per particle only some channels are
			// overwritten. Any channel the loop never writes keeps the tint's value for every
			// particle.
			var colorF = new ColorF(color);
			var colorU = colorF;

			// The null-forgiving operator only silences the compiler, so a null builder would
			// throw at the first PrepareBuffer call.
			var builder = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType)!;

			// Pinning keeps the garbage collector from moving the array while raw pointers into it
			// are in use, and those pointers are valid only inside this block.
			fixed (byte* particlesData = particleLayer.ParticlesData)
			{
				// The bytes are read as an array of particle structs with no bounds check, so
				// ParticlesData must hold at least ParticlesCount of them.
				var particles = (Particle1425408*)particlesData;
				var particlesIndex = 0;
				while (renderCount > 0)
				{
					// The particle count is split into capped segments, e.g. 25000 particles
					// become segments of 10922, 10922 and 3156, each with its own prepared buffer.
					var segmentCount = renderCount > 10922 ? 10922 : renderCount;
					renderCount -= segmentCount;

					// PrepareBuffer runs before AllocBuffer on every segment, so each segment is
					// set up with the sheet texture before vertex space is requested.
					builder.PrepareBuffer(texture, segmentCount);
					// The loop below writes four vertices per particle, so this pointer must have
					// room for 4 × segmentCount vertices.
					var vertex = (VertexPosition2DColorFTexture*)builder.AllocBuffer(segmentCount).ToPointer();

					// particlesIndex is not reset between segments, so each segment continues from
					// where the previous one stopped in the particle array.
					var particlesEndIndex = particlesIndex + segmentCount;
					while (particlesIndex < particlesEndIndex)
					{
						var p = &particles[particlesIndex];
						// Only frame 0 is used, so the sheet needs at least one frame, and any
						// Frame value on the particle is ignored.
						var f = sprites.FrameArray[(int)0];

						// Each channel is the tint times the particle's factor, e.g. tint R 0.5
						// and particle ColorR 0.8 give 0.4.
						colorU.R = colorF.R * p->ColorR;
						colorU.G = colorF.G * p->ColorG;
						colorU.B = colorF.B * p->ColorB;

						// iw and ih convert frame pixels into particle size units. Both use
						// RenderSizeX, so a particle of size 32 drawn with a 64×64 frame gets iw =
						// ih = 0.5.
						var iw = p->RenderSizeX  * f.InverseWidth;
						var ih = p->RenderSizeX  * f.InverseHeight;
						var hw = p->RenderSizeX  * 0.5f;
						var hh = hw;
						// The frame's render quad is scaled and then shifted by half the size so
						// that the quad is centred on the particle. With size 32, frame width 64
						// and quad X from 0 to 64, x1 = -16 and x2 = 16.
						float x1 = -hw + f.RenderQuad.X1 * iw;
						float y1 = -hh + f.RenderQuad.Y1 * ih;
						float x2 = -hw + f.RenderQuad.X2 * iw;
						float y2 = -hh + f.RenderQuad.Y2 * ih;
						// rx, ry is the quad's centre: the layer offset plus the particle's own
						// render position.
						float rx = position.X + p->RenderPosition.X;
						float ry = position.Y + p->RenderPosition.Y;

						// Rotate is in degrees and is converted to radians before the cosine and
						// sine are taken.
						MathHelper.CosSin(MathHelper.ToRadians(p->Rotate), out var rc, out var rs);
						// The four factors form a rotation matrix with scale.X on the local x
						// column and scale.Y on the local y column, so scaling happens before
						// rotation. At 90° (rc 0, rs 1) a corner (x, y) lands at (rx - scale.Y·y,
						// ry + scale.X·x).
						float ax = +rc * scale.X;
						float ay = -rs * scale.Y;
						float bx = +rs * scale.X;
						float by = +rc * scale.Y;

						// Texture coordinates come straight from the frame's render quad and are
						// not affected by particle size or rotation.
						var u1 = f.RenderQuad.U1;
						var v1 = f.RenderQuad.V1;
						var u2 = f.RenderQuad.U2;
						var v2 = f.RenderQuad.V2;

						// The corners are written in the order (x1,y2), (x1,y1), (x2,y1), (x2,y2),
						// each with its matching u/v pair, so the four vertices go around the
						// quad's edge and the texture keeps its orientation.
						vertex->Position.X = rx + (ax * x1 + ay * y2);
						vertex->Position.Y = ry + (bx * x1 + by * y2);
						vertex->TextureCoordinates.X = u1;
						vertex->TextureCoordinates.Y = v2;
						vertex->Color = colorU;
						vertex++;

						vertex->Position.X = rx + (ax * x1 + ay * y1);
						vertex->Position.Y = ry + (bx * x1 + by * y1);
						vertex->TextureCoordinates.X = u1;
						vertex->TextureCoordinates.Y = v1;
						vertex->Color = colorU;
						vertex++;

						vertex->Position.X = rx + (ax * x2 + ay * y1);
						vertex->Position.Y = ry + (bx * x2 + by * y1);
						vertex->TextureCoordinates.X = u2;
						vertex->TextureCoordinates.Y = v1;
						vertex->Color = colorU;
						vertex++;

						vertex->Position.X = rx + (ax * x2 + ay * y2);
						vertex->Position.Y = ry + (bx * x2 + by * y2);
						vertex->TextureCoordinates.X = u2;
						vertex->TextureCoordinates.Y = v2;
						vertex->Color = colorU;
						vertex++;

						// Each particle has now used exactly four vertices, and the loop ends when
						// particlesIndex reaches the end of the segment.
						particlesIndex++;
					}
				}
			}
		}
	}

	/// <summary>
	/// Picks a frame from each particle's Frame value and rotates by its Rotate angle. Only G and B
	/// get per-particle factors.
	/// </summary>
	public class LayerRenderer5603336 : LayerRenderer
	{
		public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			var sprites = particleLayer.SpriteFrameSheet;
			if (sprites == null)
			{
				return;
			}

			var texture = sprites.Texture;
			var renderCount = particleLayer.ParticlesCount;

			var colorF = new ColorF(color);
			var colorU = colorF;

			var builder = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType)!;

			fixed (byte* particlesData = particleLayer.ParticlesData)
			{
				var particles = (Particle5603336*)particlesData;
				var particlesIndex = 0;
				while (renderCount > 0)
				{
					var segmentCount = renderCount > 10922 ? 10922 : renderCount;
					renderCount -= segmentCount;

					builder.PrepareBuffer(texture, segmentCount);
					var vertex = (VertexPosition2DColorFTexture*)builder.AllocBuffer(segmentCount).ToPointer();

					// The frame count and its inverse are read once per segment and passed to
					// MathHelper.Mod for every particle.
					var frameCount = sprites.FrameCount;
					var frameRate = sprites.InverseFrameCount;

					var particlesEndIndex = particlesIndex + segmentCount;
					while (particlesIndex < particlesEndIndex)
					{
						var p = &particles[particlesIndex];
						// The cast truncates toward zero, so Frame 2.9 picks frame 2 and Frame
						// -0.5 picks frame 0 before wrapping.
						var frameIndex = MathHelper.Mod((int)p->Frame, frameCount, frameRate);
						// A negative remainder is moved into the range 0 to frameCount-1 here. For
						// example, -1 with 8 frames becomes 7, so frames cycle backwards for
						// negative Frame values.
						if (frameIndex < 0) frameIndex += frameCount;
						var f = sprites.FrameArray[(int)frameIndex];

						// Red is never written in this loop, so every particle keeps the layer
						// tint's red, and alpha likewise stays the tint's alpha.
						colorU.G = colorF.G * p->ColorG;
						colorU.B = colorF.B * p->ColorB;

						var iw = p->RenderSizeX  * f.InverseWidth;
						var ih = p->RenderSizeX  * f.InverseHeight;
						var hw = p->RenderSizeX  * 0.5f;
						var hh = hw;
						float x1 = -hw + f.RenderQuad.X1 * iw;
						float y1 = -hh + f.RenderQuad.Y1 * ih;
						float x2 = -hw + f.RenderQuad.X2 * iw;
						float y2 = -hh + f.RenderQuad.Y2 * ih;
						float rx = position.X + p->RenderPosition.X;
						float ry = position.Y + p->RenderPosition.Y;

						MathHelper.CosSin(MathHelper.ToRadians(p->Rotate), out var rc, out var rs);
						float ax = +rc * scale.X;
						float ay = -rs * scale.Y;
						float bx = +rs * scale.X;
						float by = +rc * scale.Y;

						var u1 = f.RenderQuad.U1;
						var v1 = f.RenderQuad.V1;
						var u2 = f.RenderQuad.U2;
						var v2 = f.RenderQuad.V2;

						vertex->Position.X = rx + (ax * x1 + ay * y2);
						vertex->Position.Y = ry + (bx * x1 + by * y2);
						vertex->TextureCoordinates.X = u1;
						vertex->TextureCoordinates.Y = v2;
						vertex->Color = colorU;
						vertex++;

						vertex->Position.X = rx + (ax * x1 + ay * y1);
						vertex->Position.Y = ry + (bx * x1 + by * y1);
						vertex->TextureCoordinates.X = u1;
						vertex->TextureCoordinates.Y = v1;
						vertex->Color = colorU;
						vertex++;

						vertex->Position.X = rx + (ax * x2 + ay * y1);
						vertex->Position.Y = ry + (bx * x2 + by * y1);
						vertex->TextureCoordinates.X = u2;
						vertex->TextureCoordinates.Y = v1;
						vertex->Color = colorU;
						vertex++;

						vertex->Position.X = rx + (ax * x2 + ay * y2);
						vertex->Position.Y = ry + (bx * x2 + by * y2);
						vertex->TextureCoordinates.X = u2;
						vertex->TextureCoordinates.Y = v2;
						vertex->Color = colorU;
						vertex++;

						particlesIndex++;
					}
				}
			}
		}
	}

	/// <summary>
	/// Draws the first frame without rotation, with per-particle factors on R and A only, so G and
	/// B stay the layer tint's values.
	/// </summary>
	public class LayerRenderer1196104 : LayerRenderer
	{
		public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			var sprites = particleLayer.SpriteFrameSheet;
			if (sprites == null)
			{
				return;
			}

			var texture = sprites.Texture;
			var renderCount = particleLayer.ParticlesCount;

			var colorF = new ColorF(color);
			var colorU = colorF;

			var builder = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType)!;

			fixed (byte* particlesData = particleLayer.ParticlesData)
			{
				var particles = (Particle1196104*)particlesData;
				var particlesIndex = 0;
				while (renderCount > 0)
				{
					var segmentCount = renderCount > 10922 ? 10922 : renderCount;
					renderCount -= segmentCount;

					builder.PrepareBuffer(texture, segmentCount);
					var vertex = (VertexPosition2DColorFTexture*)builder.AllocBuffer(segmentCount).ToPointer();

					var particlesEndIndex = particlesIndex + segmentCount;
					while (particlesIndex < particlesEndIndex)
					{
						var p = &particles[particlesIndex];
						var f = sprites.FrameArray[(int)0];

						colorU.R = colorF.R * p->ColorR;
						colorU.A = colorF.A * p->ColorA;

						var iw = p->RenderSizeX  * f.InverseWidth;
						var ih = p->RenderSizeX  * f.InverseHeight;
						var hw = p->RenderSizeX  * 0.5f;
						var hh = hw;
						float x1 = -hw + f.RenderQuad.X1 * iw;
						float y1 = -hh + f.RenderQuad.Y1 * ih;
						float x2 = -hw + f.RenderQuad.X2 * iw;
						float y2 = -hh + f.RenderQuad.Y2 * ih;
						float rx = position.X + p->RenderPosition.X;
						float ry = position.Y + p->RenderPosition.Y;
						// With these constant factors the matrix is just the layer scale: a corner
						// (x, y) lands at (rx + scale.X·x, ry + scale.Y·y). Particle rotation is
						// never read.
						float ax = 1 * scale.X;
						float ay = -0 * scale.Y;
						float bx = 0 * scale.X;
						float by = 1 * scale.Y;

						var u1 = f.RenderQuad.U1;
						var v1 = f.RenderQuad.V1;
						var u2 = f.RenderQuad.U2;
						var v2 = f.RenderQuad.V2;

						vertex->Position.X = rx + (ax * x1 + ay * y2);
						vertex->Position.Y = ry + (bx * x1 + by * y2);
						vertex->TextureCoordinates.X = u1;
						vertex->TextureCoordinates.Y = v2;
						vertex->Color = colorU;
						vertex++;

						vertex->Position.X = rx + (ax * x1 + ay * y1);
						vertex->Position.Y = ry + (bx * x1 + by * y1);
						vertex->TextureCoordinates.X = u1;
						vertex->TextureCoordinates.Y = v1;
						vertex->Color = colorU;
						vertex++;

						vertex->Position.X = rx + (ax * x2 + ay * y1);
						vertex->Position.Y = ry + (bx * x2 + by * y1);
						vertex->TextureCoordinates.X = u2;
						vertex->TextureCoordinates.Y = v1;
						vertex->Color = colorU;
						vertex++;

						vertex->Position.X = rx + (ax * x2 + ay * y2);
						vertex->Position.Y = ry + (bx * x2 + by * y2);
						vertex->TextureCoordinates.X = u2;
						vertex->TextureCoordinates.Y = v2;
						vertex->Color = colorU;
						vertex++;

						particlesIndex++;
					}
				}
			}
		}
	}

	/// <summary>
	/// Same unrotated, first-frame drawing as the previous class, but the per-particle factors
	/// apply to G and A, leaving R and B at the tint.
	/// </summary>
	public class LayerRenderer1212488 : LayerRenderer
	{
		public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			var sprites = particleLayer.SpriteFrameSheet;
			if (sprites == null)
			{
				return;
			}

			var texture = sprites.Texture;
			var renderCount = particleLayer.ParticlesCount;

			var colorF = new ColorF(color);
			var colorU = colorF;

			var builder = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType)!;

			fixed (byte* particlesData = particleLayer.ParticlesData)
			{
				var particles = (Particle1212488*)particlesData;
				var particlesIndex = 0;
				while (renderCount > 0)
				{
					var segmentCount = renderCount > 10922 ? 10922 : renderCount;
					renderCount -= segmentCount;

					builder.PrepareBuffer(texture, segmentCount);
					var vertex = (VertexPosition2DColorFTexture*)builder.AllocBuffer(segmentCount).ToPointer();

					var particlesEndIndex = particlesIndex + segmentCount;
					while (particlesIndex < particlesEndIndex)
					{
						var p = &particles[particlesIndex];
						var f = sprites.FrameArray[(int)0];

						colorU.G = colorF.G * p->ColorG;
						// Alpha scales with the particle here, e.g. a tint alpha of 1 and ColorA
						// 0.25 give vertices at alpha 0.25.
						colorU.A = colorF.A * p->ColorA;

						var iw = p->RenderSizeX  * f.InverseWidth;
						var ih = p->RenderSizeX  * f.InverseHeight;
						var hw = p->RenderSizeX  * 0.5f;
						var hh = hw;
						float x1 = -hw + f.RenderQuad.X1 * iw;
						float y1 = -hh + f.RenderQuad.Y1 * ih;
						float x2 = -hw + f.RenderQuad.X2 * iw;
						float y2 = -hh + f.RenderQuad.Y2 * ih;
						float rx = position.X + p->RenderPosition.X;
						float ry = position.Y + p->RenderPosition.Y;
						// These factors are constant, so every quad in this layer is axis-aligned
						// and scaled only by the layer scale.
						float ax = 1 * scale.X;
						float ay = -0 * scale.Y;
						float bx = 0 * scale.X;
						float by = 1 * scale.Y;

						var u1 = f.RenderQuad.U1;
						var v1 = f.RenderQuad.V1;
						var u2 = f.RenderQuad.U2;
						var v2 = f.RenderQuad.V2;

						vertex->Position.X = rx + (ax * x1 + ay * y2);
						vertex->Position.Y = ry + (bx * x1 + by * y2);
						vertex->TextureCoordinates.X = u1;
						vertex->TextureCoordinates.Y = v2;
						vertex->Color = colorU;
						vertex++;

						vertex->Position.X = rx + (ax * x1 + ay * y1);
						vertex->Position.Y = ry + (bx * x1 + by * y1);
						vertex->TextureCoordinates.X = u1;
						vertex->TextureCoordinates.Y = v1;
						vertex->Color = colorU;
						vertex++;

						vertex->Position.X = rx + (ax * x2 + ay * y1);
						vertex->Position.Y = ry + (bx * x2 + by * y1);
						vertex->TextureCoordinates.X = u2;
						vertex->TextureCoordinates.Y = v1;
						vertex->Color = colorU;
						vertex++;

						vertex->Position.X = rx + (ax * x2 + ay * y2);
						vertex->Position.Y = ry + (bx * x2 + by * y2);
						vertex->TextureCoordinates.X = u2;
						vertex->TextureCoordinates.Y = v2;
						vertex->Color = colorU;
						vertex++;

						particlesIndex++;
					}
				}
			}
		}
	}

	/// <summary>
	/// Unrotated first-frame drawing where only green gets a per-particle factor. R, B and A always
	/// equal the layer tint.
	/// </summary>
	public class LayerRenderer1081344 : LayerRenderer
	{
		public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			var sprites = particleLayer.SpriteFrameSheet;
			if (sprites == null)
			{
				return;
			}

			var texture = sprites.Texture;
			var renderCount = particleLayer.ParticlesCount;

			var colorF = new ColorF(color);
			var colorU = colorF;

			var builder = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType)!;

			fixed (byte* particlesData = particleLayer.ParticlesData)
			{
				var particles = (Particle1081344*)particlesData;
				var particlesIndex = 0;
				while (renderCount > 0)
				{
					var segmentCount = renderCount > 10922 ? 10922 : renderCount;
					renderCount -= segmentCount;

					builder.PrepareBuffer(texture, segmentCount);
					var vertex = (VertexPosition2DColorFTexture*)builder.AllocBuffer(segmentCount).ToPointer();

					var particlesEndIndex = particlesIndex + segmentCount;
					while (particlesIndex < particlesEndIndex)
					{
						var p = &particles[particlesIndex];
						var f = sprites.FrameArray[(int)0];

						// Because G is rewritten for every particle, no value carries over from
						// one particle to the next.
						colorU.G = colorF.G * p->ColorG;

						var iw = p->RenderSizeX  * f.InverseWidth;
						var ih = p->RenderSizeX  * f.InverseHeight;
						var hw = p->RenderSizeX  * 0.5f;
						var hh = hw;
						float x1 = -hw + f.RenderQuad.X1 * iw;
						float y1 = -hh + f.RenderQuad.Y1 * ih;
						float x2 = -hw + f.RenderQuad.X2 * iw;
						float y2 = -hh + f.RenderQuad.Y2 * ih;
						float rx = position.X + p->RenderPosition.X;
						float ry = position.Y + p->RenderPosition.Y;
						float ax = 1 * scale.X;
						float ay = -0 * scale.Y;
						float bx = 0 * scale.X;
						float by = 1 * scale.Y;

						var u1 = f.RenderQuad.U1;
						var v1 = f.RenderQuad.V1;
						var u2 = f.RenderQuad.U2;
						var v2 = f.RenderQuad.V2;

						vertex->Position.X = rx + (ax * x1 + ay * y2);
						vertex->Position.Y = ry + (bx * x1 + by * y2);
						vertex->TextureCoordinates.X = u1;
						vertex->TextureCoordinates.Y = v2;
						vertex->Color = colorU;
						vertex++;

						vertex->Position.X = rx + (ax * x1 + ay * y1);
						vertex->Position.Y = ry + (bx * x1 + by * y1);
						vertex->TextureCoordinates.X = u1;
						vertex->TextureCoordinates.Y = v1;
						vertex->Color = colorU;
						vertex++;

						vertex->Position.X = rx + (ax * x2 + ay * y1);
						vertex->Position.Y = ry + (bx * x2 + by * y1);
						vertex->TextureCoordinates.X = u2;
						vertex->TextureCoordinates.Y = v1;
						vertex->Color = colorU;
						vertex++;

						vertex->Position.X = rx + (ax * x2 + ay * y2);
						vertex->Position.Y = ry + (bx * x2 + by * y2);
						vertex->TextureCoordinates.X = u2;
						vertex->TextureCoordinates.Y = v2;
						vertex->Color = colorU;
						vertex++;

						particlesIndex++;
					}
				}
			}
		}
	}

	/// <summary>
	/// Frame comes from each particle's Frame value, all four color channels are multiplied per
	/// particle, and the quad is oriented along the particle's Direction vector with separate X and
	/// Y sizes.
	/// </summary>
	public class LayerRenderer8110152 : LayerRenderer
	{
		public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			var sprites = particleLayer.SpriteFrameSheet;
			if (sprites == null)
			{
				return;
			}

			var texture = sprites.Texture;
			var renderCount = particleLayer.ParticlesCount;

			var colorF = new ColorF(color);
			var colorU = colorF;

			var builder = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType)!;

			// rd_n is declared once outside the loops and overwritten by Normalize for each
			// particle.
			var rd_n = default(Vector2D);

			fixed (byte* particlesData = particleLayer.ParticlesData)
			{
				var particles = (Particle7585864*)particlesData;
				var particlesIndex = 0;
				while (renderCount > 0)
				{
					var segmentCount = renderCount > 10922 ? 10922 : renderCount;
					renderCount -= segmentCount;

					builder.PrepareBuffer(texture, segmentCount);
					var vertex = (VertexPosition2DColorFTexture*)builder.AllocBuffer(segmentCount).ToPointer();

					var frameCount = sprites.FrameCount;
					var frameRate = sprites.InverseFrameCount;

					var particlesEndIndex = particlesIndex + segmentCount;
					while (particlesIndex < particlesEndIndex)
					{
						var p = &particles[particlesIndex];
						var frameIndex = MathHelper.Mod((int)p->Frame, frameCount, frameRate);
						if (frameIndex < 0) frameIndex += frameCount;
						var f = sprites.FrameArray[(int)frameIndex];

						colorU.R = colorF.R * p->ColorR;
						colorU.G = colorF.G * p->ColorG;
						colorU.B = colorF.B * p->ColorB;
						colorU.A = colorF.A * p->ColorA;

						var iw = p->RenderSizeX  * f.InverseWidth;
						// Unlike the square variants, the height comes from RenderSizeY. Size
						// 32×16 with a 64×64 frame gives iw 0.5 and ih 0.25.
						var ih = p->RenderSizeY  * f.InverseHeight;
						var hw = p->RenderSizeX  * 0.5f;
						// With separate half sizes the quad is centred on both axes, e.g. 32×16
						// gives hw 16 and hh 8.
						var hh = p->RenderSizeY  * 0.5f;
						float x1 = -hw + f.RenderQuad.X1 * iw;
						float y1 = -hh + f.RenderQuad.Y1 * ih;
						float x2 = -hw + f.RenderQuad.X2 * iw;
						float y2 = -hh + f.RenderQuad.Y2 * ih;
						float rx = position.X + p->RenderPosition.X;
						float ry = position.Y + p->RenderPosition.Y;

						// The normalized direction gives the cosine and sine directly, with no
						// angle or trig call: Direction (3, 4) normalizes to (0.6, 0.8), so rc =
						// 0.6 and rs = 0.8.
						Vector2D.Normalize(in p->Direction, out rd_n);
						var rc = rd_n.X;
						var rs = rd_n.Y;
						// The same matrix layout as the angle-based variants, so a direction of
						// (0, 1) rotates the quad by a quarter turn just like Rotate 90.
						float ax = +rc * scale.X;
						float ay = -rs * scale.Y;
						float bx = +rs * scale.X;
						float by = +rc * scale.Y;

						var u1 = f.RenderQuad.U1;
						var v1 = f.RenderQuad.V1;
						var u2 = f.RenderQuad.U2;
						var v2 = f.RenderQuad.V2;

						vertex->Position.X = rx + (ax * x1 + ay * y2);
						vertex->Position.Y = ry + (bx * x1 + by * y2);
						vertex->TextureCoordinates.X = u1;
						vertex->TextureCoordinates.Y = v2;
						vertex->Color = colorU;
						vertex++;

						vertex->Position.X = rx + (ax * x1 + ay * y1);
						vertex->Position.Y = ry + (bx * x1 + by * y1);
						vertex->TextureCoordinates.X = u1;
						vertex->TextureCoordinates.Y = v1;
						vertex->Color = colorU;
						vertex++;

						vertex->Position.X = rx + (ax * x2 + ay * y1);
						vertex->Position.Y = ry + (bx * x2 + by * y1);
						vertex->TextureCoordinates.X = u2;
						vertex->TextureCoordinates.Y = v1;
						vertex->Color = colorU;
						vertex++;

						vertex->Position.X = rx + (ax * x2 + ay * y2);
						vertex->Position.Y = ry + (bx * x2 + by * y2);
						vertex->TextureCoordinates.X = u2;
						vertex->TextureCoordinates.Y = v2;
						vertex->Color = colorU;
						vertex++;

						particlesIndex++;
					}
				}
			}
		}
	}

	/// <summary>
	/// Like the previous class, frame comes from Frame, all four channels are tinted and the quad
	/// follows Direction, but the quad is square, sized by RenderSizeX alone.
	/// </summary>
	public class LayerRenderer14401608 : LayerRenderer
	{
		public override unsafe void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			var sprites = particleLayer.SpriteFrameSheet;
			if (sprites == null)
			{
				return;
			}

			var texture = sprites.Texture;
			var renderCount = particleLayer.ParticlesCount;

			var colorF = new ColorF(color);
			var colorU = colorF;

			var builder = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType)!;

			var rd_n = default(Vector2D);

			fixed (byte* particlesData = particleLayer.ParticlesData)
			{
				var particles = (Particle13877320*)particlesData;
				var particlesIndex = 0;
				while (renderCount > 0)
				{
					var segmentCount = renderCount > 10922 ? 10922 : renderCount;
					renderCount -= segmentCount;

					builder.PrepareBuffer(texture, segmentCount);
					var vertex = (VertexPosition2DColorFTexture*)builder.AllocBuffer(segmentCount).ToPointer();

					var frameCount = sprites.FrameCount;
					var frameRate = sprites.InverseFrameCount;

					var particlesEndIndex = particlesIndex + segmentCount;
					while (particlesIndex < particlesEndIndex)
					{
						var p = &particles[particlesIndex];
						// The frame index is wrapped the same way as in the other frame-cycling
						// renderers, so any integer Frame maps into the sheet's frames.
						var frameIndex = MathHelper.Mod((int)p->Frame, frameCount, frameRate);
						if (frameIndex < 0) frameIndex += frameCount;
						var f = sprites.FrameArray[(int)frameIndex];

						colorU.R = colorF.R * p->ColorR;
						colorU.G = colorF.G * p->ColorG;
						colorU.B = colorF.B * p->ColorB;
						colorU.A = colorF.A * p->ColorA;

						var iw = p->RenderSizeX  * f.InverseWidth;
						// Height also uses RenderSizeX here, so the particle's size is uniform on
						// both axes before the frame's own aspect is applied.
						var ih = p->RenderSizeX  * f.InverseHeight;
						var hw = p->RenderSizeX  * 0.5f;
						var hh = hw;
						float x1 = -hw + f.RenderQuad.X1 * iw;
						float y1 = -hh + f.RenderQuad.Y1 * ih;
						float x2 = -hw + f.RenderQuad.X2 * iw;
						float y2 = -hh + f.RenderQuad.Y2 * ih;
						float rx = position.X + p->RenderPosition.X;
						float ry = position.Y + p->RenderPosition.Y;

						// Normalize writes the unit direction into rd_n, whose X and Y then act as
						// cosine and sine for this particle's orientation.
						Vector2D.Normalize(in p->Direction, out rd_n);
						var rc = rd_n.X;
						var rs = rd_n.Y;
						float ax = +rc * scale.X;
						float ay = -rs * scale.Y;
						float bx = +rs * scale.X;
						float by = +rc * scale.Y;

						var u1 = f.RenderQuad.U1;
						var v1 = f.RenderQuad.V1;
						var u2 = f.RenderQuad.U2;
						var v2 = f.RenderQuad.V2;

						vertex->Position.X = rx + (ax * x1 + ay * y2);
						vertex->Position.Y = ry + (bx * x1 + by * y2);
						vertex->TextureCoordinates.X = u1;
						vertex->TextureCoordinates.Y = v2;
						vertex->Color = colorU;
						vertex++;

						vertex->Position.X = rx + (ax * x1 + ay * y1);
						vertex->Position.Y = ry + (bx * x1 + by * y1);
						vertex->TextureCoordinates.X = u1;
						vertex->TextureCoordinates.Y = v1;
						vertex->Color = colorU;
						vertex++;

						vertex->Position.X = rx + (ax * x2 + ay * y1);
						vertex->Position.Y = ry + (bx * x2 + by * y1);
						vertex->TextureCoordinates.X = u2;
						vertex->TextureCoordinates.Y = v1;
						vertex->Color = colorU;
						vertex++;

						vertex->Position.X = rx + (ax * x2 + ay * y2);
						vertex->Position.Y = ry + (bx * x2 + by * y2);
						vertex->TextureCoordinates.X = u2;
						vertex->TextureCoordinates.Y = v2;
						vertex->Color = colorU;
						vertex++;

						particlesIndex++;
					}
				}
			}
		}
	}
	#pragma warning restore CA1707
}
