/*
 * Spawns, advances and retires the particles of one layer in a flat byte buffer, which is read as
 * an array of Particle16236616 records. Update is the entry point for each frame. It ages each
 * live particle, steps its physics, and when the particle reaches the start time of its target
 * keyframe it either moves on to the next keyframe or is removed. It then spawns pending burst
 * particles and rate-driven particles for every emitter context. InitParticle sets a new
 * particle's starting values, and NextKeyFrame must follow it so the per-second deltas aim at the
 * next keyframe.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1056425452 : LayerUpdater
	{
		public override unsafe int ParticleSize { get { return sizeof(Particle16236616); } }

		/// <summary>
		/// delta blends the spawn point from the context's current position toward its previous
		/// one. 0 gives Position and 1 gives PrevPosition, so particles emitted partway through a
		/// frame spread along the path the emitter took.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
		{
			Vector2D vec;
			Emitter emitter = layer.Emitter;
			float val;
			// Each variance term uses 1 - 2r. For r from 0 to 1 this runs from +1 to -1, so
			// LifeTime 2 with variance 0.5 falls between 1.5 and 2.5.
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * (1f - random.NextFloat() * 2f);
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0f;
			Vector2D result;
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out result);
			Vector2D.Multiply(in result, delta, out result);
			Vector2D.Add(in emitterContext.Position, in result, out particle->EmitPosition);
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out var vec2);
			// vec keeps these two random draws because they are used again below to pick the
			// colour-mask pixel, which ties the mask colour to the positional jitter.
			vec.X = random.NextFloat();
			vec2.X += (vec.X * 2f - 1f) * emitter.PositionVariance.X;
			vec2.X += emitter.EmitterPosition.X - origin.X;
			vec.Y = random.NextFloat();
			vec2.Y += (vec.Y * 2f - 1f) * emitter.PositionVariance.Y;
			vec2.Y += emitter.EmitterPosition.Y - origin.Y;
			// Only the 2x2 part of the transform is applied, so the offset is rotated and scaled
			// but not translated. EmitPosition carries the translation.
			particle->Position.X = transform.A * vec2.X + transform.B * vec2.Y;
			particle->Position.Y = transform.C * vec2.X + transform.D * vec2.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			// The direction comes from the jittered offset shifted by DirectionOrigin. The zero
			// check skips normalising a zero vector, and such a particle starts with no own speed.
			vec2.X += emitter.DirectionOrigin.X;
			vec2.Y += emitter.DirectionOrigin.Y;
			if (vec2.X != 0f || vec2.Y != 0f)
			{
				Vector2D.Normalize(in vec2, out vec2);
			}
			particle->Direction.X = transform.A * vec2.X + transform.B * vec2.Y;
			particle->Direction.Y = transform.C * vec2.X + transform.D * vec2.Y;
			val = emitter.Speed + emitter.SpeedVariance * (1f - random.NextFloat() * 2f);
			particle->Direction.X *= val;
			particle->Direction.Y *= val;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * (1f - random.NextFloat() * 2f);
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * (1f - random.NextFloat() * 2f);
			// The emitter context's motion is added after the speed scaling, so SpeedInheritance 1
			// carries the context's full Direction into the particle on top of its own speed.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
			// The random 0..1 pair maps to a pixel index in the mask. With a width of 64, vec.X
			// 0.5 picks column 31 after truncation, and the row is offset by num2 * Width in the
			// packed uint buffer.
			int num = (int)(vec.X * ((float)emitter.ColorMaskImageSize.Width - 1f));
			int num2 = (int)(vec.Y * ((float)emitter.ColorMaskImageSize.Height - 1f));
			uint* colorMaskImage = (uint*)emitter.ColorMaskImage;
			colorMaskImage += num + num2 * emitter.ColorMaskImageSize.Width;
			Color color = *(Color*)colorMaskImage;
			ColorF result2 = default(ColorF);
			// Multiplying by about 1/255 turns each byte channel into a float, so 255 becomes
			// roughly 1.
			result2.R = (float)color.R * 0.0039215686f;
			result2.G = (float)color.G * 0.0039215686f;
			result2.B = (float)color.B * 0.0039215686f;
			result2.A = (float)color.A * 0.0039215686f;
			val = 1f - random.NextFloat() * 2f;
			particle->ColorR = layer.KeyFrames[0].Color.R;
			// The mask channel is stored on the particle because NextKeyFrame multiplies every
			// later keyframe colour by it as well.
			particle->ColorMaskR = result2.R;
			particle->ColorR *= result2.R;
			// ColorInheritance linearly mixes the masked keyframe colour with the context colour:
			// 0 keeps the keyframe colour and 0.5 averages the two, before the per-channel
			// variance is added.
			particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * val;
			val = 1f - random.NextFloat() * 2f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorMaskG = result2.G;
			particle->ColorG *= result2.G;
			particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * val;
			val = 1f - random.NextFloat() * 2f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorMaskB = result2.B;
			particle->ColorB *= result2.B;
			particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * val;
			val = 1f - random.NextFloat() * 2f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorMaskA = result2.A;
			particle->ColorA *= result2.A;
			particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * val;
			val = 1f - random.NextFloat() * 2f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			// Size follows the same inheritance mix as colour, but no mask is applied. RenderSize
			// starts equal to Size and is refreshed in StepParticle.
			particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * val;
			particle->RenderSizeX = particle->SizeX;
			val = 1f - random.NextFloat() * 2f;
			particle->SizeY = layer.KeyFrames[0].Size.Y;
			particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
			particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * val;
			particle->RenderSizeY = particle->SizeY;
			val = 1f - random.NextFloat() * 2f;
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * val;
			val = 1f - random.NextFloat() * 2f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * val;
			val = 1f - random.NextFloat() * 2f;
			// The starting frame speed comes from the emitter. NextKeyFrame may replace it with a
			// rate that reaches the next keyframe's frame.
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * val;
		}

		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime is in milliseconds and everything else runs in seconds. num2 converts a
			// leftover time in seconds into the fraction of this frame that InitParticle expects
			// as delta.
			float num = frameTime * 0.001f;
			float num2 = 1f / num;
			layer.ElapsedTime += num;
			fixed (byte* ptr = layer.ParticlesData)
			{
				Particle16236616* ptr2 = (Particle16236616*)ptr;
				// A per-frame physics context holds gravity and wind scaled once here, so
				// StepParticle does not rescale them for every particle.
				PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
				context->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// True means the particle has not yet reached the start of its target
					// keyframe, so it is simply integrated for this frame.
					if (ProcessLifeTime(ptr2 + i, layer.KeyFrames, num))
					{
						StepParticle(in layer.PhysicsEnvironment, context, ptr2 + i, num);
						continue;
					}
					// If there is no next keyframe, the slot is refilled with the last live
					// particle, which has not been processed yet because it lies beyond i.
					if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, ptr2 + i))
					{
						layer.ParticlesCount--;
						ptr2[i] = ptr2[layer.ParticlesCount];
					}
					else
					{
						// The frame time is taken back off because the retry through i-- runs
						// ProcessLifeTime on the same slot again and would otherwise count this
						// frame twice.
						ptr2[i].ElapsedTime -= num;
					}
					// The same index is visited again, either for the particle moved into it or
					// for this particle under its new keyframe. Several keyframes can be crossed
					// in one frame this way.
					i--;
				}
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// The spawn cap is the smaller of the configured ParticleLimit and the buffer
				// Capacity, so neither loop writes past the buffer.
				uint num3 = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (num3 > layer.Capacity)
				{
					num3 = layer.Capacity;
				}
				for (int j = 0; j < layer.EmittersCount; j++)
				{
					ref EmitterContext reference = ref emitterContexts[j];
					// Burst requests spawn at the context's current position with delta 0.
					// Whatever the cap leaves in EmitParticleCount stays pending for later frames.
					while (reference.EmitParticleCount > 0 && (long)layer.ParticlesCount < (long)(ulong)num3)
					{
						InitParticle(random, layer, ref reference, in origin, in transform, ptr2 + layer.ParticlesCount, 0f);
						NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, ptr2 + layer.ParticlesCount);
						layer.ParticlesCount++;
						reference.EmitParticleCount--;
					}
				}
				ref EmitterEnvironment reference2 = ref layer.EmitterEnvironment;
				// EmissionRate is compared against accumulated seconds, so it acts as the interval
				// between spawns. A rate of 0.005 with a 16 ms frame spawns 3 particles and
				// carries 0.001 s over.
				float emissionRate = reference2.EmissionRate;
				if (emissionRate <= 0f)
				{
					return;
				}
				for (int k = 0; k < layer.EmittersCount; k++)
				{
					ref EmitterContext reference3 = ref emitterContexts[k];
					ref float elapsedTime = ref reference3.ElapsedTime;
					float num4 = (elapsedTime += num);
					// A context that failed its probability roll never emits over time.
					if (num4 < 0) continue;
					// A Duration of -1 means the context emits for as long as it lives.
					if (reference2.Duration != -1f && num4 > reference2.Duration)
					{
						continue;
					}
					// The window check is skipped only for the full 0..1 range. Otherwise, with a
					// LifeTime of 10 and percents of 0.2 and 0.5, the context emits only between 2
					// and 5 seconds of its elapsed time.
					if (reference2.StartEmitTimePercent != 0f || reference2.EndEmitTimePercent != 1f)
					{
						float num5 = reference2.StartEmitTimePercent * (float)reference3.LifeTime;
						float num6 = reference2.EndEmitTimePercent * (float)reference3.LifeTime;
						if (reference3.ElapsedTime < num5 || reference3.ElapsedTime > num6)
						{
							continue;
						}
					}
					float emitCount = reference3.EmitCount + num;
					while (emitCount >= emissionRate && (long)layer.ParticlesCount < (long)(ulong)num3)
					{
						emitCount -= emissionRate;
						// emitCount is now how long ago this particle was due. For example, 0.008
						// s in a 16 ms frame gives delta 0.5, which places it halfway back along
						// the emitter's path.
						InitParticle(random, layer, ref reference3, in origin, in transform, ptr2 + layer.ParticlesCount, emitCount * num2);
						NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, ptr2 + layer.ParticlesCount);
						// The new particle is aged by the time it was overdue. If that time passes
						// a keyframe, the particle moves on to its next keyframe as a live particle
						// does, and it is not counted only when NextKeyFrame ends it.
						bool kept = ProcessLifeTime(ptr2 + layer.ParticlesCount, layer.KeyFrames, emitCount);
						while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, ptr2 + layer.ParticlesCount))
							kept = ProcessLifeTime(ptr2 + layer.ParticlesCount, layer.KeyFrames, 0);
						if (kept)
						{
							// Stepping by the overdue time gives the late-spawned particle the
							// motion it would have had if it had spawned on time.
							StepParticle(in layer.PhysicsEnvironment, context, ptr2 + layer.ParticlesCount, emitCount);
							layer.ParticlesCount++;
						}
					}
					// When the cap stopped the loop early, the backlog is reduced below one
					// interval so a later frame does not release a large burst at once.
					if ((double)emitCount >= (double)emissionRate)
					{
						emitCount %= emissionRate;
					}
					reference3.EmitCount = emitCount;
				}
			}
		}

		/// <summary>
		/// KeyFrameIndex points at the target keyframe that NextKeyFrame set up. The result is true
		/// while the elapsed time is before that keyframe's start, and StartTimePercent is a share
		/// of the particle's LifeTime.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Colour, size and rotation change linearly by the deltas that NextKeyFrame set, so each
		/// reaches its keyframe value just as ProcessLifeTime turns false.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle16236616* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->SizeY += particle->DeltaSizeY * timeInSeconds;
			particle->RenderSizeY = particle->SizeY;
			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			particle->Frame += timeInSeconds * particle->FrameSpeed;
			var gravityAndAcceleration = Vector2D.Zero;
			Vector2D result;
			Vector2D result2;
			Vector2D result3;
			float num;
			// Radial acceleration acts along the particle's offset from its emit point, and
			// tangential acceleration acts along the perpendicular (y, -x). Both are skipped at
			// zero offset, where there is no direction.
			if (particle->Position.X != 0f || particle->Position.Y != 0f)
			{
				Vector2D.Normalize(in particle->Position, out result);
				Vector2D vector2D = new Vector2D(result.Y, 0f - result.X);
				result.X *= particle->RadialAccel;
				result.Y *= particle->RadialAccel;
				vector2D.X *= particle->TangentialAccel;
				vector2D.Y *= particle->TangentialAccel;
				gravityAndAcceleration.X = result.X + vector2D.X;
				gravityAndAcceleration.Y = result.Y + vector2D.Y;
			}
			gravityAndAcceleration.X += context->Gravity.X;
			gravityAndAcceleration.Y += context->Gravity.Y;
			// The magnetic pull grows with the distance from the particle's absolute position to
			// MagneticPoint, which works like a spring toward that point.
			result.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			result.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(in gravityAndAcceleration, in result, out gravityAndAcceleration);
			// Air resistance opposes velocity in proportion to it, so Direction decays toward the
			// velocity where the other forces balance.
			result2.X = (0f - particle->Direction.X) * physicsEnvironment.AirResistance;
			result2.Y = (0f - particle->Direction.Y) * physicsEnvironment.AirResistance;
			Vector2D.Add(in gravityAndAcceleration, in result2, out gravityAndAcceleration);
			// Velocity is updated before position, so the position step already uses this frame's
			// new velocity.
			particle->Direction.X += gravityAndAcceleration.X * timeInSeconds;
			particle->Direction.Y += gravityAndAcceleration.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			// Wind moves the position directly rather than adding to velocity, so it is not damped
			// by air resistance.
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			// The blend weight grows with the share of lifetime used. At half its lifetime with a
			// multiplier of 1, the render position is mixed with BlendPosition at weight 0.5.
			num = particle->ElapsedTime / (float)particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, num, out result3);
			particle->RenderPosition = result3;
		}

		/// <summary>
		/// Update flags come from the keyframe being left, and target values come from the next
		/// one. Every delta is the remaining change divided by the time left until that target
		/// starts.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
		{
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				// When the last keyframe is reached, a non-looping particle, or one with no
				// lifetime, expires. A looping one restarts from keyframe 0 with its time reset.
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
				{
					return false;
				}
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0f;
			}
			ref KeyFrame2 reference = ref keyframes[particle->KeyFrameIndex];
			ParticlesFlags updateFlags = reference.UpdateFlags;
			particle->KeyFrameIndex++;
			ref KeyFrame2 reference2 = ref keyframes[particle->KeyFrameIndex];
			// For example, with LifeTime 2, a target at 0.5 and elapsed time 0 there is 1 s left.
			// A red channel going from 0.2 to 0.8 then changes by 0.6 per second.
			float val = 1f / (reference2.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			float num;
			float num2;
			float num3;
			float num4;
			if ((updateFlags & ParticlesFlags.ColorR) != 0)
			{
				num = 1f - random.NextFloat() * 2f;
				// Target colours are multiplied by the particle's mask channel, so masked
				// particles keep their tint at every keyframe.
				num2 = reference2.Color.R * particle->ColorMaskR;
				particle->DeltaColorR = (num2 + reference2.ColorVariance.R * num - particle->ColorR) * val;
			}
			else
			{
				particle->DeltaColorR = 0f;
			}
			if ((updateFlags & ParticlesFlags.ColorG) != 0)
			{
				num = 1f - random.NextFloat() * 2f;
				num3 = reference2.Color.G * particle->ColorMaskG;
				particle->DeltaColorG = (num3 + reference2.ColorVariance.G * num - particle->ColorG) * val;
			}
			else
			{
				particle->DeltaColorG = 0f;
			}
			if ((updateFlags & ParticlesFlags.ColorB) != 0)
			{
				num = 1f - random.NextFloat() * 2f;
				float num5 = reference2.Color.B * particle->ColorMaskB;
				particle->DeltaColorB = (num5 + reference2.ColorVariance.B * num - particle->ColorB) * val;
			}
			else
			{
				particle->DeltaColorB = 0f;
			}
			if ((updateFlags & ParticlesFlags.ColorA) != 0)
			{
				num = 1f - random.NextFloat() * 2f;
				num4 = reference2.Color.A * particle->ColorMaskA;
				particle->DeltaColorA = (num4 + reference2.ColorVariance.A * num - particle->ColorA) * val;
			}
			else
			{
				particle->DeltaColorA = 0f;
			}
			if ((updateFlags & ParticlesFlags.SizeX) != 0)
			{
				num = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeX = (reference2.Size.X + reference2.SizeVariance.X * num - particle->SizeX) * val;
			}
			else
			{
				particle->DeltaSizeX = 0f;
			}
			if ((updateFlags & ParticlesFlags.SizeY) != 0)
			{
				num = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeY = (reference2.Size.Y + reference2.SizeVariance.Y * num - particle->SizeY) * val;
			}
			else
			{
				particle->DeltaSizeY = 0f;
			}
			if ((updateFlags & ParticlesFlags.Rotate) != 0)
			{
				num = 1f - random.NextFloat() * 2f;
				particle->DeltaRotate = (reference2.Rotate + reference2.RotateVariance * num - particle->Rotate) * val;
			}
			else
			{
				particle->DeltaRotate = 0f;
			}
			// This random value is drawn whether or not the Frame flag is set, so the number of
			// draws per keyframe does not depend on the flags.
			num = 1f - random.NextFloat() * 2f;
			if ((updateFlags & ParticlesFlags.Frame) != 0)
			{
				// With the Frame flag set, FrameSpeed becomes the rate that lands on the target
				// frame. Without it, a fresh speed is drawn from the emitter's range.
				particle->FrameSpeed = (reference2.Frame + reference2.FrameVariance * num - particle->Frame) * val;
			}
			else
			{
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * num;
			}
			return true;
		}
	}
}
