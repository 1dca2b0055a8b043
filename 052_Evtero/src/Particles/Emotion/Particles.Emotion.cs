/*
 * Maps particle flag combinations to update and render processors, and defines seven renderers
 * that turn a layer's particle array into textured, colored quads. GetProcessors masks the flags
 * twice, once for each lookup table. When either lookup misses, it replaces both processors with a
 * universal pair built from the full flags and logs a warning. Each renderer pins the layer's
 * particle bytes, reads them as its own particle struct, and writes four vertices per particle
 * into a quad buffer from the batch state manager, at most 10922 particles per chunk. The
 * renderers differ in particle struct, in which color channels the particle overrides, in whether
 * they rotate, and in whether they pick an animation frame or always draw the sheet's first frame.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;
#pragma warning disable IDE0057

#pragma warning disable IDE1006

namespace Evtero.Particles.Emotion{
public static partial class EmotionParticlesFactory
{
	/// <summary>
	/// Updater table whose keys are flags already reduced by SystemAffectFlagsMask. GetProcessors
	/// looks up with that mask applied, so a key stored with any bit outside the mask can never be
	/// found.
	/// </summary>
	public static readonly Dictionary<ParticlesFlags, LayerUpdater> Updaters = Init();
	/// <summary>
	/// Renderer table keyed by flags reduced by RenderAffectFlagsMask. The flag bits that pick the
	/// renderer can differ from those that pick the updater, so the same flags can hit one table
	/// and miss the other.
	/// </summary>
	public static readonly Dictionary<ParticlesFlags, LayerRenderer> Renderers = InitRenderers();

	/// <summary>
	/// Fills both slots of processors from the two tables. For flags with no entry in one or both
	/// tables, it uses universal processors driven by the full flag value.
	/// </summary>
	public static void GetProcessors(ParticlesFlags flags, out ParticleProcessors processors)
	{
		// On a miss, TryGetValue leaves the out slot at its default, null, which is what the check
		// below tests for.
		Updaters.TryGetValue(flags & ParticlesFlags.SystemAffectFlagsMask, out processors.Updater);
		Renderers.TryGetValue(flags & ParticlesFlags.RenderAffectFlagsMask, out processors.Renderer);
		// A miss in either table discards both results, including a hit from the other table, so
		// specialized and universal processors are never mixed.
		if(processors.Updater == null || processors.Renderer == null){
			processors.Updater = new UniversalLayerUpdater(flags);
			processors.Renderer = new UniversalLayerRenderer(flags);
			// A warning is logged each time the fallback is taken, once per call rather than once
			// per flag value.
			Evtero.Dev.Log.Warning(CreateMissedParticleTypeMessage(flags, nameof(LayerUpdater)));
		}
	}
}

/// <summary>
/// Renderer for layers of Particle1556552. It is the only one of these seven renderers that rotates
/// each quad by the particle's own angle.
/// </summary>
public class LayerRenderer1556552 : LayerRenderer
{
	/// <summary>
	/// Appends one quad per live particle to the batch. It returns early without touching the batch
	/// when the layer has no frame sheet, and writes nothing when ParticlesCount is zero.
	/// </summary>
	public unsafe override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale,
			in Color color, BatchStateManager batchStateManager)
	{
		var frameSheet = particleLayer.SpriteFrameSheet;
		// Without a frame sheet there is no texture or frame geometry, so the layer draws nothing.
		if(frameSheet == null)
			return;
		var texture = frameSheet.Texture;
		int count = particleLayer.ParticlesCount;
		// The layer color is converted once. localColor starts as a copy, and its channels are
		// overwritten per particle below.
		var colorF = new ColorF(color);
		var localColor = colorF;
		// Selects the quad buffer for the Position2D-ColorF-Texture layout, which matches the
		// VertexPosition2DColorFTexture struct written through the pointer below.
		var renderBuffer = batchStateManager.UseQuadRenderBuffer(
			Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
		// fixed pins the particle array so the garbage collector cannot move it while raw pointers
		// into it are in use. The pointers are valid only inside this block.
		fixed(void* bufferPtr = particleLayer.ParticlesData){
			// The raw bytes are read as Particle1556552 records. The layer's data must hold at
			// least ParticlesCount records of exactly this layout, or the reads run past the
			// array.
			var particles = (Particle1556552*)bufferPtr;
			// i is the index into the whole particle array. It is not reset between chunks, so
			// each chunk resumes where the previous one stopped.
			int i = 0;
			while(count > 0){
				// Chunks are capped at 10922 particles. For example, 25000 particles are drawn as
				// chunks of 10922, 10922 and 3156.
				int size = count > 10922 ?
					10922 : count;
				count -= size;
				// PrepareBuffer must run before AllocBuffer for every chunk, because each chunk
				// gets its own allocation bound to the sheet's texture.
				renderBuffer.PrepareBuffer(texture, size);
				// The inner loop writes four vertices per particle from this pointer, 4 × size in
				// total, so the allocation has to cover that many vertices.
				var localRenderBuffer = (VertexPosition2DColorFTexture*)(IntPtr)renderBuffer.AllocBuffer(size);
				int end = i + size;
				while(i < end){
					var particle = particles + i;
					// The first frame is always used here, whatever the particle's state.
					var frame = frameSheet.FrameArray[0];
					// Each channel is the layer color times the particle's channel. For example, a
					// layer alpha of 0.5 times a particle alpha of 0.8 gives 0.4.
					localColor.R = colorF.R * particle->ColorR;
					localColor.G = colorF.G * particle->ColorG;
					localColor.B = colorF.B * particle->ColorB;
					localColor.A = colorF.A * particle->ColorA;
					// Both axes are scaled from RenderSizeX. Only the frame's width and height
					// inverses differ between the two scales.
					float scaleX = particle->RenderSizeX * frame.InverseWidth;
					float scaleY = particle->RenderSizeX * frame.InverseHeight;
					// The half size is taken from RenderSizeX alone, so the quad is centred on a
					// square of side RenderSizeX.
					float halfSizeX = particle->RenderSizeX * 0.5f;
					float halfSizeY = halfSizeX;
					// The corners are the frame's render quad scaled to the particle size, then
					// shifted so the square is centred. For example, with RenderSizeX 32 and
					// InverseWidth 1/64: scaleX is 0.5 and half is 16, so quad X from 0 to 64
					// becomes -16 to 16.
					float positionLocalX1 = -halfSizeX + frame.RenderQuad.X1 * scaleX;
					float positionLocalY1 = -halfSizeY + frame.RenderQuad.Y1 * scaleY;
					float positionLocalX2 = -halfSizeX + frame.RenderQuad.X2 * scaleX;
					float positionLocalY2 = -halfSizeY + frame.RenderQuad.Y2 * scaleY;
					// The particle offset is added to the layer position without scale, so scale
					// only resizes and rotates each quad about its own centre.
					float positionCentreX = position.X + particle->RenderPosition.X;
					float positionCentreY = position.Y + particle->RenderPosition.Y;
					// Rotate is in degrees. For example, 90 gives cos 0 and sin 1.
					MathHelper.CosSin(MathHelper.ToRadians(particle->Rotate), out float cos, out float sin);
					// The matrix is the rotation times the diagonal scale. For example, Rotate 90
					// with scale (2, 1) gives M11 0, M12 -1, M21 2, M22 0, so local (1, 0) maps to
					// (0, 2).
					float rotationScaleM11 = cos * scale.X;
					float rotationScaleM12 = -sin * scale.Y;
					float rotationScaleM21 = sin * scale.X;
					float rotationScaleM22 = cos * scale.Y;
					// All four texture corners come from the frame's render quad, so the texture
					// region and the geometry stay paired.
					float textureX1 = frame.RenderQuad.U1;
					float textureY1 = frame.RenderQuad.V1;
					float textureX2 = frame.RenderQuad.U2;
					float textureY2 = frame.RenderQuad.V2;
					// Vertices go around the quad: (X1,Y2), (X1,Y1), (X2,Y1), (X2,Y2), with U1/U2
					// and V1/V2 matched to each corner so the texture is not flipped.
					localRenderBuffer->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX1 + rotationScaleM12 * positionLocalY2);
					localRenderBuffer->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX1 + rotationScaleM22 * positionLocalY2);
					localRenderBuffer->TextureCoordinates.X = textureX1;
					localRenderBuffer->TextureCoordinates.Y = textureY2;
					localRenderBuffer->Color = localColor;
					(localRenderBuffer + 1)->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX1 + rotationScaleM12 * positionLocalY1);
					(localRenderBuffer + 1)->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX1 + rotationScaleM22 * positionLocalY1);
					(localRenderBuffer + 1)->TextureCoordinates.X = textureX1;
					(localRenderBuffer + 1)->TextureCoordinates.Y = textureY1;
					(localRenderBuffer + 1)->Color = localColor;
					(localRenderBuffer + 2)->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX2 + rotationScaleM12 * positionLocalY1);
					(localRenderBuffer + 2)->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX2 + rotationScaleM22 * positionLocalY1);
					(localRenderBuffer + 2)->TextureCoordinates.X = textureX2;
					(localRenderBuffer + 2)->TextureCoordinates.Y = textureY1;
					(localRenderBuffer + 2)->Color = localColor;
					(localRenderBuffer + 3)->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX2 + rotationScaleM12 * positionLocalY2);
					(localRenderBuffer + 3)->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX2 + rotationScaleM22 * positionLocalY2);
					(localRenderBuffer + 3)->TextureCoordinates.X = textureX2;
					(localRenderBuffer + 3)->TextureCoordinates.Y = textureY2;
					(localRenderBuffer + 3)->Color = localColor;
					// The particle index and the vertex pointer advance together, one particle to
					// four vertices.
					i++;
					localRenderBuffer += 4;
				}
			}
		}
	}
}

/// <summary>
/// Renderer for layers of Particle1294344. Its geometry matches LayerRenderer1556552, but with no
/// rotation, and every channel of the layer color is multiplied by the particle color.
/// </summary>
public class LayerRenderer1294344 : LayerRenderer
{
	/// <summary>
	/// Appends one unrotated quad per particle, using the same chunking, pinning and vertex order
	/// as the rotating renderer.
	/// </summary>
	public unsafe override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale,
			in Color color, BatchStateManager batchStateManager)
	{
		var frameSheet = particleLayer.SpriteFrameSheet;
		if(frameSheet == null)
			return;
		var texture = frameSheet.Texture;
		// A count of zero skips the chunk loop entirely, so no buffer is prepared or allocated.
		int count = particleLayer.ParticlesCount;
		var colorF = new ColorF(color);
		var localColor = colorF;
		var renderBuffer = batchStateManager.UseQuadRenderBuffer(
			Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
		fixed(void* bufferPtr = particleLayer.ParticlesData){
			// Reads the bytes as Particle1294344. This layout must match the data the layer
			// actually stores.
			var particles = (Particle1294344*)bufferPtr;
			int i = 0;
			while(count > 0){
				int size = count > 10922 ?
					10922 : count;
				count -= size;
				renderBuffer.PrepareBuffer(texture, size);
				var localRenderBuffer = (VertexPosition2DColorFTexture*)(IntPtr)renderBuffer.AllocBuffer(size);
				int end = i + size;
				while(i < end){
					var particle = particles + i;
					// Always the first frame of the sheet; no animation is read from the particle.
					var frame = frameSheet.FrameArray[0];
					localColor.R = colorF.R * particle->ColorR;
					localColor.G = colorF.G * particle->ColorG;
					localColor.B = colorF.B * particle->ColorB;
					localColor.A = colorF.A * particle->ColorA;
					float scaleX = particle->RenderSizeX * frame.InverseWidth;
					// scaleY also uses RenderSizeX, so a non-square frame is fitted into the same
					// square size.
					float scaleY = particle->RenderSizeX * frame.InverseHeight;
					float halfSizeX = particle->RenderSizeX * 0.5f;
					float halfSizeY = halfSizeX;
					float positionLocalX1 = -halfSizeX + frame.RenderQuad.X1 * scaleX;
					float positionLocalY1 = -halfSizeY + frame.RenderQuad.Y1 * scaleY;
					float positionLocalX2 = -halfSizeX + frame.RenderQuad.X2 * scaleX;
					float positionLocalY2 = -halfSizeY + frame.RenderQuad.Y2 * scaleY;
					float positionCentreX = position.X + particle->RenderPosition.X;
					float positionCentreY = position.Y + particle->RenderPosition.Y;
					// With the angle fixed at zero, the matrix reduces to diag(scale.X, scale.Y).
					// For example, scale (2, 3) turns local (-16, -16) into (-32, -48).
					float rotationScaleM11 = 1f * scale.X;
					float rotationScaleM12 = -0f * scale.Y;
					float rotationScaleM21 = 0f * scale.X;
					float rotationScaleM22 = 1f * scale.Y;
					float textureX1 = frame.RenderQuad.U1;
					float textureY1 = frame.RenderQuad.V1;
					float textureX2 = frame.RenderQuad.U2;
					float textureY2 = frame.RenderQuad.V2;
					// The vertex order matches the rotating renderer, so index patterns built for
					// one fit the other.
					localRenderBuffer->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX1 + rotationScaleM12 * positionLocalY2);
					localRenderBuffer->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX1 + rotationScaleM22 * positionLocalY2);
					localRenderBuffer->TextureCoordinates.X = textureX1;
					localRenderBuffer->TextureCoordinates.Y = textureY2;
					localRenderBuffer->Color = localColor;
					(localRenderBuffer + 1)->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX1 + rotationScaleM12 * positionLocalY1);
					(localRenderBuffer + 1)->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX1 + rotationScaleM22 * positionLocalY1);
					(localRenderBuffer + 1)->TextureCoordinates.X = textureX1;
					(localRenderBuffer + 1)->TextureCoordinates.Y = textureY1;
					(localRenderBuffer + 1)->Color = localColor;
					(localRenderBuffer + 2)->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX2 + rotationScaleM12 * positionLocalY1);
					(localRenderBuffer + 2)->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX2 + rotationScaleM22 * positionLocalY1);
					(localRenderBuffer + 2)->TextureCoordinates.X = textureX2;
					(localRenderBuffer + 2)->TextureCoordinates.Y = textureY1;
					(localRenderBuffer + 2)->Color = localColor;
					(localRenderBuffer + 3)->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX2 + rotationScaleM12 * positionLocalY2);
					(localRenderBuffer + 3)->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX2 + rotationScaleM22 * positionLocalY2);
					(localRenderBuffer + 3)->TextureCoordinates.X = textureX2;
					(localRenderBuffer + 3)->TextureCoordinates.Y = textureY2;
					(localRenderBuffer + 3)->Color = localColor;
					i++;
					localRenderBuffer += 4;
				}
			}
		}
	}
}

/// <summary>
/// Renderer for layers of Particle1130504. The particle overrides only the red and blue channels.
/// </summary>
public class LayerRenderer1130504 : LayerRenderer
{
	/// <summary>
	/// Draws unrotated quads from the first frame. Green and alpha come from the layer color alone.
	/// </summary>
	public unsafe override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale,
			in Color color, BatchStateManager batchStateManager)
	{
		var frameSheet = particleLayer.SpriteFrameSheet;
		if(frameSheet == null)
			return;
		var texture = frameSheet.Texture;
		int count = particleLayer.ParticlesCount;
		var colorF = new ColorF(color);
		var localColor = colorF;
		var renderBuffer = batchStateManager.UseQuadRenderBuffer(
			Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
		fixed(void* bufferPtr = particleLayer.ParticlesData){
			// Reads Particle1130504 records. This struct is not required to have green or alpha
			// fields, since none are read.
			var particles = (Particle1130504*)bufferPtr;
			int i = 0;
			while(count > 0){
				int size = count > 10922 ?
					10922 : count;
				count -= size;
				renderBuffer.PrepareBuffer(texture, size);
				var localRenderBuffer = (VertexPosition2DColorFTexture*)(IntPtr)renderBuffer.AllocBuffer(size);
				int end = i + size;
				while(i < end){
					var particle = particles + i;
					var frame = frameSheet.FrameArray[0];
					// G and A are never written, so they keep the layer values copied at the
					// start. For example, layer (1, 0.5, 1, 0.8) with particle red 0.2 and blue
					// 0.6 gives (0.2, 0.5, 0.6, 0.8).
					localColor.R = colorF.R * particle->ColorR;
					localColor.B = colorF.B * particle->ColorB;
					float scaleX = particle->RenderSizeX * frame.InverseWidth;
					float scaleY = particle->RenderSizeX * frame.InverseHeight;
					float halfSizeX = particle->RenderSizeX * 0.5f;
					float halfSizeY = halfSizeX;
					float positionLocalX1 = -halfSizeX + frame.RenderQuad.X1 * scaleX;
					float positionLocalY1 = -halfSizeY + frame.RenderQuad.Y1 * scaleY;
					float positionLocalX2 = -halfSizeX + frame.RenderQuad.X2 * scaleX;
					float positionLocalY2 = -halfSizeY + frame.RenderQuad.Y2 * scaleY;
					// The centre is the layer position plus the particle offset, as in the other
					// renderers.
					float positionCentreX = position.X + particle->RenderPosition.X;
					float positionCentreY = position.Y + particle->RenderPosition.Y;
					float rotationScaleM11 = 1f * scale.X;
					float rotationScaleM12 = -0f * scale.Y;
					float rotationScaleM21 = 0f * scale.X;
					float rotationScaleM22 = 1f * scale.Y;
					float textureX1 = frame.RenderQuad.U1;
					float textureY1 = frame.RenderQuad.V1;
					float textureX2 = frame.RenderQuad.U2;
					float textureY2 = frame.RenderQuad.V2;
					localRenderBuffer->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX1 + rotationScaleM12 * positionLocalY2);
					localRenderBuffer->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX1 + rotationScaleM22 * positionLocalY2);
					localRenderBuffer->TextureCoordinates.X = textureX1;
					localRenderBuffer->TextureCoordinates.Y = textureY2;
					// The same localColor is written to all four corners, so there is no
					// per-vertex gradient.
					localRenderBuffer->Color = localColor;
					(localRenderBuffer + 1)->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX1 + rotationScaleM12 * positionLocalY1);
					(localRenderBuffer + 1)->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX1 + rotationScaleM22 * positionLocalY1);
					(localRenderBuffer + 1)->TextureCoordinates.X = textureX1;
					(localRenderBuffer + 1)->TextureCoordinates.Y = textureY1;
					(localRenderBuffer + 1)->Color = localColor;
					(localRenderBuffer + 2)->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX2 + rotationScaleM12 * positionLocalY1);
					(localRenderBuffer + 2)->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX2 + rotationScaleM22 * positionLocalY1);
					(localRenderBuffer + 2)->TextureCoordinates.X = textureX2;
					(localRenderBuffer + 2)->TextureCoordinates.Y = textureY1;
					(localRenderBuffer + 2)->Color = localColor;
					(localRenderBuffer + 3)->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX2 + rotationScaleM12 * positionLocalY2);
					(localRenderBuffer + 3)->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX2 + rotationScaleM22 * positionLocalY2);
					(localRenderBuffer + 3)->TextureCoordinates.X = textureX2;
					(localRenderBuffer + 3)->TextureCoordinates.Y = textureY2;
					(localRenderBuffer + 3)->Color = localColor;
					i++;
					localRenderBuffer += 4;
				}
			}
		}
	}
}

/// <summary>
/// Renderer for layers of Particle1294336. It is unrotated, uses the first frame, and applies all
/// four particle color channels.
/// </summary>
public class LayerRenderer1294336 : LayerRenderer
{
	/// <summary>
	/// Apart from the particle struct it reads, this follows the same steps as
	/// LayerRenderer1294344.
	/// </summary>
	public unsafe override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale,
			in Color color, BatchStateManager batchStateManager)
	{
		var frameSheet = particleLayer.SpriteFrameSheet;
		if(frameSheet == null)
			return;
		var texture = frameSheet.Texture;
		int count = particleLayer.ParticlesCount;
		var colorF = new ColorF(color);
		var localColor = colorF;
		var renderBuffer = batchStateManager.UseQuadRenderBuffer(
			Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
		fixed(void* bufferPtr = particleLayer.ParticlesData){
			// Only the struct type differs from the renderers next to it, so the byte stride per
			// particle is whatever Particle1294336 defines.
			var particles = (Particle1294336*)bufferPtr;
			int i = 0;
			while(count > 0){
				int size = count > 10922 ?
					10922 : count;
				count -= size;
				renderBuffer.PrepareBuffer(texture, size);
				var localRenderBuffer = (VertexPosition2DColorFTexture*)(IntPtr)renderBuffer.AllocBuffer(size);
				int end = i + size;
				while(i < end){
					var particle = particles + i;
					var frame = frameSheet.FrameArray[0];
					// All four channels are rewritten for every particle, so no value carries over
					// from the previous particle.
					localColor.R = colorF.R * particle->ColorR;
					localColor.G = colorF.G * particle->ColorG;
					localColor.B = colorF.B * particle->ColorB;
					localColor.A = colorF.A * particle->ColorA;
					float scaleX = particle->RenderSizeX * frame.InverseWidth;
					float scaleY = particle->RenderSizeX * frame.InverseHeight;
					float halfSizeX = particle->RenderSizeX * 0.5f;
					float halfSizeY = halfSizeX;
					float positionLocalX1 = -halfSizeX + frame.RenderQuad.X1 * scaleX;
					float positionLocalY1 = -halfSizeY + frame.RenderQuad.Y1 * scaleY;
					float positionLocalX2 = -halfSizeX + frame.RenderQuad.X2 * scaleX;
					float positionLocalY2 = -halfSizeY + frame.RenderQuad.Y2 * scaleY;
					float positionCentreX = position.X + particle->RenderPosition.X;
					float positionCentreY = position.Y + particle->RenderPosition.Y;
					// The scale factors multiply the local corner offsets only, never the
					// particle's own offset.
					float rotationScaleM11 = 1f * scale.X;
					float rotationScaleM12 = -0f * scale.Y;
					float rotationScaleM21 = 0f * scale.X;
					float rotationScaleM22 = 1f * scale.Y;
					float textureX1 = frame.RenderQuad.U1;
					float textureY1 = frame.RenderQuad.V1;
					float textureX2 = frame.RenderQuad.U2;
					float textureY2 = frame.RenderQuad.V2;
					localRenderBuffer->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX1 + rotationScaleM12 * positionLocalY2);
					localRenderBuffer->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX1 + rotationScaleM22 * positionLocalY2);
					localRenderBuffer->TextureCoordinates.X = textureX1;
					localRenderBuffer->TextureCoordinates.Y = textureY2;
					localRenderBuffer->Color = localColor;
					(localRenderBuffer + 1)->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX1 + rotationScaleM12 * positionLocalY1);
					(localRenderBuffer + 1)->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX1 + rotationScaleM22 * positionLocalY1);
					(localRenderBuffer + 1)->TextureCoordinates.X = textureX1;
					(localRenderBuffer + 1)->TextureCoordinates.Y = textureY1;
					(localRenderBuffer + 1)->Color = localColor;
					(localRenderBuffer + 2)->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX2 + rotationScaleM12 * positionLocalY1);
					(localRenderBuffer + 2)->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX2 + rotationScaleM22 * positionLocalY1);
					(localRenderBuffer + 2)->TextureCoordinates.X = textureX2;
					(localRenderBuffer + 2)->TextureCoordinates.Y = textureY1;
					(localRenderBuffer + 2)->Color = localColor;
					(localRenderBuffer + 3)->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX2 + rotationScaleM12 * positionLocalY2);
					(localRenderBuffer + 3)->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX2 + rotationScaleM22 * positionLocalY2);
					(localRenderBuffer + 3)->TextureCoordinates.X = textureX2;
					(localRenderBuffer + 3)->TextureCoordinates.Y = textureY2;
					(localRenderBuffer + 3)->Color = localColor;
					// After the last chunk, i equals the layer's original ParticlesCount.
					i++;
					localRenderBuffer += 4;
				}
			}
		}
	}
}

/// <summary>
/// Renderer for layers of Particle5439496. Each particle selects its own frame from the sheet, and
/// only blue and alpha come from the particle.
/// </summary>
public class LayerRenderer5439496 : LayerRenderer
{
	/// <summary>
	/// Draws unrotated quads, each sized from its particle's chosen frame rather than the first
	/// one.
	/// </summary>
	public unsafe override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale,
			in Color color, BatchStateManager batchStateManager)
	{
		var frameSheet = particleLayer.SpriteFrameSheet;
		if(frameSheet == null)
			return;
		var texture = frameSheet.Texture;
		int count = particleLayer.ParticlesCount;
		var colorF = new ColorF(color);
		var localColor = colorF;
		var renderBuffer = batchStateManager.UseQuadRenderBuffer(
			Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
		fixed(void* bufferPtr = particleLayer.ParticlesData){
			var particles = (Particle5439496*)bufferPtr;
			int i = 0;
			while(count > 0){
				int size = count > 10922 ?
					10922 : count;
				count -= size;
				renderBuffer.PrepareBuffer(texture, size);
				var localRenderBuffer = (VertexPosition2DColorFTexture*)(IntPtr)renderBuffer.AllocBuffer(size);
				// The frame count and its inverse are read from the sheet and passed to
				// MathHelper.Mod for every particle.
				var frameCount = frameSheet.FrameCount;
				double frameCountRev = frameSheet.InverseFrameCount;
				int end = i + size;
				while(i < end){
					var particle = particles + i;
					// The frame value is truncated to int, then reduced modulo the frame count.
					// For example, Frame 9.7 with 8 frames gives 9, and 9 mod 8 is 1.
					int frameIndex = MathHelper.Mod((int)particle->Frame, frameCount, frameCountRev);
					// A negative remainder is wrapped into range. For example, a remainder of -1
					// with 8 frames becomes 7, so the array index stays between 0 and frameCount -
					// 1.
					if(frameIndex < 0)
						frameIndex += frameCount;
					// The frame supplies both the size inverses and the texture region, so frames
					// of different sizes still fill the particle's square.
					var frame = frameSheet.FrameArray[frameIndex];
					// Only B and A are rewritten. R and G stay at the layer's red and green for
					// every particle.
					localColor.B = colorF.B * particle->ColorB;
					localColor.A = colorF.A * particle->ColorA;
					float scaleX = particle->RenderSizeX * frame.InverseWidth;
					float scaleY = particle->RenderSizeX * frame.InverseHeight;
					float halfSizeX = particle->RenderSizeX * 0.5f;
					float halfSizeY = halfSizeX;
					float positionLocalX1 = -halfSizeX + frame.RenderQuad.X1 * scaleX;
					float positionLocalY1 = -halfSizeY + frame.RenderQuad.Y1 * scaleY;
					float positionLocalX2 = -halfSizeX + frame.RenderQuad.X2 * scaleX;
					float positionLocalY2 = -halfSizeY + frame.RenderQuad.Y2 * scaleY;
					// The particle offset is again unscaled, so scale changes quad size but not
					// where particles sit.
					float positionCentreX = position.X + particle->RenderPosition.X;
					float positionCentreY = position.Y + particle->RenderPosition.Y;
					float rotationScaleM11 = 1f * scale.X;
					float rotationScaleM12 = -0f * scale.Y;
					float rotationScaleM21 = 0f * scale.X;
					float rotationScaleM22 = 1f * scale.Y;
					float textureX1 = frame.RenderQuad.U1;
					float textureY1 = frame.RenderQuad.V1;
					float textureX2 = frame.RenderQuad.U2;
					float textureY2 = frame.RenderQuad.V2;
					localRenderBuffer->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX1 + rotationScaleM12 * positionLocalY2);
					localRenderBuffer->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX1 + rotationScaleM22 * positionLocalY2);
					localRenderBuffer->TextureCoordinates.X = textureX1;
					localRenderBuffer->TextureCoordinates.Y = textureY2;
					localRenderBuffer->Color = localColor;
					(localRenderBuffer + 1)->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX1 + rotationScaleM12 * positionLocalY1);
					(localRenderBuffer + 1)->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX1 + rotationScaleM22 * positionLocalY1);
					(localRenderBuffer + 1)->TextureCoordinates.X = textureX1;
					(localRenderBuffer + 1)->TextureCoordinates.Y = textureY1;
					(localRenderBuffer + 1)->Color = localColor;
					(localRenderBuffer + 2)->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX2 + rotationScaleM12 * positionLocalY1);
					(localRenderBuffer + 2)->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX2 + rotationScaleM22 * positionLocalY1);
					(localRenderBuffer + 2)->TextureCoordinates.X = textureX2;
					(localRenderBuffer + 2)->TextureCoordinates.Y = textureY1;
					(localRenderBuffer + 2)->Color = localColor;
					(localRenderBuffer + 3)->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX2 + rotationScaleM12 * positionLocalY2);
					(localRenderBuffer + 3)->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX2 + rotationScaleM22 * positionLocalY2);
					(localRenderBuffer + 3)->TextureCoordinates.X = textureX2;
					(localRenderBuffer + 3)->TextureCoordinates.Y = textureY2;
					(localRenderBuffer + 3)->Color = localColor;
					// Moves on to the next particle record and to the next block of four vertices.
					i++;
					localRenderBuffer += 4;
				}
			}
		}
	}
}

/// <summary>
/// Renderer for layers of Particle5439560. It has the same frame selection and blue/alpha coloring
/// as LayerRenderer5439496, with its own particle struct.
/// </summary>
public class LayerRenderer5439560 : LayerRenderer
{
	/// <summary>
	/// Draws unrotated, frame-animated quads. Red and green come only from the layer color.
	/// </summary>
	public unsafe override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale,
			in Color color, BatchStateManager batchStateManager)
	{
		var frameSheet = particleLayer.SpriteFrameSheet;
		if(frameSheet == null)
			return;
		var texture = frameSheet.Texture;
		int count = particleLayer.ParticlesCount;
		var colorF = new ColorF(color);
		var localColor = colorF;
		var renderBuffer = batchStateManager.UseQuadRenderBuffer(
			Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
		fixed(void* bufferPtr = particleLayer.ParticlesData){
			// Reads Particle5439560 records. The layer's data must use this struct, not the one of
			// the previous renderer.
			var particles = (Particle5439560*)bufferPtr;
			int i = 0;
			while(count > 0){
				int size = count > 10922 ?
					10922 : count;
				count -= size;
				renderBuffer.PrepareBuffer(texture, size);
				var localRenderBuffer = (VertexPosition2DColorFTexture*)(IntPtr)renderBuffer.AllocBuffer(size);
				var frameCount = frameSheet.FrameCount;
				double frameCountRev = frameSheet.InverseFrameCount;
				int end = i + size;
				while(i < end){
					var particle = particles + i;
					// Casting to int truncates toward zero, so -0.5 and 0.9 both select the frame
					// at index 0.
					int frameIndex = MathHelper.Mod((int)particle->Frame, frameCount, frameCountRev);
					// Keeps the index non-negative when the particle's Frame is below zero, as in
					// the renderer above.
					if(frameIndex < 0)
						frameIndex += frameCount;
					var frame = frameSheet.FrameArray[frameIndex];
					localColor.B = colorF.B * particle->ColorB;
					localColor.A = colorF.A * particle->ColorA;
					// Size inverses come from the selected frame, so each frame is scaled to
					// RenderSizeX on its own.
					float scaleX = particle->RenderSizeX * frame.InverseWidth;
					float scaleY = particle->RenderSizeX * frame.InverseHeight;
					float halfSizeX = particle->RenderSizeX * 0.5f;
					float halfSizeY = halfSizeX;
					float positionLocalX1 = -halfSizeX + frame.RenderQuad.X1 * scaleX;
					float positionLocalY1 = -halfSizeY + frame.RenderQuad.Y1 * scaleY;
					float positionLocalX2 = -halfSizeX + frame.RenderQuad.X2 * scaleX;
					float positionLocalY2 = -halfSizeY + frame.RenderQuad.Y2 * scaleY;
					float positionCentreX = position.X + particle->RenderPosition.X;
					float positionCentreY = position.Y + particle->RenderPosition.Y;
					float rotationScaleM11 = 1f * scale.X;
					float rotationScaleM12 = -0f * scale.Y;
					float rotationScaleM21 = 0f * scale.X;
					float rotationScaleM22 = 1f * scale.Y;
					float textureX1 = frame.RenderQuad.U1;
					float textureY1 = frame.RenderQuad.V1;
					float textureX2 = frame.RenderQuad.U2;
					float textureY2 = frame.RenderQuad.V2;
					localRenderBuffer->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX1 + rotationScaleM12 * positionLocalY2);
					localRenderBuffer->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX1 + rotationScaleM22 * positionLocalY2);
					localRenderBuffer->TextureCoordinates.X = textureX1;
					localRenderBuffer->TextureCoordinates.Y = textureY2;
					localRenderBuffer->Color = localColor;
					(localRenderBuffer + 1)->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX1 + rotationScaleM12 * positionLocalY1);
					(localRenderBuffer + 1)->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX1 + rotationScaleM22 * positionLocalY1);
					(localRenderBuffer + 1)->TextureCoordinates.X = textureX1;
					(localRenderBuffer + 1)->TextureCoordinates.Y = textureY1;
					(localRenderBuffer + 1)->Color = localColor;
					(localRenderBuffer + 2)->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX2 + rotationScaleM12 * positionLocalY1);
					(localRenderBuffer + 2)->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX2 + rotationScaleM22 * positionLocalY1);
					(localRenderBuffer + 2)->TextureCoordinates.X = textureX2;
					(localRenderBuffer + 2)->TextureCoordinates.Y = textureY1;
					(localRenderBuffer + 2)->Color = localColor;
					(localRenderBuffer + 3)->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX2 + rotationScaleM12 * positionLocalY2);
					(localRenderBuffer + 3)->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX2 + rotationScaleM22 * positionLocalY2);
					(localRenderBuffer + 3)->TextureCoordinates.X = textureX2;
					(localRenderBuffer + 3)->TextureCoordinates.Y = textureY2;
					(localRenderBuffer + 3)->Color = localColor;
					i++;
					localRenderBuffer += 4;
				}
			}
		}
	}
}

/// <summary>
/// Renderer for layers of Particle1294408. It is unrotated, uses the first frame, and multiplies
/// all four color channels.
/// </summary>
public class LayerRenderer1294408 : LayerRenderer
{
	/// <summary>
	/// Same chunked quad output as LayerRenderer1294344 and LayerRenderer1294336, reading a
	/// different particle struct.
	/// </summary>
	public unsafe override void Render(Layer particleLayer, in Vector2D position, in Vector2D scale,
			in Color color, BatchStateManager batchStateManager)
	{
		var frameSheet = particleLayer.SpriteFrameSheet;
		if(frameSheet == null)
			return;
		var texture = frameSheet.Texture;
		int count = particleLayer.ParticlesCount;
		var colorF = new ColorF(color);
		var localColor = colorF;
		var renderBuffer = batchStateManager.UseQuadRenderBuffer(
			Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);
		fixed(void* bufferPtr = particleLayer.ParticlesData){
			// Reads Particle1294408 records. They must start at the first byte of ParticlesData,
			// with no header before them.
			var particles = (Particle1294408*)bufferPtr;
			int i = 0;
			while(count > 0){
				// As in every renderer here, size is between 1 and 10922 inside the loop, since
				// the loop runs only while count is positive.
				int size = count > 10922 ?
					10922 : count;
				count -= size;
				renderBuffer.PrepareBuffer(texture, size);
				var localRenderBuffer = (VertexPosition2DColorFTexture*)(IntPtr)renderBuffer.AllocBuffer(size);
				int end = i + size;
				while(i < end){
					var particle = particles + i;
					// Always the first frame. A sheet with no frames would fail here on the first
					// particle.
					var frame = frameSheet.FrameArray[0];
					localColor.R = colorF.R * particle->ColorR;
					localColor.G = colorF.G * particle->ColorG;
					localColor.B = colorF.B * particle->ColorB;
					localColor.A = colorF.A * particle->ColorA;
					float scaleX = particle->RenderSizeX * frame.InverseWidth;
					float scaleY = particle->RenderSizeX * frame.InverseHeight;
					float halfSizeX = particle->RenderSizeX * 0.5f;
					float halfSizeY = halfSizeX;
					float positionLocalX1 = -halfSizeX + frame.RenderQuad.X1 * scaleX;
					float positionLocalY1 = -halfSizeY + frame.RenderQuad.Y1 * scaleY;
					float positionLocalX2 = -halfSizeX + frame.RenderQuad.X2 * scaleX;
					float positionLocalY2 = -halfSizeY + frame.RenderQuad.Y2 * scaleY;
					float positionCentreX = position.X + particle->RenderPosition.X;
					float positionCentreY = position.Y + particle->RenderPosition.Y;
					float rotationScaleM11 = 1f * scale.X;
					float rotationScaleM12 = -0f * scale.Y;
					float rotationScaleM21 = 0f * scale.X;
					float rotationScaleM22 = 1f * scale.Y;
					float textureX1 = frame.RenderQuad.U1;
					float textureY1 = frame.RenderQuad.V1;
					float textureX2 = frame.RenderQuad.U2;
					float textureY2 = frame.RenderQuad.V2;
					// The first vertex is the (X1,Y2) corner with texture (U1,V2), then the quad
					// is walked in the same order as the other renderers.
					localRenderBuffer->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX1 + rotationScaleM12 * positionLocalY2);
					localRenderBuffer->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX1 + rotationScaleM22 * positionLocalY2);
					localRenderBuffer->TextureCoordinates.X = textureX1;
					localRenderBuffer->TextureCoordinates.Y = textureY2;
					localRenderBuffer->Color = localColor;
					(localRenderBuffer + 1)->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX1 + rotationScaleM12 * positionLocalY1);
					(localRenderBuffer + 1)->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX1 + rotationScaleM22 * positionLocalY1);
					(localRenderBuffer + 1)->TextureCoordinates.X = textureX1;
					(localRenderBuffer + 1)->TextureCoordinates.Y = textureY1;
					(localRenderBuffer + 1)->Color = localColor;
					(localRenderBuffer + 2)->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX2 + rotationScaleM12 * positionLocalY1);
					(localRenderBuffer + 2)->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX2 + rotationScaleM22 * positionLocalY1);
					(localRenderBuffer + 2)->TextureCoordinates.X = textureX2;
					(localRenderBuffer + 2)->TextureCoordinates.Y = textureY1;
					(localRenderBuffer + 2)->Color = localColor;
					(localRenderBuffer + 3)->Position.X = positionCentreX + (rotationScaleM11 * positionLocalX2 + rotationScaleM12 * positionLocalY2);
					(localRenderBuffer + 3)->Position.Y = positionCentreY + (rotationScaleM21 * positionLocalX2 + rotationScaleM22 * positionLocalY2);
					(localRenderBuffer + 3)->TextureCoordinates.X = textureX2;
					(localRenderBuffer + 3)->TextureCoordinates.Y = textureY2;
					(localRenderBuffer + 3)->Color = localColor;
					// The vertex pointer advances by one quad per particle and is replaced by the
					// next chunk's allocation.
					i++;
					localRenderBuffer += 4;
				}
			}
		}
	}
}
}
