/*
 * Fills in a newly spawned Particle15974472 from the layer's emitter, its first keyframe and the
 * emitter context that spawned it. The emit point is interpolated along the context's movement
 * this frame. The offset comes from the layer's emitter function plus random jitter and is passed
 * through the transform's 2x2 part, and a colour-mask pixel picked by that same jitter tints the
 * starting colour. Starting colour and size blend the particle's own values with the context's by
 * the inheritance factors, and Update calls NextKeyFrame afterwards, which uses the mask and
 * starting values set here.
 */
using System;

namespace Evtero.Particles.Emotion
{
	public partial class LayerUpdater1072940527 : LayerUpdater
	{
		/// <summary>
		/// Byte stride of one particle in ParticlesData.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle15974472);

		protected unsafe void InitParticle(Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle15974472 * particle, float delta)
		{
			Vector2D origin1 = default;
			Vector2D position;
			ref Emitter emitter = ref layer. Emitter;

			// Each variance is 1 - 2r, spreading values evenly either side of the base.
			float variance = 1f - ((random. NextFloat () * 2f));

			particle-> LifeTime = (emitter. LifeTime + (emitter. LifeTimeVariance * variance));
			particle-> KeyFrameIndex = 0;
			particle-> ElapsedTime = 0f;

			Vector2D temp = default;
			// EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 gives the
			// current position and 1 the previous one; PrevPosition (0,0), Position (10,0) and
			// delta 0.25 give (7.5,0).
			Vector2D.Subtract (in emitterContext. PrevPosition, in emitterContext. Position, out temp);
			Vector2D.Multiply (in temp, delta, out temp);

			Vector2D.Add (in emitterContext. Position, in temp, out particle-> EmitPosition);

			// set position

			layer. EmitterFunction. Emit(random, layer. EmitterFunctionParameters, out position);

			// origin1 keeps both jitter values, and the colour-mask lookup below reuses them.
			origin1. X = random. NextFloat ();
			position.X += (((origin1. X * 2f) - 1f) * emitter. PositionVariance. X);
			// The emitter position is made relative to origin before the transform is applied.
			position.X += ((emitter. EmitterPosition. X) - origin. X);

			origin1. Y = random. NextFloat ();
			position.Y += (((origin1. Y * 2f) - 1f) * emitter. PositionVariance. Y);
			position.Y += ((emitter. EmitterPosition. Y) - origin. Y);

			// Only A, B, C and D are applied, so the offset is rotated or scaled but not
			// translated.
			particle-> Position. X = transform. A * position. X + transform. B * position. Y;
			particle-> Position. Y = transform. C * position. X + transform. D * position. Y;

			particle-> RenderPosition. X = particle-> EmitPosition. X + particle-> Position. X;
			particle-> RenderPosition. Y = particle-> EmitPosition. Y + particle-> Position. Y;

			// set direction

			position.X += emitter. DirectionOrigin. X;
			// The direction runs from the point -DirectionOrigin through the untransformed offset;
			// a zero vector is left as it is, giving no base velocity.
			position.Y += emitter. DirectionOrigin. Y;

			if ( position.X != 0f || position.Y != 0f )
			{
				Vector2D.Normalize (in position, out position);
			}

			particle-> Direction. X = transform. A * position. X + transform. B * position. Y;
			particle-> Direction. Y = transform. C * position. X + transform. D * position. Y;

			// set speed

			variance = 1f - ((random. NextFloat () * 2f));

			float speed = emitter. Speed + emitter. SpeedVariance * variance;

			particle-> Direction. X *= speed;
			particle-> Direction. Y *= speed;

			variance = 1f - ((random. NextFloat () * 2f));

			particle-> RadialAccel = emitter. RadialAccel + emitter. RadialAccelVariance * variance;

			variance = 1f - ((random. NextFloat () * 2f));

			particle-> TangentialAccel = emitter. TangentialAccel + emitter. TangentialAccelVariance * variance;

			// Inherited velocity is added after speed scaling, so SpeedInheritance is a plain
			// fraction of the context's velocity.
			particle-> Direction. X += emitterContext. Direction. X * emitter. SpeedInheritance;
			particle-> Direction. Y += emitterContext. Direction. Y * emitter. SpeedInheritance;

			// init color mask

			int colorMaskX = (int) (origin1. X * (emitter. ColorMaskImageSize. Width - 1));
			// The jitter values pick the pixel, e.g. 0.5 on a width of 33 gives column 16; scaling
			// by size minus one keeps the index inside the image.
			int colorMaskY = (int) (origin1. Y * (emitter. ColorMaskImageSize. Height - 1));

			// The mask is read as one 32-bit ARGB value per pixel with row stride Width.
			uint * maskPtr = (uint *) (void *) (IntPtr) emitter. ColorMaskImage;
				maskPtr += colorMaskX + colorMaskY * emitter. ColorMaskImageSize. Width;

			Color maskColor_SET;
				maskColor_SET. Argb = *maskPtr;

			ColorF maskColor;
				// Channels are scaled from 0..255 to 0..1.
				maskColor. R = maskColor_SET. R * (1f / 255f);
				maskColor. G = maskColor_SET. G * (1f / 255f);
				maskColor. B = maskColor_SET. B * (1f / 255f);
				maskColor. A = maskColor_SET. A * (1f / 255f);

			// set color

			variance = 1f - ((random. NextFloat () * 2f));

			particle-> ColorR = (layer.KeyFrames [ 0 ]. Color.R);
			// The mask value is stored so that NextKeyFrame tints later targets the same way.
			particle-> ColorMaskR = (maskColor.R);
			particle-> ColorR *= (maskColor.R);
			// ColorInheritance 0 keeps the masked keyframe colour and 1 takes the context's
			// colour; the variance is added after the blend.
			particle-> ColorR = particle-> ColorR * (1f - emitter. ColorInheritance) + emitterContext. Color.R * emitter. ColorInheritance;
			particle-> ColorR += ((layer.KeyFrames [ 0 ]. ColorVariance.R) * variance);

			variance = 1f - ((random. NextFloat () * 2f));

			particle-> ColorG = (layer.KeyFrames [ 0 ]. Color.G);
			particle-> ColorMaskG = (maskColor.G);
			particle-> ColorG *= (maskColor.G);
			particle-> ColorG = particle-> ColorG * (1f - emitter. ColorInheritance) + emitterContext. Color.G * emitter. ColorInheritance;
			particle-> ColorG += ((layer.KeyFrames [ 0 ]. ColorVariance.G) * variance);

			variance = 1f - ((random. NextFloat () * 2f));

			particle-> ColorB = (layer.KeyFrames [ 0 ]. Color.B);
			particle-> ColorMaskB = (maskColor.B);
			particle-> ColorB *= (maskColor.B);
			particle-> ColorB = particle-> ColorB * (1f - emitter. ColorInheritance) + emitterContext. Color.B * emitter. ColorInheritance;
			particle-> ColorB += ((layer.KeyFrames [ 0 ]. ColorVariance.B) * variance);

			variance = 1f - ((random. NextFloat () * 2f));

			particle-> ColorA = (layer.KeyFrames [ 0 ]. Color.A);
			particle-> ColorMaskA = (maskColor.A);
			particle-> ColorA *= (maskColor.A);
			particle-> ColorA = particle-> ColorA * (1f - emitter. ColorInheritance) + emitterContext. Color.A * emitter. ColorInheritance;
			particle-> ColorA += ((layer.KeyFrames [ 0 ]. ColorVariance.A) * variance);

			// set size

			variance = 1f - ((random. NextFloat () * 2f));

			particle-> SizeX = (layer.KeyFrames [ 0 ]. Size.X);
			// Size blends the same way with SizeInheritance, but no mask is applied.
			particle-> SizeX = particle-> SizeX * (1f - emitter. SizeInheritance) + emitterContext. Size.X * emitter. SizeInheritance;
			particle-> SizeX += ((layer.KeyFrames [ 0 ]. SizeVariance.X) * variance);
			particle-> RenderSizeX = particle-> SizeX;

			variance = 1f - ((random. NextFloat () * 2f));

			particle-> SizeY = (layer.KeyFrames [ 0 ]. Size.Y);
			particle-> SizeY = particle-> SizeY * (1f - emitter. SizeInheritance) + emitterContext. Size.Y * emitter. SizeInheritance;
			particle-> SizeY += ((layer.KeyFrames [ 0 ]. SizeVariance.Y) * variance);
			particle-> RenderSizeY = particle-> SizeY;

			// set frame

			variance = 1f - ((random. NextFloat () * 2f));

			particle-> Frame = ((layer.KeyFrames [ 0 ]. Frame) + (layer.KeyFrames [ 0 ]. FrameVariance) * variance);

			variance = 1f - ((random. NextFloat () * 2f));

			// This starting frame speed comes from the emitter, and NextKeyFrame may replace it.
			particle-> FrameSpeed = emitter. FrameSpeed + emitter. FrameSpeedVariance * variance;
		}
	}
}
