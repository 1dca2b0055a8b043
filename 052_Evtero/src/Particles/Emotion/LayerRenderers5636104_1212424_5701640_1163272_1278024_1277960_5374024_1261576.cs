/*
 * Turns a layer's packed particle records into textured, colored quads and streams them into a
 * shared quad render buffer, with one class per particle record layout. Every Render follows the
 * same path. It returns early when the layer has no sprite frame sheet, pins the raw particle
 * bytes, reads them as that class's particle struct and fills vertex memory in batches of at most
 * 10922 particles. For each particle it picks a sprite frame, tints a copy of the layer color with
 * the particle's own channels, builds a quad sized from RenderSizeX around the particle's render
 * position and writes four vertices. The classes differ in whether the frame is animated or fixed
 * at index 0, whether the quad is rotated, and which color channels the particle supplies.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	/// <summary>
	/// Draws layers whose particles carry an animated frame, a rotation angle and an alpha factor;
	/// red, green and blue come from the layer color unchanged.
	/// </summary>
	public class LayerRenderer5636104 : LayerRenderer
	{
		/// <summary>
		/// position offsets every particle, scale stretches each quad along its local axes before
		/// rotation, and color is the base tint; when the layer has no frame sheet nothing is drawn
		/// and the quad buffer is never requested.
		/// </summary>
		public unsafe override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
			// Without a sheet there is no texture or frame geometry to draw from, so the whole
			// layer is skipped.
			if (spriteFrameSheet == null)
			{
				return;
			}
			Texture2D texture = spriteFrameSheet.Texture;
			// remaining counts down as batches are emitted; with zero particles the outer loop
			// never runs, though the quad buffer is still requested below.
			int remaining = particleLayer.ParticlesCount;
			ColorF baseColor = new ColorF(in color);
			// particleColor is reused for every particle and only its alpha is overwritten each
			// time, so R, G and B stay equal to the layer color for the whole call.
			ColorF particleColor = baseColor;
			// Requests the buffer for the position, float color and texture layout, which matches
			// the VertexPosition2DColorFTexture struct the memory is cast to below; changing one
			// without the other would write vertices in the wrong shape.
			IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
			// Pinning keeps the byte array from moving while raw pointers into it are used; the
			// cast below reads the bytes as ParticlesCount consecutive Particle5636104 records, so
			// the struct layout must match how ParticlesData is filled.
			fixed (byte* data = particleLayer.ParticlesData)
			{
				Particle5636104* particles = (Particle5636104*)data;
				int index = 0;
				while (remaining > 0)
				{
					// Particles are split into runs of at most 10922: for 25000 particles the
					// batches are 10922, 10922 and 3156. index keeps running across batches, so
					// each run starts where the last one ended.
					int batchCount = ((remaining <= 10922) ? remaining : 10922);
					remaining -= batchCount;
					// For every batch the buffer is given the texture and quad count first, and
					// only then does AllocBuffer return the memory the vertices are written to.
					quadRenderBuffer.PrepareBuffer(texture, batchCount);
					// The returned memory is filled with four consecutive vertices per particle, 4
					// × batchCount in all, and the inner loop advances by exactly that much.
					VertexPosition2DColorFTexture* vertex = (VertexPosition2DColorFTexture*)(void*)quadRenderBuffer.AllocBuffer(batchCount);
					// Frame count and its reciprocal are read once per batch and passed with each
					// particle's frame to MathHelper.Mod.
					int frameCount = spriteFrameSheet.FrameCount;
					double inverseFrameCount = spriteFrameSheet.InverseFrameCount;
					int batchEnd = index + batchCount;
					while (index < batchEnd)
					{
						Particle5636104* particle = &particles[index];
						// The particle's frame, cast to int, is wrapped into the sheet's frame
						// range, so animation loops instead of indexing past the last frame; frame
						// 9 with 4 frames gives 1.
						int frameIndex = MathHelper.Mod((int)particle->Frame, frameCount, inverseFrameCount);
						// A negative frame can leave a negative remainder. Adding frameCount
						// brings it into range: with 4 frames, -1 becomes 3.
						if (frameIndex < 0)
						{
							frameIndex += frameCount;
						}
						// FrameArray is indexed directly, so it must hold at least FrameCount
						// entries.
						SpriteFrame spriteFrame = spriteFrameSheet.FrameArray[frameIndex];
						// Alpha is the layer alpha multiplied by the particle's alpha factor; a
						// ColorA of 0.5 halves the layer's alpha for this quad.
						particleColor.A = baseColor.A * particle->ColorA;
						// The frame's render quad is in frame pixels, and multiplying by
						// RenderSizeX times the inverse frame size maps it into a box RenderSizeX
						// wide. The vertical factor also uses RenderSizeX, so the box is square
						// whatever the frame's proportions.
						float frameScaleX = particle->RenderSizeX * spriteFrame.InverseWidth;
						float frameScaleY = particle->RenderSizeX * spriteFrame.InverseHeight;
						// Subtracting half the box centres the quad on the particle; halfHeight
						// equals halfWidth because the box is square.
						float halfWidth = particle->RenderSizeX * 0.5f;
						float halfHeight = halfWidth;
						// These are the corners relative to the particle centre. With RenderSizeX
						// 32, a 64-pixel-wide frame and RenderQuad X1 = 8, X2 = 56, frameScaleX is
						// 0.5, so left = -16 + 4 = -12 and right = -16 + 28 = 12. A quad that
						// spans the whole frame gives ±16.
						float left = (0f - halfWidth) + spriteFrame.RenderQuad.X1 * frameScaleX;
						float top = (0f - halfHeight) + spriteFrame.RenderQuad.Y1 * frameScaleY;
						float right = (0f - halfWidth) + spriteFrame.RenderQuad.X2 * frameScaleX;
						float bottom = (0f - halfHeight) + spriteFrame.RenderQuad.Y2 * frameScaleY;
						// The particle's render position is added to the caller's position without
						// scaling, so scale changes the quad's size but not where the particle
						// sits.
						float originX = position.X + particle->RenderPosition.X;
						float originY = position.Y + particle->RenderPosition.Y;
						// Rotate is passed through ToRadians, and a single call returns both
						// cosine and sine.
						MathHelper.CosSin(MathHelper.ToRadians(particle->Rotate), out var cos, out var sin);
						// These factors rotate the corner after scaling it by scale.X and scale.Y.
						// For example, cos 0, sin 1, unit scale and the corner (left -16, bottom
						// 16) give X = originX - 16 and Y = originY - 16.
						float m11 = cos * scale.X;
						float m12 = (0f - sin) * scale.Y;
						float m21 = sin * scale.X;
						float m22 = cos * scale.Y;
						float u = spriteFrame.RenderQuad.U1;
						float v = spriteFrame.RenderQuad.V1;
						float u2 = spriteFrame.RenderQuad.U2;
						float v2 = spriteFrame.RenderQuad.V2;
						// Corners are written left-bottom, left-top, right-top, right-bottom,
						// pairing X1/X2 with U1/U2 and Y1/Y2 with V1/V2; any reordering must keep
						// each position with its texture coordinate.
						vertex->Position.X = originX + (m11 * left + m12 * bottom);
						vertex->Position.Y = originY + (m21 * left + m22 * bottom);
						vertex->TextureCoordinates.X = u;
						vertex->TextureCoordinates.Y = v2;
						vertex->Color = particleColor;
						vertex[1].Position.X = originX + (m11 * left + m12 * top);
						vertex[1].Position.Y = originY + (m21 * left + m22 * top);
						vertex[1].TextureCoordinates.X = u;
						vertex[1].TextureCoordinates.Y = v;
						vertex[1].Color = particleColor;
						vertex[2].Position.X = originX + (m11 * right + m12 * top);
						vertex[2].Position.Y = originY + (m21 * right + m22 * top);
						vertex[2].TextureCoordinates.X = u2;
						vertex[2].TextureCoordinates.Y = v;
						vertex[2].Color = particleColor;
						vertex[3].Position.X = originX + (m11 * right + m12 * bottom);
						vertex[3].Position.Y = originY + (m21 * right + m22 * bottom);
						vertex[3].TextureCoordinates.X = u2;
						vertex[3].TextureCoordinates.Y = v2;
						vertex[3].Color = particleColor;
						// index and vertex advance together, so when the inner loop ends index
						// equals batchEnd, which is where the next batch starts.
						index++;
						vertex += 4;
					}
				}
			}
		}
	}
	/// <summary>
	/// Draws layers whose particles all use the first sprite frame, are never rotated and supply
	/// green and alpha factors; red and blue come from the layer color.
	/// </summary>
	public class LayerRenderer1212424 : LayerRenderer
	{
		public unsafe override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
			if (spriteFrameSheet == null)
			{
				return;
			}
			Texture2D texture = spriteFrameSheet.Texture;
			int remaining = particleLayer.ParticlesCount;
			ColorF baseColor = new ColorF(in color);
			ColorF particleColor = baseColor;
			IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
			fixed (byte* data = particleLayer.ParticlesData)
			{
				Particle1212424* particles = (Particle1212424*)data;
				int index = 0;
				while (remaining > 0)
				{
					// Same batching as the other renderers: runs of at most 10922 particles, with
					// index continuing across runs.
					int batchCount = ((remaining <= 10922) ? remaining : 10922);
					remaining -= batchCount;
					quadRenderBuffer.PrepareBuffer(texture, batchCount);
					VertexPosition2DColorFTexture* vertex = (VertexPosition2DColorFTexture*)(void*)quadRenderBuffer.AllocBuffer(batchCount);
					int batchEnd = index + batchCount;
					while (index < batchEnd)
					{
						Particle1212424* particle = &particles[index];
						// Every particle uses frame 0, so the sheet needs at least one frame, and
						// the frame count is never consulted.
						SpriteFrame spriteFrame = spriteFrameSheet.FrameArray[0];
						// Only green and alpha are rewritten for each particle; red and blue keep
						// the layer's values for the whole call.
						particleColor.G = baseColor.G * particle->ColorG;
						particleColor.A = baseColor.A * particle->ColorA;
						float frameScaleX = particle->RenderSizeX * spriteFrame.InverseWidth;
						// As in the other classes the height factor uses RenderSizeX, so the quad
						// fits a RenderSizeX square centred on the particle.
						float frameScaleY = particle->RenderSizeX * spriteFrame.InverseHeight;
						float halfWidth = particle->RenderSizeX * 0.5f;
						float halfHeight = halfWidth;
						float left = (0f - halfWidth) + spriteFrame.RenderQuad.X1 * frameScaleX;
						float top = (0f - halfHeight) + spriteFrame.RenderQuad.Y1 * frameScaleY;
						float right = (0f - halfWidth) + spriteFrame.RenderQuad.X2 * frameScaleX;
						float bottom = (0f - halfHeight) + spriteFrame.RenderQuad.Y2 * frameScaleY;
						float originX = position.X + particle->RenderPosition.X;
						float originY = position.Y + particle->RenderPosition.Y;
						// This is the identity rotation times scale. Because m12 and m21 are zero,
						// X depends only on the horizontal corner times scale.X and Y only on the
						// vertical corner times scale.Y; with scale (2, 1) and left -16 the corner
						// lands at originX - 32.
						float m11 = 1f * scale.X;
						float m12 = -0f * scale.Y;
						float m21 = 0f * scale.X;
						float m22 = 1f * scale.Y;
						float u = spriteFrame.RenderQuad.U1;
						float v = spriteFrame.RenderQuad.V1;
						float u2 = spriteFrame.RenderQuad.U2;
						float v2 = spriteFrame.RenderQuad.V2;
						// The vertex order and texture pairing match the rotated renderers, so
						// quads from every class have the same corner layout.
						vertex->Position.X = originX + (m11 * left + m12 * bottom);
						vertex->Position.Y = originY + (m21 * left + m22 * bottom);
						vertex->TextureCoordinates.X = u;
						vertex->TextureCoordinates.Y = v2;
						vertex->Color = particleColor;
						vertex[1].Position.X = originX + (m11 * left + m12 * top);
						vertex[1].Position.Y = originY + (m21 * left + m22 * top);
						vertex[1].TextureCoordinates.X = u;
						vertex[1].TextureCoordinates.Y = v;
						vertex[1].Color = particleColor;
						vertex[2].Position.X = originX + (m11 * right + m12 * top);
						vertex[2].Position.Y = originY + (m21 * right + m22 * top);
						vertex[2].TextureCoordinates.X = u2;
						vertex[2].TextureCoordinates.Y = v;
						vertex[2].Color = particleColor;
						vertex[3].Position.X = originX + (m11 * right + m12 * bottom);
						vertex[3].Position.Y = originY + (m21 * right + m22 * bottom);
						vertex[3].TextureCoordinates.X = u2;
						vertex[3].TextureCoordinates.Y = v2;
						vertex[3].Color = particleColor;
						index++;
						vertex += 4;
					}
				}
			}
		}
	}
	/// <summary>
	/// Follows the same path as the first renderer, with animated frames and rotation, but
	/// particles supply blue and alpha factors while red and green keep the layer's values.
	/// </summary>
	public class LayerRenderer5701640 : LayerRenderer
	{
		public unsafe override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
			if (spriteFrameSheet == null)
			{
				return;
			}
			Texture2D texture = spriteFrameSheet.Texture;
			int remaining = particleLayer.ParticlesCount;
			ColorF baseColor = new ColorF(in color);
			ColorF particleColor = baseColor;
			IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
			fixed (byte* data = particleLayer.ParticlesData)
			{
				Particle5701640* particles = (Particle5701640*)data;
				int index = 0;
				while (remaining > 0)
				{
					int batchCount = ((remaining <= 10922) ? remaining : 10922);
					remaining -= batchCount;
					quadRenderBuffer.PrepareBuffer(texture, batchCount);
					VertexPosition2DColorFTexture* vertex = (VertexPosition2DColorFTexture*)(void*)quadRenderBuffer.AllocBuffer(batchCount);
					// Frame count and reciprocal are read per batch for the frame wrapping below.
					int frameCount = spriteFrameSheet.FrameCount;
					double inverseFrameCount = spriteFrameSheet.InverseFrameCount;
					int batchEnd = index + batchCount;
					while (index < batchEnd)
					{
						Particle5701640* particle = &particles[index];
						// Wraps the particle's integer frame into the sheet; with 4 frames, frame
						// 6 selects index 2.
						int frameIndex = MathHelper.Mod((int)particle->Frame, frameCount, inverseFrameCount);
						// A negative remainder is moved into range by adding frameCount.
						if (frameIndex < 0)
						{
							frameIndex += frameCount;
						}
						SpriteFrame spriteFrame = spriteFrameSheet.FrameArray[frameIndex];
						// Blue and alpha are rewritten for each particle, while red and green stay
						// at the layer color.
						particleColor.B = baseColor.B * particle->ColorB;
						particleColor.A = baseColor.A * particle->ColorA;
						float frameScaleX = particle->RenderSizeX * spriteFrame.InverseWidth;
						float frameScaleY = particle->RenderSizeX * spriteFrame.InverseHeight;
						float halfWidth = particle->RenderSizeX * 0.5f;
						float halfHeight = halfWidth;
						float left = (0f - halfWidth) + spriteFrame.RenderQuad.X1 * frameScaleX;
						float top = (0f - halfHeight) + spriteFrame.RenderQuad.Y1 * frameScaleY;
						float right = (0f - halfWidth) + spriteFrame.RenderQuad.X2 * frameScaleX;
						float bottom = (0f - halfHeight) + spriteFrame.RenderQuad.Y2 * frameScaleY;
						float originX = position.X + particle->RenderPosition.X;
						float originY = position.Y + particle->RenderPosition.Y;
						// The rotation angle comes from the particle, and the matrix below applies
						// scale before rotation.
						MathHelper.CosSin(MathHelper.ToRadians(particle->Rotate), out var cos, out var sin);
						float m11 = cos * scale.X;
						float m12 = (0f - sin) * scale.Y;
						float m21 = sin * scale.X;
						float m22 = cos * scale.Y;
						float u = spriteFrame.RenderQuad.U1;
						float v = spriteFrame.RenderQuad.V1;
						float u2 = spriteFrame.RenderQuad.U2;
						float v2 = spriteFrame.RenderQuad.V2;
						vertex->Position.X = originX + (m11 * left + m12 * bottom);
						vertex->Position.Y = originY + (m21 * left + m22 * bottom);
						vertex->TextureCoordinates.X = u;
						vertex->TextureCoordinates.Y = v2;
						vertex->Color = particleColor;
						vertex[1].Position.X = originX + (m11 * left + m12 * top);
						vertex[1].Position.Y = originY + (m21 * left + m22 * top);
						vertex[1].TextureCoordinates.X = u;
						vertex[1].TextureCoordinates.Y = v;
						vertex[1].Color = particleColor;
						vertex[2].Position.X = originX + (m11 * right + m12 * top);
						vertex[2].Position.Y = originY + (m21 * right + m22 * top);
						vertex[2].TextureCoordinates.X = u2;
						vertex[2].TextureCoordinates.Y = v;
						vertex[2].Color = particleColor;
						vertex[3].Position.X = originX + (m11 * right + m12 * bottom);
						vertex[3].Position.Y = originY + (m21 * right + m22 * bottom);
						vertex[3].TextureCoordinates.X = u2;
						vertex[3].TextureCoordinates.Y = v2;
						vertex[3].Color = particleColor;
						index++;
						vertex += 4;
					}
				}
			}
		}
	}
	/// <summary>
	/// Draws unrotated quads from frame 0 with red, green and blue from the particle. Alpha is
	/// never overwritten, so every vertex carries the layer's alpha.
	/// </summary>
	public class LayerRenderer1163272 : LayerRenderer
	{
		public unsafe override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
			if (spriteFrameSheet == null)
			{
				return;
			}
			Texture2D texture = spriteFrameSheet.Texture;
			int remaining = particleLayer.ParticlesCount;
			ColorF baseColor = new ColorF(in color);
			ColorF particleColor = baseColor;
			IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
			fixed (byte* data = particleLayer.ParticlesData)
			{
				Particle1163272* particles = (Particle1163272*)data;
				int index = 0;
				while (remaining > 0)
				{
					// Batches of at most 10922 particles, each preceded by PrepareBuffer and
					// AllocBuffer.
					int batchCount = ((remaining <= 10922) ? remaining : 10922);
					remaining -= batchCount;
					quadRenderBuffer.PrepareBuffer(texture, batchCount);
					VertexPosition2DColorFTexture* vertex = (VertexPosition2DColorFTexture*)(void*)quadRenderBuffer.AllocBuffer(batchCount);
					int batchEnd = index + batchCount;
					while (index < batchEnd)
					{
						Particle1163272* particle = &particles[index];
						// A fixed frame 0 means the sheet must hold at least one frame.
						SpriteFrame spriteFrame = spriteFrameSheet.FrameArray[0];
						// Red, green and blue are rewritten for each particle; alpha stays at the
						// layer value.
						particleColor.R = baseColor.R * particle->ColorR;
						particleColor.G = baseColor.G * particle->ColorG;
						particleColor.B = baseColor.B * particle->ColorB;
						float frameScaleX = particle->RenderSizeX * spriteFrame.InverseWidth;
						float frameScaleY = particle->RenderSizeX * spriteFrame.InverseHeight;
						float halfWidth = particle->RenderSizeX * 0.5f;
						float halfHeight = halfWidth;
						float left = (0f - halfWidth) + spriteFrame.RenderQuad.X1 * frameScaleX;
						float top = (0f - halfHeight) + spriteFrame.RenderQuad.Y1 * frameScaleY;
						float right = (0f - halfWidth) + spriteFrame.RenderQuad.X2 * frameScaleX;
						float bottom = (0f - halfHeight) + spriteFrame.RenderQuad.Y2 * frameScaleY;
						float originX = position.X + particle->RenderPosition.X;
						float originY = position.Y + particle->RenderPosition.Y;
						// Identity rotation scaled per axis: X uses only scale.X and Y only
						// scale.Y.
						float m11 = 1f * scale.X;
						float m12 = -0f * scale.Y;
						float m21 = 0f * scale.X;
						float m22 = 1f * scale.Y;
						float u = spriteFrame.RenderQuad.U1;
						float v = spriteFrame.RenderQuad.V1;
						float u2 = spriteFrame.RenderQuad.U2;
						float v2 = spriteFrame.RenderQuad.V2;
						vertex->Position.X = originX + (m11 * left + m12 * bottom);
						vertex->Position.Y = originY + (m21 * left + m22 * bottom);
						vertex->TextureCoordinates.X = u;
						vertex->TextureCoordinates.Y = v2;
						vertex->Color = particleColor;
						vertex[1].Position.X = originX + (m11 * left + m12 * top);
						vertex[1].Position.Y = originY + (m21 * left + m22 * top);
						vertex[1].TextureCoordinates.X = u;
						vertex[1].TextureCoordinates.Y = v;
						vertex[1].Color = particleColor;
						vertex[2].Position.X = originX + (m11 * right + m12 * top);
						vertex[2].Position.Y = originY + (m21 * right + m22 * top);
						vertex[2].TextureCoordinates.X = u2;
						vertex[2].TextureCoordinates.Y = v;
						vertex[2].Color = particleColor;
						vertex[3].Position.X = originX + (m11 * right + m12 * bottom);
						vertex[3].Position.Y = originY + (m21 * right + m22 * bottom);
						vertex[3].TextureCoordinates.X = u2;
						vertex[3].TextureCoordinates.Y = v2;
						vertex[3].Color = particleColor;
						index++;
						vertex += 4;
					}
				}
			}
		}
	}
	/// <summary>
	/// Draws unrotated quads from frame 0 with green, blue and alpha from the particle; red is the
	/// only channel left at the layer value.
	/// </summary>
	public class LayerRenderer1278024 : LayerRenderer
	{
		public unsafe override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
			if (spriteFrameSheet == null)
			{
				return;
			}
			Texture2D texture = spriteFrameSheet.Texture;
			int remaining = particleLayer.ParticlesCount;
			ColorF baseColor = new ColorF(in color);
			ColorF particleColor = baseColor;
			IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
			fixed (byte* data = particleLayer.ParticlesData)
			{
				Particle1278024* particles = (Particle1278024*)data;
				int index = 0;
				while (remaining > 0)
				{
					// Same batch split as the other renderers.
					int batchCount = ((remaining <= 10922) ? remaining : 10922);
					remaining -= batchCount;
					quadRenderBuffer.PrepareBuffer(texture, batchCount);
					VertexPosition2DColorFTexture* vertex = (VertexPosition2DColorFTexture*)(void*)quadRenderBuffer.AllocBuffer(batchCount);
					int batchEnd = index + batchCount;
					while (index < batchEnd)
					{
						Particle1278024* particle = &particles[index];
						SpriteFrame spriteFrame = spriteFrameSheet.FrameArray[0];
						// Green, blue and alpha are multiplied by the particle's factors, and red
						// stays at the layer value.
						particleColor.G = baseColor.G * particle->ColorG;
						particleColor.B = baseColor.B * particle->ColorB;
						particleColor.A = baseColor.A * particle->ColorA;
						float frameScaleX = particle->RenderSizeX * spriteFrame.InverseWidth;
						float frameScaleY = particle->RenderSizeX * spriteFrame.InverseHeight;
						float halfWidth = particle->RenderSizeX * 0.5f;
						float halfHeight = halfWidth;
						float left = (0f - halfWidth) + spriteFrame.RenderQuad.X1 * frameScaleX;
						float top = (0f - halfHeight) + spriteFrame.RenderQuad.Y1 * frameScaleY;
						float right = (0f - halfWidth) + spriteFrame.RenderQuad.X2 * frameScaleX;
						float bottom = (0f - halfHeight) + spriteFrame.RenderQuad.Y2 * frameScaleY;
						float originX = position.X + particle->RenderPosition.X;
						float originY = position.Y + particle->RenderPosition.Y;
						// With no rotation, each corner is just scaled per axis and added to the
						// particle's origin.
						float m11 = 1f * scale.X;
						float m12 = -0f * scale.Y;
						float m21 = 0f * scale.X;
						float m22 = 1f * scale.Y;
						float u = spriteFrame.RenderQuad.U1;
						float v = spriteFrame.RenderQuad.V1;
						float u2 = spriteFrame.RenderQuad.U2;
						float v2 = spriteFrame.RenderQuad.V2;
						vertex->Position.X = originX + (m11 * left + m12 * bottom);
						vertex->Position.Y = originY + (m21 * left + m22 * bottom);
						vertex->TextureCoordinates.X = u;
						vertex->TextureCoordinates.Y = v2;
						vertex->Color = particleColor;
						vertex[1].Position.X = originX + (m11 * left + m12 * top);
						vertex[1].Position.Y = originY + (m21 * left + m22 * top);
						vertex[1].TextureCoordinates.X = u;
						vertex[1].TextureCoordinates.Y = v;
						vertex[1].Color = particleColor;
						vertex[2].Position.X = originX + (m11 * right + m12 * top);
						vertex[2].Position.Y = originY + (m21 * right + m22 * top);
						vertex[2].TextureCoordinates.X = u2;
						vertex[2].TextureCoordinates.Y = v;
						vertex[2].Color = particleColor;
						vertex[3].Position.X = originX + (m11 * right + m12 * bottom);
						vertex[3].Position.Y = originY + (m21 * right + m22 * bottom);
						vertex[3].TextureCoordinates.X = u2;
						vertex[3].TextureCoordinates.Y = v2;
						vertex[3].Color = particleColor;
						index++;
						vertex += 4;
					}
				}
			}
		}
	}
	/// <summary>
	/// Performs the same computation as the previous renderer but reads the bytes as
	/// Particle1277960 records.
	/// </summary>
	public class LayerRenderer1277960 : LayerRenderer
	{
		public unsafe override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
			if (spriteFrameSheet == null)
			{
				return;
			}
			Texture2D texture = spriteFrameSheet.Texture;
			int remaining = particleLayer.ParticlesCount;
			ColorF baseColor = new ColorF(in color);
			ColorF particleColor = baseColor;
			IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
			fixed (byte* data = particleLayer.ParticlesData)
			{
				// The record stride is sizeof(Particle1277960), so the struct must match how
				// ParticlesData is laid out.
				Particle1277960* particles = (Particle1277960*)data;
				int index = 0;
				while (remaining > 0)
				{
					int batchCount = ((remaining <= 10922) ? remaining : 10922);
					remaining -= batchCount;
					quadRenderBuffer.PrepareBuffer(texture, batchCount);
					VertexPosition2DColorFTexture* vertex = (VertexPosition2DColorFTexture*)(void*)quadRenderBuffer.AllocBuffer(batchCount);
					int batchEnd = index + batchCount;
					while (index < batchEnd)
					{
						Particle1277960* particle = &particles[index];
						// Frame 0 only; the sheet must contain at least one frame.
						SpriteFrame spriteFrame = spriteFrameSheet.FrameArray[0];
						// Green, blue and alpha come from the particle, and red keeps the layer
						// value.
						particleColor.G = baseColor.G * particle->ColorG;
						particleColor.B = baseColor.B * particle->ColorB;
						particleColor.A = baseColor.A * particle->ColorA;
						float frameScaleX = particle->RenderSizeX * spriteFrame.InverseWidth;
						float frameScaleY = particle->RenderSizeX * spriteFrame.InverseHeight;
						float halfWidth = particle->RenderSizeX * 0.5f;
						float halfHeight = halfWidth;
						float left = (0f - halfWidth) + spriteFrame.RenderQuad.X1 * frameScaleX;
						float top = (0f - halfHeight) + spriteFrame.RenderQuad.Y1 * frameScaleY;
						float right = (0f - halfWidth) + spriteFrame.RenderQuad.X2 * frameScaleX;
						float bottom = (0f - halfHeight) + spriteFrame.RenderQuad.Y2 * frameScaleY;
						float originX = position.X + particle->RenderPosition.X;
						float originY = position.Y + particle->RenderPosition.Y;
						// Identity rotation: m12 and m21 are zero, so the scaled corners are not
						// rotated.
						float m11 = 1f * scale.X;
						float m12 = -0f * scale.Y;
						float m21 = 0f * scale.X;
						float m22 = 1f * scale.Y;
						float u = spriteFrame.RenderQuad.U1;
						float v = spriteFrame.RenderQuad.V1;
						float u2 = spriteFrame.RenderQuad.U2;
						float v2 = spriteFrame.RenderQuad.V2;
						vertex->Position.X = originX + (m11 * left + m12 * bottom);
						vertex->Position.Y = originY + (m21 * left + m22 * bottom);
						vertex->TextureCoordinates.X = u;
						vertex->TextureCoordinates.Y = v2;
						vertex->Color = particleColor;
						vertex[1].Position.X = originX + (m11 * left + m12 * top);
						vertex[1].Position.Y = originY + (m21 * left + m22 * top);
						vertex[1].TextureCoordinates.X = u;
						vertex[1].TextureCoordinates.Y = v;
						vertex[1].Color = particleColor;
						vertex[2].Position.X = originX + (m11 * right + m12 * top);
						vertex[2].Position.Y = originY + (m21 * right + m22 * top);
						vertex[2].TextureCoordinates.X = u2;
						vertex[2].TextureCoordinates.Y = v;
						vertex[2].Color = particleColor;
						vertex[3].Position.X = originX + (m11 * right + m12 * bottom);
						vertex[3].Position.Y = originY + (m21 * right + m22 * bottom);
						vertex[3].TextureCoordinates.X = u2;
						vertex[3].TextureCoordinates.Y = v2;
						vertex[3].Color = particleColor;
						index++;
						vertex += 4;
					}
				}
			}
		}
	}
	/// <summary>
	/// Draws unrotated quads with an animated frame and a per-particle alpha; red, green and blue
	/// come from the layer color.
	/// </summary>
	public class LayerRenderer5374024 : LayerRenderer
	{
		public unsafe override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
			if (spriteFrameSheet == null)
			{
				return;
			}
			Texture2D texture = spriteFrameSheet.Texture;
			int remaining = particleLayer.ParticlesCount;
			ColorF baseColor = new ColorF(in color);
			ColorF particleColor = baseColor;
			IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
			fixed (byte* data = particleLayer.ParticlesData)
			{
				Particle5374024* particles = (Particle5374024*)data;
				int index = 0;
				while (remaining > 0)
				{
					int batchCount = ((remaining <= 10922) ? remaining : 10922);
					remaining -= batchCount;
					quadRenderBuffer.PrepareBuffer(texture, batchCount);
					VertexPosition2DColorFTexture* vertex = (VertexPosition2DColorFTexture*)(void*)quadRenderBuffer.AllocBuffer(batchCount);
					// Frame count and its reciprocal feed the frame wrapping below.
					int frameCount = spriteFrameSheet.FrameCount;
					double inverseFrameCount = spriteFrameSheet.InverseFrameCount;
					int batchEnd = index + batchCount;
					while (index < batchEnd)
					{
						Particle5374024* particle = &particles[index];
						// The frame wraps into the sheet, so with 5 frames, frame 12 selects index
						// 2.
						int frameIndex = MathHelper.Mod((int)particle->Frame, frameCount, inverseFrameCount);
						// A negative remainder is shifted up by frameCount.
						if (frameIndex < 0)
						{
							frameIndex += frameCount;
						}
						SpriteFrame spriteFrame = spriteFrameSheet.FrameArray[frameIndex];
						// Only alpha varies per particle, so this is the only channel rewritten.
						particleColor.A = baseColor.A * particle->ColorA;
						float frameScaleX = particle->RenderSizeX * spriteFrame.InverseWidth;
						float frameScaleY = particle->RenderSizeX * spriteFrame.InverseHeight;
						float halfWidth = particle->RenderSizeX * 0.5f;
						float halfHeight = halfWidth;
						float left = (0f - halfWidth) + spriteFrame.RenderQuad.X1 * frameScaleX;
						float top = (0f - halfHeight) + spriteFrame.RenderQuad.Y1 * frameScaleY;
						float right = (0f - halfWidth) + spriteFrame.RenderQuad.X2 * frameScaleX;
						float bottom = (0f - halfHeight) + spriteFrame.RenderQuad.Y2 * frameScaleY;
						float originX = position.X + particle->RenderPosition.X;
						float originY = position.Y + particle->RenderPosition.Y;
						// Even though the frame animates, the quad is never rotated: the matrix is
						// the identity scaled per axis.
						float m11 = 1f * scale.X;
						float m12 = -0f * scale.Y;
						float m21 = 0f * scale.X;
						float m22 = 1f * scale.Y;
						float u = spriteFrame.RenderQuad.U1;
						float v = spriteFrame.RenderQuad.V1;
						float u2 = spriteFrame.RenderQuad.U2;
						float v2 = spriteFrame.RenderQuad.V2;
						vertex->Position.X = originX + (m11 * left + m12 * bottom);
						vertex->Position.Y = originY + (m21 * left + m22 * bottom);
						vertex->TextureCoordinates.X = u;
						vertex->TextureCoordinates.Y = v2;
						vertex->Color = particleColor;
						vertex[1].Position.X = originX + (m11 * left + m12 * top);
						vertex[1].Position.Y = originY + (m21 * left + m22 * top);
						vertex[1].TextureCoordinates.X = u;
						vertex[1].TextureCoordinates.Y = v;
						vertex[1].Color = particleColor;
						vertex[2].Position.X = originX + (m11 * right + m12 * top);
						vertex[2].Position.Y = originY + (m21 * right + m22 * top);
						vertex[2].TextureCoordinates.X = u2;
						vertex[2].TextureCoordinates.Y = v;
						vertex[2].Color = particleColor;
						vertex[3].Position.X = originX + (m11 * right + m12 * bottom);
						vertex[3].Position.Y = originY + (m21 * right + m22 * bottom);
						vertex[3].TextureCoordinates.X = u2;
						vertex[3].TextureCoordinates.Y = v2;
						vertex[3].Color = particleColor;
						index++;
						vertex += 4;
					}
				}
			}
		}
	}
	/// <summary>
	/// Draws unrotated quads from frame 0 with red, blue and alpha from the particle; green keeps
	/// the layer value.
	/// </summary>
	public class LayerRenderer1261576 : LayerRenderer
	{
		public unsafe override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			SpriteFrameSheet spriteFrameSheet = particleLayer.SpriteFrameSheet;
			if (spriteFrameSheet == null)
			{
				return;
			}
			Texture2D texture = spriteFrameSheet.Texture;
			int remaining = particleLayer.ParticlesCount;
			ColorF baseColor = new ColorF(in color);
			ColorF particleColor = baseColor;
			IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
			fixed (byte* data = particleLayer.ParticlesData)
			{
				Particle1261576* particles = (Particle1261576*)data;
				int index = 0;
				while (remaining > 0)
				{
					// Same batch split, at most 10922 particles per PrepareBuffer and AllocBuffer
					// pair.
					int batchCount = ((remaining <= 10922) ? remaining : 10922);
					remaining -= batchCount;
					quadRenderBuffer.PrepareBuffer(texture, batchCount);
					VertexPosition2DColorFTexture* vertex = (VertexPosition2DColorFTexture*)(void*)quadRenderBuffer.AllocBuffer(batchCount);
					int batchEnd = index + batchCount;
					while (index < batchEnd)
					{
						Particle1261576* particle = &particles[index];
						// A fixed frame 0 means the sheet needs at least one frame.
						SpriteFrame spriteFrame = spriteFrameSheet.FrameArray[0];
						// Red, blue and alpha are rewritten for each particle, and green stays at
						// the layer color for the whole call.
						particleColor.R = baseColor.R * particle->ColorR;
						particleColor.B = baseColor.B * particle->ColorB;
						particleColor.A = baseColor.A * particle->ColorA;
						float frameScaleX = particle->RenderSizeX * spriteFrame.InverseWidth;
						float frameScaleY = particle->RenderSizeX * spriteFrame.InverseHeight;
						float halfWidth = particle->RenderSizeX * 0.5f;
						float halfHeight = halfWidth;
						float left = (0f - halfWidth) + spriteFrame.RenderQuad.X1 * frameScaleX;
						float top = (0f - halfHeight) + spriteFrame.RenderQuad.Y1 * frameScaleY;
						float right = (0f - halfWidth) + spriteFrame.RenderQuad.X2 * frameScaleX;
						float bottom = (0f - halfHeight) + spriteFrame.RenderQuad.Y2 * frameScaleY;
						float originX = position.X + particle->RenderPosition.X;
						float originY = position.Y + particle->RenderPosition.Y;
						// Identity rotation times scale, so each corner moves only along its own
						// axis.
						float m11 = 1f * scale.X;
						float m12 = -0f * scale.Y;
						float m21 = 0f * scale.X;
						float m22 = 1f * scale.Y;
						float u = spriteFrame.RenderQuad.U1;
						float v = spriteFrame.RenderQuad.V1;
						float u2 = spriteFrame.RenderQuad.U2;
						float v2 = spriteFrame.RenderQuad.V2;
						// Same four-corner order and texture pairing as the other renderers.
						vertex->Position.X = originX + (m11 * left + m12 * bottom);
						vertex->Position.Y = originY + (m21 * left + m22 * bottom);
						vertex->TextureCoordinates.X = u;
						vertex->TextureCoordinates.Y = v2;
						vertex->Color = particleColor;
						vertex[1].Position.X = originX + (m11 * left + m12 * top);
						vertex[1].Position.Y = originY + (m21 * left + m22 * top);
						vertex[1].TextureCoordinates.X = u;
						vertex[1].TextureCoordinates.Y = v;
						vertex[1].Color = particleColor;
						vertex[2].Position.X = originX + (m11 * right + m12 * top);
						vertex[2].Position.Y = originY + (m21 * right + m22 * top);
						vertex[2].TextureCoordinates.X = u2;
						vertex[2].TextureCoordinates.Y = v;
						vertex[2].Color = particleColor;
						vertex[3].Position.X = originX + (m11 * right + m12 * bottom);
						vertex[3].Position.Y = originY + (m21 * right + m22 * bottom);
						vertex[3].TextureCoordinates.X = u2;
						vertex[3].TextureCoordinates.Y = v2;
						vertex[3].Color = particleColor;
						index++;
						vertex += 4;
					}
				}
			}
		}
	}
}
