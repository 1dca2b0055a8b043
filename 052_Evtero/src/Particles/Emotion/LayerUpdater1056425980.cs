/*
 * Advances one particle layer by one frame. Live particles move toward their next keyframe or are
 * retired, then queued and rate-driven emission adds new ones up to the layer's limit. Particles
 * are raw Particle16236616 structs in the layer's byte buffer, pinned and reached by pointer, with
 * ParticlesCount marking the live prefix. InitParticle seeds a particle from emitter settings plus
 * random variance, NextKeyFrame turns the next keyframe into per-second deltas, ProcessLifeTime
 * advances the particle's clock, and StepParticle applies those deltas and the forces. A new
 * particle needs InitParticle and then NextKeyFrame before any step, because steps only apply the
 * deltas that NextKeyFrame stores.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1056425980 : LayerUpdater
	{
		/// <summary>
		/// Update reads ParticlesData as back-to-back structs of this many bytes.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle16236616);
		/// <summary>
		/// Update passes delta as 0 for queued particles and as leftover time divided by frame time
		/// for rate emission, which places the spawn point part of the way back along the emitter's
		/// last move.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
		{
			Vector2D vector2D = default, vector2D2;
			// Each random draw r becomes a weight 1 - 2r that scales a variance. For example, r =
			// 0.25 gives 0.5, so LifeTime 2 with variance 1 yields 2.5.
			float num = 1f - random.NextFloat() * 2f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * num;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0f;
			Vector2D result = default;
			// EmitPosition = Position + (PrevPosition - Position) * delta. With Position (10,0),
			// PrevPosition (0,0) and delta 0.25, the particle is emitted at (7.5,0).
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out result);
			Vector2D.Multiply(in result, delta, out result);
			Vector2D.Add(in emitterContext.Position, in result, out particle->EmitPosition);
			emitter.Function.Function(random, emitter, out vector2D2);
			// The two uniform samples jitter the spawn offset and are reused to pick the
			// color-mask pixel, so a particle's mask color follows where it spawned inside the
			// variance box.
			vector2D.X = random.NextFloat();
			vector2D2.X += (vector2D.X * 2f - 1f) * emitter.PositionVariance.X;
			vector2D2.X += emitter.EmitterPosition.X - origin.X;
			vector2D.Y = random.NextFloat();
			vector2D2.Y += (vector2D.Y * 2f - 1f) * emitter.PositionVariance.Y;
			vector2D2.Y += emitter.EmitterPosition.Y - origin.Y;
			// Only the 2x2 part of the transform is applied, so the offset is rotated and scaled,
			// and the translation comes from EmitPosition.
			particle->Position.X = transform.A * vector2D2.X + transform.B * vector2D2.Y;
			particle->Position.Y = transform.C * vector2D2.X + transform.D * vector2D2.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			num = 1f - random.NextFloat() * 2f;
			// Angle and its variance are in degrees.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * num), out var cos, out var sin);
			particle->Direction.X = transform.A * cos + transform.B * sin;
			particle->Direction.Y = transform.C * cos + transform.D * sin;
			num = 1f - random.NextFloat() * 2f;
			float num2 = emitter.Speed + emitter.SpeedVariance * num;
			particle->Direction.X *= num2;
			particle->Direction.Y *= num2;
			num = 1f - random.NextFloat() * 2f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * num;
			num = 1f - random.NextFloat() * 2f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * num;
			// Velocity inheritance is added after speed scaling, so it is not multiplied by the
			// random speed.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
			// Row-major lookup. A 4x3 mask with samples (0.5, 0.5) gives x = 1 and y = 1, which is
			// pixel offset 1 + 1*4 = 5.
			int x = (int)(vector2D.X * (float)(emitter.ColorMaskImageSize.Width - 1));
			int y = (int)(vector2D.Y * (float)(emitter.ColorMaskImageSize.Height - 1));
			uint* ptr = (uint*)(void*)(IntPtr)emitter.ColorMaskImage;
			ptr += x + (y * emitter.ColorMaskImageSize.Width);
			Color color; color.Argb = (*ptr);
			ColorF colorF;
			// Scales each 0-255 byte to the 0-1 range.
			colorF.R = color.R * 0.003921569f;
			colorF.G = color.G * 0.003921569f;
			colorF.B = color.B * 0.003921569f;
			colorF.A = color.A * 0.003921569f;
			num = 1f - random.NextFloat() * 2f;
			// For each channel, the first keyframe's color is tinted by the mask, blended with the
			// emitter's color by ColorInheritance, and then offset by variance. The mask factor is
			// kept so NextKeyFrame can tint later targets the same way.
			particle->ColorR = emitter.KeyFrames[0].Color.R;
			particle->ColorMaskR = colorF.R;
			particle->ColorR *= colorF.R;
			particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * num;
			num = 1f - random.NextFloat() * 2f;
			particle->ColorG = emitter.KeyFrames[0].Color.G;
			particle->ColorMaskG = colorF.G;
			particle->ColorG *= colorF.G;
			particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * num;
			num = 1f - random.NextFloat() * 2f;
			particle->ColorB = emitter.KeyFrames[0].Color.B;
			particle->ColorMaskB = colorF.B;
			particle->ColorB *= colorF.B;
			particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * num;
			num = 1f - random.NextFloat() * 2f;
			particle->ColorA = emitter.KeyFrames[0].Color.A;
			particle->ColorMaskA = colorF.A;
			particle->ColorA *= colorF.A;
			particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * num;
			num = 1f - random.NextFloat() * 2f;
			// Size follows the same steps as color but without the mask, and the render size
			// starts equal to the size.
			particle->SizeX = emitter.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * num;
			particle->RenderSizeX = particle->SizeX;
			num = 1f - random.NextFloat() * 2f;
			particle->SizeY = emitter.KeyFrames[0].Size.Y;
			particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
			particle->SizeY += emitter.KeyFrames[0].SizeVariance.Y * num;
			particle->RenderSizeY = particle->SizeY;
			num = 1f - random.NextFloat() * 2f;
			particle->Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * num;
			num = 1f - random.NextFloat() * 2f;
			particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * num;
			num = 1f - random.NextFloat() * 2f;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * num;
		}
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
		{
			// The frame time is turned into seconds, for example 16 becomes 0.016. num2 is its
			// reciprocal, which turns leftover emission time into a fraction of the frame.
			float num = frameTime * 0.001f;
			float num2 = 1f / num;
			fixed (byte* ptr = layer.ParticlesData)
			{
				Particle16236616* particle = (Particle16236616*)ptr;
				Emitter function = layer.Emitter;
				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// Time still to add to the particle at index i; zero when the same particle is
				// revisited after moving to its next keyframe.
				float stepTime = num;
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// A particle still before its target keyframe is stepped by the whole frame.
					// Otherwise it is moved to the next keyframe and the same index is visited
					// again.
					if (ProcessLifeTime(particle + i, function.KeyFrames, stepTime))
					{
						StepParticle(function, particle + i, num);
						stepTime = num;
					}
					else
					{
						// On the revisit, zero time is added so the frame is not counted twice. A
						// particle that skips several short keyframes loops here until one is
						// ahead of it.
						stepTime = 0f;
						if (!NextKeyFrame(random, function, particle + i))
						{
							stepTime = num;
							// Swap-remove: the last live particle fills slot i. It has not been
							// processed this frame, so it receives the full frame time. When i was
							// the last slot, the copy is onto itself and the loop then ends.
							layer.ParticlesCount--;
							particle[i] = particle[layer.ParticlesCount];
						}
						i--;
					}
				}
				// Neither emission pass may go beyond the smaller of the emitter's limit and the
				// buffer's capacity.
				uint num3 = (uint)function.ParticleLimit;
				if (num3 > layer.Capacity)
					num3 = layer.Capacity;
				for (int j = 0; j < layer.EmittersCount; j++)
				{
					ref EmitterContext emitter = ref emitterContexts[j];
					while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < num3)
					{
						// Queued particles spawn at the emitter's current position and are not
						// stepped until the next Update. NextKeyFrame's result is not checked, so
						// each one is counted.
						InitParticle(random, function, ref emitter, origin, transform, particle + layer.ParticlesCount, 0f);
						NextKeyFrame(random, function, particle + layer.ParticlesCount);
						layer.ParticlesCount++;
						emitter.EmitParticleCount--;
					}
				}
				float emissionRate = function.EmissionRate;
				if (emissionRate > 0f)
					for (int k = 0; k < layer.EmittersCount; k++)
					{
						ref EmitterContext emitter = ref emitterContexts[k];
						// A Duration of -1 lets the emitter run without end. Outside the active
						// window, EmitCount is left unchanged.
						float num4 = emitter.ElapsedTime += num;
						if (!(function.Duration != -1f && num4 > function.Duration))
						{
							// Emission is allowed only between the start and end percentages of
							// this emitter context's lifetime.
							float num5 = function.StartEmitTimePercent * emitter.LifeTime;
							float num6 = function.EndEmitTimePercent * emitter.LifeTime;
							if (!(emitter.ElapsedTime < num5) && emitter.ElapsedTime < num6)
							{
								// EmissionRate works as seconds between particles. With 0.01
								// carried over, a 0.016 frame and a rate of 0.01, num7 is 0.026.
								// That emits one particle aged 0.016 (delta 1.0, at PrevPosition)
								// and one aged 0.006 (delta 0.375), and 0.006 is carried over.
								float num7 = emitter.EmitCount + num;
								while (num7 >= emissionRate && layer.ParticlesCount < num3)
								{
									num7 -= emissionRate;
									InitParticle(random, function, ref emitter, origin, transform, particle + layer.ParticlesCount, num7 * num2);
									NextKeyFrame(random, function, particle + layer.ParticlesCount);
									// The new particle ages by the time since it was emitted. It
									// is kept only if it is still before its next keyframe;
									// otherwise the slot is reused by the next spawn.
									if (ProcessLifeTime(particle + layer.ParticlesCount, function.KeyFrames, num7))
									{
										StepParticle(function, particle + layer.ParticlesCount, num7);
										layer.ParticlesCount++;
									}
								}
								// When the limit stops emission, the backlog is cut to less than
								// one interval. For example, 0.035 with a rate of 0.01 becomes
								// 0.005.
								if (num7 >= emissionRate)
									num7 %= emissionRate;
								emitter.EmitCount = num7;
							}
						}
					}
			}
		}
		protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			// KeyFrameIndex already points at the target keyframe. With LifeTime 2 and
			// StartTimePercent 0.5, this stays true until ElapsedTime reaches 1 second.
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}
		/// <summary>
		/// Explicit Euler step: the stored deltas and FrameSpeed are applied, then forces update
		/// Direction (used as velocity) and Position (the offset from EmitPosition).
		/// </summary>
		protected unsafe void StepParticle(Emitter description, Particle16236616* particle, float timeInSeconds)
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
			Vector2D vector2D; vector2D = Vector2D.Zero;
			// Radial and tangential acceleration need a direction away from the emit point, so
			// they are skipped while the offset is zero.
			if (particle->Position.X != 0f || particle->Position.Y != 0f)
			{
				Vector2D radial = default;
				Vector2D.Normalize(in particle->Position, out radial);
				// (y, -x) is the radial direction turned a quarter turn.
				Vector2D tangential = new Vector2D(radial.Y, -radial.X);
				radial.X *= particle->RadialAccel;
				radial.Y *= particle->RadialAccel;
				tangential.X *= particle->TangentialAccel;
				tangential.Y *= particle->TangentialAccel;
				vector2D.X = radial.X + tangential.X;
				vector2D.Y = radial.Y + tangential.Y;
			}
			vector2D.X += description.Gravity.X;
			vector2D.Y += description.Gravity.Y;
			Vector2D vector2D2;
			// The magnetic pull grows in proportion to the distance between the particle's world
			// position and MagneticPoint.
			vector2D2.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
			vector2D2.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;
			Vector2D.Add(in vector2D, in vector2D2, out vector2D);
			Vector2D vector2D3;
			// Air resistance opposes velocity in proportion to its size.
			vector2D3.X = -particle->Direction.X * description.AirResistance;
			vector2D3.Y = -particle->Direction.Y * description.AirResistance;
			Vector2D.Add(in vector2D, in vector2D3, out vector2D);
			particle->Direction.X += vector2D.X * timeInSeconds;
			particle->Direction.Y += vector2D.Y * timeInSeconds;
			// Viscosity is applied once per whole millisecond of the step, so 16.7 ms uses the
			// exponent 16.
			float num4 = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000f));
			particle->Direction.X *= num4;
			particle->Direction.Y *= num4;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			particle->Position.X += description.Wind.X * timeInSeconds;
			particle->Position.Y += description.Wind.Y * timeInSeconds;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			// The blend amount grows with age. Halfway through its life with a multiplier of 0.5,
			// the amount is 0.25.
			float amount = (particle->ElapsedTime / particle->LifeTime) * description.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, amount, out particle->RenderPosition);
		}
		protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle16236616* particle)
		{
			// Past the last keyframe a particle is retired, unless Loopback is set and it has a
			// lifetime. Then it restarts at keyframe 0 with its clock reset.
			if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
			{
				if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0f)
					return false;
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0f;
			}
			// Update flags come from the keyframe being left, and target values come from the one
			// being entered.
			ref KeyFrame2 keyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
			var updateFlags = keyFrame.UpdateFlags;
			particle->KeyFrameIndex++;
			ref KeyFrame2 nextKeyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
			// This is the reciprocal of the time left until the next keyframe starts, so each
			// delta reaches its target exactly then. With LifeTime 2, StartTimePercent 0.5 and
			// ElapsedTime 0.2, 0.8 s remain, so a color change from 0.2 to 1.0 gives a delta of
			// 1.0 per second.
			float timeInSeconds = 1.0f / ((nextKeyFrame.StartTimePercent * particle->LifeTime) - particle->ElapsedTime);
			float num;
			if ((updateFlags & ParticlesFlags.ColorR) != 0)
			{
				num = 1f - random.NextFloat() * 2f;
				// The target is tinted by the mask stored in InitParticle, so it matches the
				// tinted starting color.
				float num3 = nextKeyFrame.Color.R * particle->ColorMaskR;
				particle->DeltaColorR = (num3 + nextKeyFrame.ColorVariance.R * num - particle->ColorR) * timeInSeconds;
			}
			else
				particle->DeltaColorR = 0f;
			if ((updateFlags & ParticlesFlags.ColorG) != 0)
			{
				num = 1f - random.NextFloat() * 2f;
				float num3 = nextKeyFrame.Color.G * particle->ColorMaskG;
				particle->DeltaColorG = (num3 + nextKeyFrame.ColorVariance.G * num - particle->ColorG) * timeInSeconds;
			}
			else
				particle->DeltaColorG = 0f;
			if ((updateFlags & ParticlesFlags.ColorB) != 0)
			{
				num = 1f - random.NextFloat() * 2f;
				float num3 = nextKeyFrame.Color.B * particle->ColorMaskB;
				particle->DeltaColorB = (num3 + nextKeyFrame.ColorVariance.B * num - particle->ColorB) * timeInSeconds;
			}
			else
				particle->DeltaColorB = 0f;
			if ((updateFlags & ParticlesFlags.ColorA) != 0)
			{
				num = 1f - random.NextFloat() * 2f;
				float num3 = nextKeyFrame.Color.A * particle->ColorMaskA;
				particle->DeltaColorA = (num3 + nextKeyFrame.ColorVariance.A * num - particle->ColorA) * timeInSeconds;
			}
			else
				particle->DeltaColorA = 0f;
			if ((updateFlags & ParticlesFlags.SizeX) != 0)
			{
				num = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * num - particle->SizeX) * timeInSeconds;
			}
			else
				particle->DeltaSizeX = 0f;
			if ((updateFlags & ParticlesFlags.SizeY) != 0)
			{
				num = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * num - particle->SizeY) * timeInSeconds;
			}
			else
				particle->DeltaSizeY = 0f;
			if ((updateFlags & ParticlesFlags.Rotate) != 0)
			{
				num = 1f - random.NextFloat() * 2f;
				particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * num - particle->Rotate) * timeInSeconds;
			}
			else
				particle->DeltaRotate = 0f;
			// This draw happens whether or not the Frame flag is set. Without the flag, FrameSpeed
			// is drawn again from the emitter's settings instead of being aimed at a target frame.
			num = 1f - random.NextFloat() * 2f;
			if ((updateFlags & ParticlesFlags.Frame) != 0)
				particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * num - particle->Frame) * timeInSeconds;
			else
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * num;
			return true;
		}
	}
}
