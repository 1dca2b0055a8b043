/*
 * Turns the particles of a layer into textured quads written straight into a batched vertex
 * buffer, with one renderer class per particle struct layout. Every Render pins the layer's raw
 * particle bytes, views them as an array of its own particle struct, and walks them in batches of
 * at most 10922 quads. Each batch calls PrepareBuffer with the sheet texture, then AllocBuffer,
 * and four vertices are written per particle. The classes differ in which sprite frame they pick
 * (frame 0 or the particle's wrapped Frame), whether they rotate by the particle's Rotate angle,
 * and which color channels the particle tints. Renderers that tint use float colors and the ColorF
 * vertex layout, while the rest copy the layer color into the byte Color layout. Geometry is the
 * frame's render quad sized to the particle's RenderSizeX and centred on its RenderPosition, with
 * the corner offsets scaled, optionally rotated, then shifted by the layer position.
 */
using Evtero.Graphics.Batching;
using Evtero.Graphics.VertexLayout;
using Evtero.Utils;


namespace Evtero.Particles.Emotion
{
	/// <summary>
	/// Draws each particle with the sheet's first frame and no rotation, tinting only the blue
	/// channel by the particle's ColorB; it is the only renderer here pairing frame 0 with a
	/// float-color tint.
	/// </summary>
	public unsafe class LayerRenderer1114120 : LayerRenderer
	{
		/// <summary>
		/// position offsets every particle, scale stretches each quad about its own centre before
		/// that offset, color is the base tint, and batchStateManager supplies the vertex buffer
		/// written into.
		/// </summary>
		public override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			Sprite.SpriteFrameSheet frameSheet = particleLayer.SpriteFrameSheet;

			// A layer without a frame sheet has no texture or frames, so nothing is drawn and no
			// buffer is requested.
			if (frameSheet is null) {
				return;
			}

			Graphics.Texture2D spriteTexture = frameSheet.Texture;

			int particlesCount = particleLayer.ParticlesCount;

			// The byte-based layer color is converted once to floats so per-particle channel
			// factors can be multiplied in; particleColor is the value written to the vertices and
			// particleColor0 is the base each product starts from.
			ColorF particleColor0 = new ColorF(color);
			ColorF particleColor = particleColor0;

			// The layout requested here must match the vertex struct cast after AllocBuffer; this
			// class writes VertexPosition2DColorFTexture, and a different layout would make the
			// writes land in memory of the wrong shape.
			IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(LayoutPosition2DColorFTexture.Description.IntType);

			// fixed pins the particle byte array so the GC cannot move it while raw pointers into
			// it are used, and no pointer may be kept past this block. The bytes must hold at
			// least ParticlesCount Particle1114120 structs back to back, since nothing here checks
			// the length.
			fixed (byte* particlesBytes = particleLayer.ParticlesData) {
				Particle1114120* particle = (Particle1114120*)particlesBytes;

				// A full batch of 10922 quads is 43688 vertices; larger layers are split across
				// several PrepareBuffer and AllocBuffer rounds.
				const int maxQuadBatchSize = 10922; // Max quads count in one buffer

				// pr is the particle index across the whole layer and is not reset per batch, so
				// each batch continues where the previous one stopped.
				int pr = 0;
				while (particlesCount > 0) {
					// Example: 25000 particles give batches of 10922, 10922 and 3156, covering
					// indices 0 to 10921, 10922 to 21843 and 21844 to 24999; with zero particles
					// the loop never runs.
					int batchSize = particlesCount > maxQuadBatchSize ? maxQuadBatchSize : particlesCount;
					particlesCount -= batchSize;

					// PrepareBuffer is called with the texture and quad count before AllocBuffer
					// in every batch; keep that order when editing.
					quadRenderBuffer.PrepareBuffer(spriteTexture, batchSize);

					// The returned memory is treated as batchSize times four contiguous vertices,
					// and the inner loop advances the pointer by exactly four per particle so it
					// ends just past the last allocated vertex.
					Graphics.VertexPosition2DColorFTexture* vertex = (Graphics.VertexPosition2DColorFTexture*)quadRenderBuffer.AllocBuffer(batchSize);

					int prEnd = pr + batchSize;
					while (pr < prEnd) {
						Particle1114120* particle1 = particle + pr;
						// Frame 0 is read for every particle, so this renderer never animates and
						// needs FrameArray to hold at least one frame.
						Sprite.SpriteFrame spriteFrame = frameSheet.FrameArray[0];

						// Only blue is scaled by the particle; red, green and alpha are never
						// assigned here and stay as converted from color.
						particleColor.B = particleColor0.B * particle1->ColorB;
						// Both factors use RenderSizeX, so ux and uy map frame-space coordinates
						// onto a box RenderSizeX wide and RenderSizeX tall.
						float ux = particle1->RenderSizeX * spriteFrame.InverseWidth, uy = particle1->RenderSizeX * spriteFrame.InverseHeight;
						float dx = particle1->RenderSizeX * 0.5f, dy = dx;
						// Corners are relative to the particle centre: dx recentres the box and
						// X1..X2, Y1..Y2 pick the frame's drawn region inside it. Example:
						// RenderSizeX 32 with a frame whose InverseWidth is 1/64 gives ux 0.5 and
						// dx 16, so X1 = 0 and X2 = 64 give lx = -16 and ux1 = 16.
						float lx = -dx + spriteFrame.RenderQuad.X1 * ux, bvx = -dy + spriteFrame.RenderQuad.Y1 * uy;
						float ux1 = -dx + spriteFrame.RenderQuad.X2 * ux, by = -dy + spriteFrame.RenderQuad.Y2 * uy;
						// Particle positions are relative to the layer position and are not
						// scaled; only the corner offsets go through the matrix below.
						float x = position.X + particle1->RenderPosition.X, y = position.Y + particle1->RenderPosition.Y;
						// Without rotation the matrix is the identity scaled per axis, so s01 and
						// s10 are zero and each corner offset becomes (scale.X * offsetX, scale.Y
						// * offsetY).
						float s00 = 1f * scale.X, s01 = -0f * scale.Y;
						float s10 = 0f * scale.X, s11 = 1f * scale.Y;
						// tv holds V2 and tv1 holds V1, so corners built from by (Y2) take V2 and
						// corners built from bvx (Y1) take V1, keeping texture rows aligned with
						// the quad edges.
						float tu = spriteFrame.RenderQuad.U1, tv1 = spriteFrame.RenderQuad.V1;
						float tu1 = spriteFrame.RenderQuad.U2, tv = spriteFrame.RenderQuad.V2;
						// Corners go X1/Y2, X1/Y1, X2/Y1, X2/Y2, a walk around the rectangle; the
						// vertex order and each corner's UV pairing must stay as written.
						vertex->Position.X = x + (s00 * lx + s01 * by);
						vertex->Position.Y = y + (s10 * lx + s11 * by);
						vertex->TextureCoordinates.X = tu;
						vertex->TextureCoordinates.Y = tv;
						vertex->Color = particleColor;

						(vertex + 1)->Position.X = x + (s00 * lx + s01 * bvx);
						(vertex + 1)->Position.Y = y + (s10 * lx + s11 * bvx);
						(vertex + 1)->TextureCoordinates.X = tu;
						(vertex + 1)->TextureCoordinates.Y = tv1;
						(vertex + 1)->Color = particleColor;

						(vertex + 2)->Position.X = x + (s00 * ux1 + s01 * bvx);
						(vertex + 2)->Position.Y = y + (s10 * ux1 + s11 * bvx);
						(vertex + 2)->TextureCoordinates.X = tu1;
						(vertex + 2)->TextureCoordinates.Y = tv1;
						(vertex + 2)->Color = particleColor;

						(vertex + 3)->Position.X = x + (s00 * ux1 + s01 * by);
						(vertex + 3)->Position.Y = y + (s10 * ux1 + s11 * by);
						(vertex + 3)->TextureCoordinates.X = tu1;
						(vertex + 3)->TextureCoordinates.Y = tv;
						(vertex + 3)->Color = particleColor;

						// pr and vertex advance together, one particle and four vertices per step.
						++pr;
						vertex += 4;
					}
				}
			}
		}
	}

	/// <summary>
	/// Animates by the particle's Frame, rotates each quad by its Rotate angle, and tints red and
	/// blue from the particle.
	/// </summary>
	public unsafe class LayerRenderer5587016 : LayerRenderer
	{
		public override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			Sprite.SpriteFrameSheet frameSheet = particleLayer.SpriteFrameSheet;

			if (frameSheet is null) {
				return;
			}

			// The texture is read once and passed to every batch, so all quads of the layer use
			// the same sheet texture.
			Graphics.Texture2D spriteTexture = frameSheet.Texture;

			int particlesCount = particleLayer.ParticlesCount;

			ColorF particleColor0 = new ColorF(color);
			ColorF particleColor = particleColor0;

			IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(LayoutPosition2DColorFTexture.Description.IntType);

			fixed (byte* particlesBytes = particleLayer.ParticlesData) {
				Particle5587016* particle = (Particle5587016*)particlesBytes;

				const int maxQuadBatchSize = 10922; // Max quads count in one buffer

				int pr = 0;
				while (particlesCount > 0) {
					int batchSize = particlesCount > maxQuadBatchSize ? maxQuadBatchSize : particlesCount;
					particlesCount -= batchSize;

					quadRenderBuffer.PrepareBuffer(spriteTexture, batchSize);

					Graphics.VertexPosition2DColorFTexture* vertex = (Graphics.VertexPosition2DColorFTexture*)quadRenderBuffer.AllocBuffer(batchSize);

					// Frame count and its inverse are read once per batch and reused by every
					// particle of that batch for the wrap below.
					int frameCount = frameSheet.FrameCount;
					double invFrameCount = frameSheet.InverseFrameCount;
					int prEnd = pr + batchSize;
					while (pr < prEnd) {
						Particle5587016* particle1 = particle + pr;

						// If Frame is fractional, the int cast truncates toward zero, so 2.7
						// selects 2 and -0.5 selects 0, before Mod wraps the index by frameCount.
						int frame = MathHelper.Mod((int)particle1->Frame, frameCount, invFrameCount);

						// A negative result is shifted into range: -1 with 4 frames becomes 3, so
						// the index stays between 0 and frameCount - 1 for FrameArray.
						if (frame < 0) {
							frame += frameCount;
						}

						// The frame is picked per particle, so neighbouring quads in one batch may
						// show different frames of the same texture.
						Sprite.SpriteFrame spriteFrame = frameSheet.FrameArray[frame];

						// Red and blue are scaled by the particle; green and alpha keep the
						// converted layer color.
						particleColor.R = particleColor0.R * particle1->ColorR;
						particleColor.B = particleColor0.B * particle1->ColorB;
						float ux = particle1->RenderSizeX * spriteFrame.InverseWidth, uy = particle1->RenderSizeX * spriteFrame.InverseHeight;
						float dx = particle1->RenderSizeX * 0.5f, dy = dx;
						float lx = -dx + spriteFrame.RenderQuad.X1 * ux, bvx = -dy + spriteFrame.RenderQuad.Y1 * uy;
						float ux1 = -dx + spriteFrame.RenderQuad.X2 * ux, by = -dy + spriteFrame.RenderQuad.Y2 * uy;
						float x = position.X + particle1->RenderPosition.X, y = position.Y + particle1->RenderPosition.Y;
						// Rotate is in degrees and is converted to radians before cos and sin are
						// taken, once per particle.
						MathHelper.CosSin(MathHelper.ToRadians(particle1->Rotate), out float c, out float s);
						// The matrix applies scale first and rotation second: an offset (px, py)
						// becomes (c*sx*px - s*sy*py, s*sx*px + c*sy*py). Example: Rotate 90 gives
						// c about 0 and s 1, so with unit scale the corner (-16, 16) maps to (-16,
						// -16).
						float s00 = c * scale.X, s01 = -s * scale.Y;
						float s10 = s * scale.X, s11 = c * scale.Y;
						float tu = spriteFrame.RenderQuad.U1, tv1 = spriteFrame.RenderQuad.V1;
						float tu1 = spriteFrame.RenderQuad.U2, tv = spriteFrame.RenderQuad.V2;
						vertex->Position.X = x + (s00 * lx + s01 * by);
						vertex->Position.Y = y + (s10 * lx + s11 * by);
						vertex->TextureCoordinates.X = tu;
						vertex->TextureCoordinates.Y = tv;
						vertex->Color = particleColor;

						(vertex + 1)->Position.X = x + (s00 * lx + s01 * bvx);
						(vertex + 1)->Position.Y = y + (s10 * lx + s11 * bvx);
						(vertex + 1)->TextureCoordinates.X = tu;
						(vertex + 1)->TextureCoordinates.Y = tv1;
						(vertex + 1)->Color = particleColor;

						(vertex + 2)->Position.X = x + (s00 * ux1 + s01 * bvx);
						(vertex + 2)->Position.Y = y + (s10 * ux1 + s11 * bvx);
						(vertex + 2)->TextureCoordinates.X = tu1;
						(vertex + 2)->TextureCoordinates.Y = tv1;
						(vertex + 2)->Color = particleColor;

						(vertex + 3)->Position.X = x + (s00 * ux1 + s01 * by);
						(vertex + 3)->Position.Y = y + (s10 * ux1 + s11 * by);
						(vertex + 3)->TextureCoordinates.X = tu1;
						(vertex + 3)->TextureCoordinates.Y = tv;
						(vertex + 3)->Color = particleColor;

						++pr;
						vertex += 4;
					}
				}
			}
		}
	}

	/// <summary>
	/// Same frame choice and rotation as LayerRenderer5587016, but the particle tints only the blue
	/// channel.
	/// </summary>
	public unsafe class LayerRenderer5570568 : LayerRenderer
	{
		public override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			Sprite.SpriteFrameSheet frameSheet = particleLayer.SpriteFrameSheet;

			if (frameSheet is null) {
				return;
			}

			Graphics.Texture2D spriteTexture = frameSheet.Texture;

			int particlesCount = particleLayer.ParticlesCount;

			ColorF particleColor0 = new ColorF(color);
			ColorF particleColor = particleColor0;

			IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(LayoutPosition2DColorFTexture.Description.IntType);

			fixed (byte* particlesBytes = particleLayer.ParticlesData) {
				Particle5570568* particle = (Particle5570568*)particlesBytes;

				const int maxQuadBatchSize = 10922; // Max quads count in one buffer

				int pr = 0;
				while (particlesCount > 0) {
					int batchSize = particlesCount > maxQuadBatchSize ? maxQuadBatchSize : particlesCount;
					particlesCount -= batchSize;

					quadRenderBuffer.PrepareBuffer(spriteTexture, batchSize);

					Graphics.VertexPosition2DColorFTexture* vertex = (Graphics.VertexPosition2DColorFTexture*)quadRenderBuffer.AllocBuffer(batchSize);

					int frameCount = frameSheet.FrameCount;
					double invFrameCount = frameSheet.InverseFrameCount;
					int prEnd = pr + batchSize;
					while (pr < prEnd) {
						Particle5570568* particle1 = particle + pr;

						// Frame is wrapped exactly as in LayerRenderer5587016, including the shift
						// of negative results.
						int frame = MathHelper.Mod((int)particle1->Frame, frameCount, invFrameCount);

						if (frame < 0) {
							frame += frameCount;
						}

						Sprite.SpriteFrame spriteFrame = frameSheet.FrameArray[frame];

						// Only blue takes the particle factor; red, green and alpha come from the
						// layer color.
						particleColor.B = particleColor0.B * particle1->ColorB;
						float ux = particle1->RenderSizeX * spriteFrame.InverseWidth, uy = particle1->RenderSizeX * spriteFrame.InverseHeight;
						float dx = particle1->RenderSizeX * 0.5f, dy = dx;
						float lx = -dx + spriteFrame.RenderQuad.X1 * ux, bvx = -dy + spriteFrame.RenderQuad.Y1 * uy;
						float ux1 = -dx + spriteFrame.RenderQuad.X2 * ux, by = -dy + spriteFrame.RenderQuad.Y2 * uy;
						float x = position.X + particle1->RenderPosition.X, y = position.Y + particle1->RenderPosition.Y;
						MathHelper.CosSin(MathHelper.ToRadians(particle1->Rotate), out float c, out float s);
						float s00 = c * scale.X, s01 = -s * scale.Y;
						float s10 = s * scale.X, s11 = c * scale.Y;
						float tu = spriteFrame.RenderQuad.U1, tv1 = spriteFrame.RenderQuad.V1;
						float tu1 = spriteFrame.RenderQuad.U2, tv = spriteFrame.RenderQuad.V2;
						vertex->Position.X = x + (s00 * lx + s01 * by);
						vertex->Position.Y = y + (s10 * lx + s11 * by);
						vertex->TextureCoordinates.X = tu;
						vertex->TextureCoordinates.Y = tv;
						vertex->Color = particleColor;

						(vertex + 1)->Position.X = x + (s00 * lx + s01 * bvx);
						(vertex + 1)->Position.Y = y + (s10 * lx + s11 * bvx);
						(vertex + 1)->TextureCoordinates.X = tu;
						(vertex + 1)->TextureCoordinates.Y = tv1;
						(vertex + 1)->Color = particleColor;

						(vertex + 2)->Position.X = x + (s00 * ux1 + s01 * bvx);
						(vertex + 2)->Position.Y = y + (s10 * ux1 + s11 * bvx);
						(vertex + 2)->TextureCoordinates.X = tu1;
						(vertex + 2)->TextureCoordinates.Y = tv1;
						(vertex + 2)->Color = particleColor;

						(vertex + 3)->Position.X = x + (s00 * ux1 + s01 * by);
						(vertex + 3)->Position.Y = y + (s10 * ux1 + s11 * by);
						(vertex + 3)->TextureCoordinates.X = tu1;
						(vertex + 3)->TextureCoordinates.Y = tv;
						(vertex + 3)->Color = particleColor;

						++pr;
						vertex += 4;
					}
				}
			}
		}
	}

	/// <summary>
	/// Animated and rotated, and the only renderer here that tints all four channels, alpha
	/// included, from the particle.
	/// </summary>
	public unsafe class LayerRenderer5750856 : LayerRenderer
	{
		public override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			Sprite.SpriteFrameSheet frameSheet = particleLayer.SpriteFrameSheet;

			if (frameSheet is null) {
				return;
			}

			Graphics.Texture2D spriteTexture = frameSheet.Texture;

			int particlesCount = particleLayer.ParticlesCount;

			ColorF particleColor0 = new ColorF(color);
			ColorF particleColor = particleColor0;

			IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(LayoutPosition2DColorFTexture.Description.IntType);

			fixed (byte* particlesBytes = particleLayer.ParticlesData) {
				Particle5750856* particle = (Particle5750856*)particlesBytes;

				const int maxQuadBatchSize = 10922; // Max quads count in one buffer

				int pr = 0;
				while (particlesCount > 0) {
					int batchSize = particlesCount > maxQuadBatchSize ? maxQuadBatchSize : particlesCount;
					particlesCount -= batchSize;

					quadRenderBuffer.PrepareBuffer(spriteTexture, batchSize);

					Graphics.VertexPosition2DColorFTexture* vertex = (Graphics.VertexPosition2DColorFTexture*)quadRenderBuffer.AllocBuffer(batchSize);

					int frameCount = frameSheet.FrameCount;
					double invFrameCount = frameSheet.InverseFrameCount;
					int prEnd = pr + batchSize;
					while (pr < prEnd) {
						Particle5750856* particle1 = particle + pr;

						int frame = MathHelper.Mod((int)particle1->Frame, frameCount, invFrameCount);

						if (frame < 0) {
							frame += frameCount;
						}

						Sprite.SpriteFrame spriteFrame = frameSheet.FrameArray[frame];

						// Each channel is the layer channel times the particle channel; for
						// example, a particle ColorA of 0.5 with a layer alpha of 1 gives alpha
						// 0.5.
						particleColor.R = particleColor0.R * particle1->ColorR;
						particleColor.G = particleColor0.G * particle1->ColorG;
						particleColor.B = particleColor0.B * particle1->ColorB;
						particleColor.A = particleColor0.A * particle1->ColorA;
						float ux = particle1->RenderSizeX * spriteFrame.InverseWidth, uy = particle1->RenderSizeX * spriteFrame.InverseHeight;
						float dx = particle1->RenderSizeX * 0.5f, dy = dx;
						float lx = -dx + spriteFrame.RenderQuad.X1 * ux, bvx = -dy + spriteFrame.RenderQuad.Y1 * uy;
						float ux1 = -dx + spriteFrame.RenderQuad.X2 * ux, by = -dy + spriteFrame.RenderQuad.Y2 * uy;
						float x = position.X + particle1->RenderPosition.X, y = position.Y + particle1->RenderPosition.Y;
						MathHelper.CosSin(MathHelper.ToRadians(particle1->Rotate), out float c, out float s);
						float s00 = c * scale.X, s01 = -s * scale.Y;
						float s10 = s * scale.X, s11 = c * scale.Y;
						float tu = spriteFrame.RenderQuad.U1, tv1 = spriteFrame.RenderQuad.V1;
						float tu1 = spriteFrame.RenderQuad.U2, tv = spriteFrame.RenderQuad.V2;
						vertex->Position.X = x + (s00 * lx + s01 * by);
						vertex->Position.Y = y + (s10 * lx + s11 * by);
						vertex->TextureCoordinates.X = tu;
						vertex->TextureCoordinates.Y = tv;
						vertex->Color = particleColor;

						(vertex + 1)->Position.X = x + (s00 * lx + s01 * bvx);
						(vertex + 1)->Position.Y = y + (s10 * lx + s11 * bvx);
						(vertex + 1)->TextureCoordinates.X = tu;
						(vertex + 1)->TextureCoordinates.Y = tv1;
						(vertex + 1)->Color = particleColor;

						(vertex + 2)->Position.X = x + (s00 * ux1 + s01 * bvx);
						(vertex + 2)->Position.Y = y + (s10 * ux1 + s11 * bvx);
						(vertex + 2)->TextureCoordinates.X = tu1;
						(vertex + 2)->TextureCoordinates.Y = tv1;
						(vertex + 2)->Color = particleColor;

						(vertex + 3)->Position.X = x + (s00 * ux1 + s01 * by);
						(vertex + 3)->Position.Y = y + (s10 * ux1 + s11 * by);
						(vertex + 3)->TextureCoordinates.X = tu1;
						(vertex + 3)->TextureCoordinates.Y = tv;
						(vertex + 3)->Color = particleColor;

						++pr;
						vertex += 4;
					}
				}
			}
		}
	}

	/// <summary>
	/// Animated and rotated but untinted: every vertex gets the layer color unchanged, in the
	/// byte-color vertex layout.
	/// </summary>
	public unsafe class LayerRenderer5505032 : LayerRenderer
	{
		public override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			Sprite.SpriteFrameSheet frameSheet = particleLayer.SpriteFrameSheet;

			if (frameSheet is null) {
				return;
			}

			Graphics.Texture2D spriteTexture = frameSheet.Texture;

			int particlesCount = particleLayer.ParticlesCount;

			// No float conversion is needed because no per-particle factor is applied; the same
			// value is written to every vertex of every particle.
			Color particleColor = color;

			// This layout pairs with the VertexPosition2DColorTexture cast below, and the two must
			// change together.
			IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(LayoutPosition2DColorTexture.Description.IntType);

			fixed (byte* particlesBytes = particleLayer.ParticlesData) {
				Particle5505032* particle = (Particle5505032*)particlesBytes;

				const int maxQuadBatchSize = 10922; // Max quads count in one buffer

				int pr = 0;
				while (particlesCount > 0) {
					int batchSize = particlesCount > maxQuadBatchSize ? maxQuadBatchSize : particlesCount;
					particlesCount -= batchSize;

					quadRenderBuffer.PrepareBuffer(spriteTexture, batchSize);

					Graphics.VertexPosition2DColorTexture* vertex = (Graphics.VertexPosition2DColorTexture*)quadRenderBuffer.AllocBuffer(batchSize);

					int frameCount = frameSheet.FrameCount;
					double invFrameCount = frameSheet.InverseFrameCount;
					int prEnd = pr + batchSize;
					while (pr < prEnd) {
						Particle5505032* particle1 = particle + pr;

						int frame = MathHelper.Mod((int)particle1->Frame, frameCount, invFrameCount);

						if (frame < 0) {
							frame += frameCount;
						}

						Sprite.SpriteFrame spriteFrame = frameSheet.FrameArray[frame];

						float ux = particle1->RenderSizeX * spriteFrame.InverseWidth, uy = particle1->RenderSizeX * spriteFrame.InverseHeight;
						float dx = particle1->RenderSizeX * 0.5f, dy = dx;
						float lx = -dx + spriteFrame.RenderQuad.X1 * ux, bvx = -dy + spriteFrame.RenderQuad.Y1 * uy;
						float ux1 = -dx + spriteFrame.RenderQuad.X2 * ux, by = -dy + spriteFrame.RenderQuad.Y2 * uy;
						float x = position.X + particle1->RenderPosition.X, y = position.Y + particle1->RenderPosition.Y;
						MathHelper.CosSin(MathHelper.ToRadians(particle1->Rotate), out float c, out float s);
						float s00 = c * scale.X, s01 = -s * scale.Y;
						float s10 = s * scale.X, s11 = c * scale.Y;
						float tu = spriteFrame.RenderQuad.U1, tv1 = spriteFrame.RenderQuad.V1;
						float tu1 = spriteFrame.RenderQuad.U2, tv = spriteFrame.RenderQuad.V2;
						vertex->Position.X = x + (s00 * lx + s01 * by);
						vertex->Position.Y = y + (s10 * lx + s11 * by);
						vertex->TextureCoordinates.X = tu;
						vertex->TextureCoordinates.Y = tv;
						vertex->Color = particleColor;

						(vertex + 1)->Position.X = x + (s00 * lx + s01 * bvx);
						(vertex + 1)->Position.Y = y + (s10 * lx + s11 * bvx);
						(vertex + 1)->TextureCoordinates.X = tu;
						(vertex + 1)->TextureCoordinates.Y = tv1;
						(vertex + 1)->Color = particleColor;

						(vertex + 2)->Position.X = x + (s00 * ux1 + s01 * bvx);
						(vertex + 2)->Position.Y = y + (s10 * ux1 + s11 * bvx);
						(vertex + 2)->TextureCoordinates.X = tu1;
						(vertex + 2)->TextureCoordinates.Y = tv1;
						(vertex + 2)->Color = particleColor;

						(vertex + 3)->Position.X = x + (s00 * ux1 + s01 * by);
						(vertex + 3)->Position.Y = y + (s10 * ux1 + s11 * by);
						(vertex + 3)->TextureCoordinates.X = tu1;
						(vertex + 3)->TextureCoordinates.Y = tv;
						(vertex + 3)->Color = particleColor;

						++pr;
						vertex += 4;
					}
				}
			}
		}
	}

	/// <summary>
	/// Animated without rotation or tint: frames come from Frame, the matrix is plain axis scaling,
	/// and the layer color is copied to every vertex.
	/// </summary>
	public unsafe class LayerRenderer5242952 : LayerRenderer
	{
		public override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			Sprite.SpriteFrameSheet frameSheet = particleLayer.SpriteFrameSheet;

			if (frameSheet is null) {
				return;
			}

			Graphics.Texture2D spriteTexture = frameSheet.Texture;

			int particlesCount = particleLayer.ParticlesCount;

			Color particleColor = color;

			IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(LayoutPosition2DColorTexture.Description.IntType);

			fixed (byte* particlesBytes = particleLayer.ParticlesData) {
				Particle5242952* particle = (Particle5242952*)particlesBytes;

				const int maxQuadBatchSize = 10922; // Max quads count in one buffer

				int pr = 0;
				while (particlesCount > 0) {
					int batchSize = particlesCount > maxQuadBatchSize ? maxQuadBatchSize : particlesCount;
					particlesCount -= batchSize;

					quadRenderBuffer.PrepareBuffer(spriteTexture, batchSize);

					// Byte-color vertices are written here, matching the
					// LayoutPosition2DColorTexture requested above.
					Graphics.VertexPosition2DColorTexture* vertex = (Graphics.VertexPosition2DColorTexture*)quadRenderBuffer.AllocBuffer(batchSize);

					int frameCount = frameSheet.FrameCount;
					double invFrameCount = frameSheet.InverseFrameCount;
					int prEnd = pr + batchSize;
					while (pr < prEnd) {
						Particle5242952* particle1 = particle + pr;

						int frame = MathHelper.Mod((int)particle1->Frame, frameCount, invFrameCount);

						if (frame < 0) {
							frame += frameCount;
						}

						Sprite.SpriteFrame spriteFrame = frameSheet.FrameArray[frame];

						float ux = particle1->RenderSizeX * spriteFrame.InverseWidth, uy = particle1->RenderSizeX * spriteFrame.InverseHeight;
						float dx = particle1->RenderSizeX * 0.5f, dy = dx;
						float lx = -dx + spriteFrame.RenderQuad.X1 * ux, bvx = -dy + spriteFrame.RenderQuad.Y1 * uy;
						float ux1 = -dx + spriteFrame.RenderQuad.X2 * ux, by = -dy + spriteFrame.RenderQuad.Y2 * uy;
						float x = position.X + particle1->RenderPosition.X, y = position.Y + particle1->RenderPosition.Y;
						// These constants are the rotating formula with cos 1 and sin 0, so the
						// vertex code below stays identical to the rotating renderers.
						float s00 = 1f * scale.X, s01 = -0f * scale.Y;
						float s10 = 0f * scale.X, s11 = 1f * scale.Y;
						float tu = spriteFrame.RenderQuad.U1, tv1 = spriteFrame.RenderQuad.V1;
						float tu1 = spriteFrame.RenderQuad.U2, tv = spriteFrame.RenderQuad.V2;
						vertex->Position.X = x + (s00 * lx + s01 * by);
						vertex->Position.Y = y + (s10 * lx + s11 * by);
						vertex->TextureCoordinates.X = tu;
						vertex->TextureCoordinates.Y = tv;
						vertex->Color = particleColor;

						(vertex + 1)->Position.X = x + (s00 * lx + s01 * bvx);
						(vertex + 1)->Position.Y = y + (s10 * lx + s11 * bvx);
						(vertex + 1)->TextureCoordinates.X = tu;
						(vertex + 1)->TextureCoordinates.Y = tv1;
						(vertex + 1)->Color = particleColor;

						(vertex + 2)->Position.X = x + (s00 * ux1 + s01 * bvx);
						(vertex + 2)->Position.Y = y + (s10 * ux1 + s11 * bvx);
						(vertex + 2)->TextureCoordinates.X = tu1;
						(vertex + 2)->TextureCoordinates.Y = tv1;
						(vertex + 2)->Color = particleColor;

						(vertex + 3)->Position.X = x + (s00 * ux1 + s01 * by);
						(vertex + 3)->Position.Y = y + (s10 * ux1 + s11 * by);
						(vertex + 3)->TextureCoordinates.X = tu1;
						(vertex + 3)->TextureCoordinates.Y = tv;
						(vertex + 3)->Color = particleColor;

						++pr;
						vertex += 4;
					}
				}
			}
		}
	}

	/// <summary>
	/// Animated without rotation; float colors let the particle scale the red and alpha channels.
	/// </summary>
	public unsafe class LayerRenderer5390344 : LayerRenderer
	{
		public override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			Sprite.SpriteFrameSheet frameSheet = particleLayer.SpriteFrameSheet;

			if (frameSheet is null) {
				return;
			}

			Graphics.Texture2D spriteTexture = frameSheet.Texture;

			int particlesCount = particleLayer.ParticlesCount;

			ColorF particleColor0 = new ColorF(color);
			ColorF particleColor = particleColor0;

			IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(LayoutPosition2DColorFTexture.Description.IntType);

			fixed (byte* particlesBytes = particleLayer.ParticlesData) {
				Particle5390344* particle = (Particle5390344*)particlesBytes;

				const int maxQuadBatchSize = 10922; // Max quads count in one buffer

				int pr = 0;
				while (particlesCount > 0) {
					int batchSize = particlesCount > maxQuadBatchSize ? maxQuadBatchSize : particlesCount;
					particlesCount -= batchSize;

					quadRenderBuffer.PrepareBuffer(spriteTexture, batchSize);

					// The ColorF vertex type matches the LayoutPosition2DColorFTexture requested
					// above.
					Graphics.VertexPosition2DColorFTexture* vertex = (Graphics.VertexPosition2DColorFTexture*)quadRenderBuffer.AllocBuffer(batchSize);

					int frameCount = frameSheet.FrameCount;
					double invFrameCount = frameSheet.InverseFrameCount;
					int prEnd = pr + batchSize;
					while (pr < prEnd) {
						Particle5390344* particle1 = particle + pr;

						int frame = MathHelper.Mod((int)particle1->Frame, frameCount, invFrameCount);

						if (frame < 0) {
							frame += frameCount;
						}

						Sprite.SpriteFrame spriteFrame = frameSheet.FrameArray[frame];

						// Red and alpha take the particle factor; green and blue keep the layer
						// color.
						particleColor.R = particleColor0.R * particle1->ColorR;
						particleColor.A = particleColor0.A * particle1->ColorA;
						float ux = particle1->RenderSizeX * spriteFrame.InverseWidth, uy = particle1->RenderSizeX * spriteFrame.InverseHeight;
						float dx = particle1->RenderSizeX * 0.5f, dy = dx;
						float lx = -dx + spriteFrame.RenderQuad.X1 * ux, bvx = -dy + spriteFrame.RenderQuad.Y1 * uy;
						float ux1 = -dx + spriteFrame.RenderQuad.X2 * ux, by = -dy + spriteFrame.RenderQuad.Y2 * uy;
						float x = position.X + particle1->RenderPosition.X, y = position.Y + particle1->RenderPosition.Y;
						float s00 = 1f * scale.X, s01 = -0f * scale.Y;
						float s10 = 0f * scale.X, s11 = 1f * scale.Y;
						float tu = spriteFrame.RenderQuad.U1, tv1 = spriteFrame.RenderQuad.V1;
						float tu1 = spriteFrame.RenderQuad.U2, tv = spriteFrame.RenderQuad.V2;
						vertex->Position.X = x + (s00 * lx + s01 * by);
						vertex->Position.Y = y + (s10 * lx + s11 * by);
						vertex->TextureCoordinates.X = tu;
						vertex->TextureCoordinates.Y = tv;
						vertex->Color = particleColor;

						(vertex + 1)->Position.X = x + (s00 * lx + s01 * bvx);
						(vertex + 1)->Position.Y = y + (s10 * lx + s11 * bvx);
						(vertex + 1)->TextureCoordinates.X = tu;
						(vertex + 1)->TextureCoordinates.Y = tv1;
						(vertex + 1)->Color = particleColor;

						(vertex + 2)->Position.X = x + (s00 * ux1 + s01 * bvx);
						(vertex + 2)->Position.Y = y + (s10 * ux1 + s11 * bvx);
						(vertex + 2)->TextureCoordinates.X = tu1;
						(vertex + 2)->TextureCoordinates.Y = tv1;
						(vertex + 2)->Color = particleColor;

						(vertex + 3)->Position.X = x + (s00 * ux1 + s01 * by);
						(vertex + 3)->Position.Y = y + (s10 * ux1 + s11 * by);
						(vertex + 3)->TextureCoordinates.X = tu1;
						(vertex + 3)->TextureCoordinates.Y = tv;
						(vertex + 3)->Color = particleColor;

						++pr;
						vertex += 4;
					}
				}
			}
		}
	}

	/// <summary>
	/// The plainest variant: frame 0 for every particle, no rotation, and the layer color copied to
	/// each vertex.
	/// </summary>
	public unsafe class LayerRenderer1048584 : LayerRenderer
	{
		public override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager)
		{
			Sprite.SpriteFrameSheet frameSheet = particleLayer.SpriteFrameSheet;

			if (frameSheet is null) {
				return;
			}

			Graphics.Texture2D spriteTexture = frameSheet.Texture;

			int particlesCount = particleLayer.ParticlesCount;

			// The layer color is used as given because nothing per particle changes it.
			Color particleColor = color;

			IQuadRenderBuffer quadRenderBuffer = batchStateManager.UseQuadRenderBuffer(LayoutPosition2DColorTexture.Description.IntType);

			fixed (byte* particlesBytes = particleLayer.ParticlesData) {
				Particle1048584* particle = (Particle1048584*)particlesBytes;

				const int maxQuadBatchSize = 10922; // Max quads count in one buffer

				int pr = 0;
				while (particlesCount > 0) {
					int batchSize = particlesCount > maxQuadBatchSize ? maxQuadBatchSize : particlesCount;
					particlesCount -= batchSize;

					quadRenderBuffer.PrepareBuffer(spriteTexture, batchSize);

					Graphics.VertexPosition2DColorTexture* vertex = (Graphics.VertexPosition2DColorTexture*)quadRenderBuffer.AllocBuffer(batchSize);

					int prEnd = pr + batchSize;
					while (pr < prEnd) {
						Particle1048584* particle1 = particle + pr;
						// Always the first frame, so FrameArray needs at least one entry for this
						// renderer.
						Sprite.SpriteFrame spriteFrame = frameSheet.FrameArray[0];

						// Sizing and corner offsets follow the same steps as the other renderers,
						// so any change to quad geometry elsewhere has to be mirrored here to keep
						// layers consistent.
						float ux = particle1->RenderSizeX * spriteFrame.InverseWidth, uy = particle1->RenderSizeX * spriteFrame.InverseHeight;
						float dx = particle1->RenderSizeX * 0.5f, dy = dx;
						float lx = -dx + spriteFrame.RenderQuad.X1 * ux, bvx = -dy + spriteFrame.RenderQuad.Y1 * uy;
						float ux1 = -dx + spriteFrame.RenderQuad.X2 * ux, by = -dy + spriteFrame.RenderQuad.Y2 * uy;
						float x = position.X + particle1->RenderPosition.X, y = position.Y + particle1->RenderPosition.Y;
						float s00 = 1f * scale.X, s01 = -0f * scale.Y;
						float s10 = 0f * scale.X, s11 = 1f * scale.Y;
						float tu = spriteFrame.RenderQuad.U1, tv1 = spriteFrame.RenderQuad.V1;
						float tu1 = spriteFrame.RenderQuad.U2, tv = spriteFrame.RenderQuad.V2;
						vertex->Position.X = x + (s00 * lx + s01 * by);
						vertex->Position.Y = y + (s10 * lx + s11 * by);
						vertex->TextureCoordinates.X = tu;
						vertex->TextureCoordinates.Y = tv;
						vertex->Color = particleColor;

						(vertex + 1)->Position.X = x + (s00 * lx + s01 * bvx);
						(vertex + 1)->Position.Y = y + (s10 * lx + s11 * bvx);
						(vertex + 1)->TextureCoordinates.X = tu;
						(vertex + 1)->TextureCoordinates.Y = tv1;
						(vertex + 1)->Color = particleColor;

						(vertex + 2)->Position.X = x + (s00 * ux1 + s01 * bvx);
						(vertex + 2)->Position.Y = y + (s10 * ux1 + s11 * bvx);
						(vertex + 2)->TextureCoordinates.X = tu1;
						(vertex + 2)->TextureCoordinates.Y = tv1;
						(vertex + 2)->Color = particleColor;

						(vertex + 3)->Position.X = x + (s00 * ux1 + s01 * by);
						(vertex + 3)->Position.Y = y + (s10 * ux1 + s11 * by);
						(vertex + 3)->TextureCoordinates.X = tu1;
						(vertex + 3)->TextureCoordinates.Y = tv;
						(vertex + 3)->Color = particleColor;

						++pr;
						vertex += 4;
					}
				}
			}
		}
	}
}
