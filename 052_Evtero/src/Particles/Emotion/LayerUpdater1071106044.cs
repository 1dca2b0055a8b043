/*
 * Runs a CPU particle simulation for one layer whose particles are packed as Particle14139464
 * structs in the layer's byte buffer. Update is the per-frame entry point. It first ages every
 * live particle and advances or removes it at keyframe boundaries, then emits queued burst
 * particles, then emits continuous particles at a fixed interval per emitter context. InitParticle
 * seeds a new particle, NextKeyFrame computes per-second deltas toward the next keyframe, and
 * StepParticle integrates those deltas and the motion forces. Each new particle gets InitParticle
 * and then NextKeyFrame, so its deltas and KeyFrameIndex are valid before it is first stepped.
 */
using Evtero.Utils;
using System;

namespace Evtero.Particles.Emotion
{
	using Evtero.Particles;

	/// <summary>
	/// Updater. Layer output 1071106044 layer.
	/// </summary>
	public class LayerUpdater1071106044 : LayerUpdater
	{
		/// <summary>
		/// Size of particle data(in bytes).
		/// </summary>
		public override unsafe int ParticleSize
		{
			get
			{
				// This size is the stride Update relies on when it reinterprets
				// layer.ParticlesData as a Particle14139464 array.
				return sizeof(Particle14139464);
			}
		}

		/// <summary>
		/// Initializes the particle.
		/// </summary>
		/// <param name="random">The random.</param>
		/// <param name="emitter">The emitter.</param>
		/// <param name="emitterContext">The emitter context.</param>
		/// <param name="origin">The origin.</param>
		/// <param name="transform">The transform.</param>
		/// <param name="particle">The particle.</param>
		/// <param name="delta">The delta.</param>
		protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
		{
			Vector2D tmp0, tmp1 = default;
			// Each 1 - 2r draw maps a random value r onto a symmetric factor, so r = 0.25 gives
			// 0.5, and the matching Variance is added around its base value.
			float s = 1.0F - random.NextFloat() * 2.0F;
			particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * s);
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0F;

			// EmitPosition is interpolated along the emitter's movement this frame: Position +
			// (PrevPosition - Position) * delta, so delta 0 is the current position and delta 1 is
			// the previous one.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out tmp1);
			Vector2D.Multiply(in tmp1, delta, out tmp1);
			Vector2D.Add(in emitterContext.Position, in tmp1, out particle->EmitPosition);

			emitter.Function.Function(random, emitter, out Vector2D offset);

			// tmp0 keeps the two raw random values because they are reused below to pick the color
			// mask pixel, so a particle's mask color matches its jitter within PositionVariance.
			tmp0.X = random.NextFloat();
			offset.X += ((tmp0.X * 2.0F) - 1.0F) * emitter.PositionVariance.X;
			offset.X += emitter.EmitterPosition.X - origin.X;

			tmp0.Y = random.NextFloat();
			offset.Y += ((tmp0.Y * 2.0F) - 1.0F) * emitter.PositionVariance.Y;
			offset.Y += emitter.EmitterPosition.Y - origin.Y;

			// Only the 2x2 part of transform is applied, so the offset is rotated and scaled
			// without translation; the same applies to Direction below.
			particle->Position.X = (transform.A * offset.X) + (transform.B * offset.Y);
			particle->Position.Y = (transform.C * offset.X) + (transform.D * offset.Y);

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			s = 1.0F - random.NextFloat() * 2.0F;
			// The angle in degrees is jittered, converted to a unit vector in (c, a), transformed,
			// and then scaled by the jittered speed to give the initial velocity.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + (emitter.AngleVariance * s)), out float c, out float a);
			particle->Direction.X = (transform.A * c) + (transform.B * a);
			particle->Direction.Y = (transform.C * c) + (transform.D * a);
			s = 1.0F - random.NextFloat() * 2.0F;
			float sp = emitter.Speed + (emitter.SpeedVariance * s);
			particle->Direction.X *= sp;
			particle->Direction.Y *= sp;
			s = 1.0F - random.NextFloat() * 2.0F;
			particle->RadialAccel = emitter.RadialAccel + (emitter.RadialAccelVariance * s);
			s = 1.0F - random.NextFloat() * 2.0F;
			particle->TangentialAccel = emitter.TangentialAccel + (emitter.TangentialAccelVariance * s);

			// SpeedInheritance adds a fraction of the emitter context's own direction to the
			// particle velocity.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			// The mask lookup scales the random values by size minus one, so for a width of 64 and
			// tmp0.X of 0.5 the column is (int)(0.5 * 63) = 31; the row offset is then multiplied
			// by the full width.
			int imgx = (int)(tmp0.X * (emitter.ColorMaskImageSize.Width - 1));
			int imgy = (int)(tmp0.Y * (emitter.ColorMaskImageSize.Height - 1));
			uint* ptr = (uint*)(void*)(IntPtr)emitter.ColorMaskImage;
			ptr += imgx + (imgy * emitter.ColorMaskImageSize.Width);
			Color colorMask = *(Color*)ptr;
			ColorF colorMaskF = colorMask;

			s = 1.0F - random.NextFloat() * 2.0F;
			// Each channel starts from keyframe 0 tinted by the mask pixel, is blended toward the
			// context color by ColorInheritance (0.25 keeps 75% of the particle color), and then
			// receives its variance; the raw mask value is kept for later keyframe targets.
			particle->ColorR = emitter.KeyFrames[0].Color.R;
			particle->ColorMaskR = colorMaskF.R;
			particle->ColorR *= colorMaskF.R;
			particle->ColorR = (particle->ColorR * (1.0F - emitter.ColorInheritance)) + (emitterContext.Color.R * emitter.ColorInheritance);
			particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * s;
			s = 1.0F - random.NextFloat() * 2.0F;
			particle->ColorG = emitter.KeyFrames[0].Color.G;
			particle->ColorMaskG = colorMaskF.G;
			particle->ColorG *= colorMaskF.G;
			particle->ColorG = (particle->ColorG * (1.0F - emitter.ColorInheritance)) + (emitterContext.Color.G * emitter.ColorInheritance);
			particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * s;
			s = 1.0F - random.NextFloat() * 2.0F;
			particle->ColorB = emitter.KeyFrames[0].Color.B;
			particle->ColorMaskB = colorMaskF.B;
			particle->ColorB *= colorMaskF.B;
			particle->ColorB = (particle->ColorB * (1.0F - emitter.ColorInheritance)) + (emitterContext.Color.B * emitter.ColorInheritance);
			particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * s;
			s = 1.0F - random.NextFloat() * 2.0F;
			particle->ColorA = emitter.KeyFrames[0].Color.A;
			particle->ColorMaskA = colorMaskF.A;
			particle->ColorA *= colorMaskF.A;
			particle->ColorA = (particle->ColorA * (1.0F - emitter.ColorInheritance)) + (emitterContext.Color.A * emitter.ColorInheritance);
			particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * s;
			s = 1.0F - random.NextFloat() * 2.0F;
			// RenderSizeX starts equal to SizeX; StepParticle later resets it each step before
			// turbulence adjusts it.
			particle->SizeX = emitter.KeyFrames[0].Size.X;
			particle->SizeX = (particle->SizeX * (1.0F - emitter.SizeInheritance)) + (emitterContext.Size.X * emitter.SizeInheritance);
			particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * s;
			particle->RenderSizeX = particle->SizeX;
			s = 1.0F - random.NextFloat() * 2.0F;
			particle->Rotate = emitter.KeyFrames[0].Rotate + (emitter.KeyFrames[0].RotateVariance * s);
			s = 1.0F - random.NextFloat() * 2.0F;
			particle->Frame = emitter.KeyFrames[0].Frame + (emitter.KeyFrames[0].FrameVariance * s);
			s = 1.0F - random.NextFloat() * 2.0F;
			particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * s);
		}

		/// <summary>
		/// Updates the specified layer.
		/// </summary>
		/// <param name="layer">The layer.</param>
		/// <param name="random">The random.</param>
		/// <param name="origin">The origin.</param>
		/// <param name="transform">The transform.</param>
		/// <param name="frameTime">Duration since last update in millisecond.</param>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
		{
			// frameTime arrives in milliseconds; deltaSeconds is its reciprocal in seconds, used
			// in step 3 to express a particle's age as a fraction of this frame.
			float timeInSeconds = frameTime * 0.001F;
			float deltaSeconds = 1.0F / timeInSeconds;

			fixed(byte * particlesDataPtr = layer.ParticlesData)
			{
				Particle14139464* particlesPtr = (Particle14139464*)particlesDataPtr;

				Emitter emitter = layer.Emitter;

				#region Step 1: update particles life time and remove expired particles.
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// ProcessLifeTime adds the frame time first, so a particle that has not yet
					// reached its target keyframe is stepped for the full frame.
					if (ProcessLifeTime(&particlesPtr[i], emitter.KeyFrames, timeInSeconds))
					{
						StepParticle(emitter, &particlesPtr[i], timeInSeconds);
					}
					else
					{
						// When no further keyframe exists, the slot is filled by the last particle
						// (swap-remove), so particle order is not preserved.
						if (!NextKeyFrame(random, emitter, &particlesPtr[i]))
						{
							layer.ParticlesCount--;
							particlesPtr[i] = particlesPtr[layer.ParticlesCount];
						}
						else
						{
							// The frame time is subtracted because the repeated ProcessLifeTime
							// call, caused by i-- below, adds it again.
							particlesPtr[i].ElapsedTime -= timeInSeconds;
						}

						// The same slot is processed again, either for the particle moved into it
						// or for the current particle against its new keyframe.
						i--;
					}
				}
				#endregion

				EmitterContext[] ec = layer.EmitterContexts;
				uint plimit = (uint)emitter.ParticleLimit;

				// The limit is clamped to the layer capacity so emission never writes past the
				// particle buffer.
				if (plimit > layer.Capacity)
				{
					plimit = layer.Capacity;
				}

				#region Step 2: emit particles(burst mode).
				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref EmitterContext emitterContext = ref ec[i];

					// Burst emission uses delta 0, so every burst particle starts at the context's
					// current position and gets no initial stepping.
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < plimit)
					{
						InitParticle(random, emitter, ref emitterContext, origin, transform, &particlesPtr[layer.ParticlesCount], 0.0F);
						NextKeyFrame(random, emitter, &particlesPtr[layer.ParticlesCount]);

						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}
				#endregion

				float rate = emitter.EmissionRate;

				if (rate > 0)
				{
					#region Step 3: update per emitter and emit particles (continuous mode)
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext emitterContext = ref ec[i];
						// The context's elapsed time advances once per frame even outside the
						// emission window; a Duration of -1 removes the upper bound.
						float elapsed = emitterContext.ElapsedTime += timeInSeconds;
						
						if (emitter.Duration == -1 || elapsed <= emitter.Duration)
						{
							float emitBegin = emitter.StartEmitTimePercent * emitterContext.LifeTime;
							float emitEnd = emitter.EndEmitTimePercent * emitterContext.LifeTime;

							if (emitterContext.ElapsedTime >= emitBegin &&
							    emitterContext.ElapsedTime < emitEnd)
							{
								// EmitCount accumulates time and rate is the interval between
								// particles: with an accumulated 0.018 s and a rate of 0.005 s,
								// particles are emitted with leftover ages of 0.013, 0.008 and
								// 0.003 s.
								float emitCount = emitterContext.EmitCount + timeInSeconds;

								while (emitCount >= rate && layer.ParticlesCount < plimit)
								{
									emitCount -= rate;

									// The leftover age divided by the frame time places each
									// particle along the emitter's path, so older particles sit
									// nearer PrevPosition.
									InitParticle(random, emitter, ref emitterContext, origin, transform, &particlesPtr[layer.ParticlesCount], emitCount * deltaSeconds);
									NextKeyFrame(random, emitter, &particlesPtr[layer.ParticlesCount]);

									// A new particle is pre-aged by its leftover time; one whose
									// first keyframe window has already passed is not counted, and
									// its slot is reused by the next emission.
									if (ProcessLifeTime(&particlesPtr[layer.ParticlesCount], emitter.KeyFrames, emitCount))
									{
										StepParticle(emitter, &particlesPtr[layer.ParticlesCount], emitCount);
										layer.ParticlesCount++;
									}
								}

								// If the particle limit stopped the loop, whole intervals are
								// discarded, so a backlog never builds up across frames.
								if (emitCount >= rate)
								{
									emitCount %= rate;
								}

								emitterContext.EmitCount = emitCount;
							}
						}
					}
					#endregion
				}
			}
		}

		/// <summary>
		/// Processes the life time.
		/// </summary>
		/// <param name="particle">The particle pointer.</param>
		/// <param name="keyFrames">The key frames.</param>
		/// <param name="timeInSeconds">The time in seconds.</param>
		/// <returns></returns>
		protected unsafe bool ProcessLifeTime(Particle14139464 *particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			// KeyFrameIndex is the keyframe being approached, and its start time is
			// StartTimePercent of the particle's lifetime, measured on the same cumulative
			// ElapsedTime.
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Steps the particle.
		/// </summary>
		/// <param name="description">The description.</param>
		/// <param name="particle">The particle.</param>
		/// <param name="timeInSeconds">The time in seconds.</param>
		protected unsafe void StepParticle(Emitter description, Particle14139464 *particle, float timeInSeconds)
		{
			// Per-second deltas from NextKeyFrame are integrated linearly, so the values reach
			// their keyframe targets when the keyframe time is reached.
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D accel = Vector2D.Zero, tmp = default, tmp1;
			float scale, elapsed;

			Vector2D remapCood;

			// Radial acceleration points along the particle's offset from its emit point, and
			// tangential acceleration along (y, -x) perpendicular to it; both are skipped at zero
			// offset, where normalizing has no direction.
			if (particle->Position.X != 0.0F || particle->Position.Y != 0.0F)
			{
				Vector2D.Normalize(in particle->Position, out tmp);
				Vector2D tan = new Vector2D(tmp.Y, -tmp.X);
				tmp.X *= particle->RadialAccel;
				tmp.Y *= particle->RadialAccel;
				tan.X *= particle->TangentialAccel;
				tan.Y *= particle->TangentialAccel;
				accel.X = tmp.X + tan.X;
				accel.Y = tmp.Y + tan.Y;
			}
			accel.X += description.Gravity.X;
			accel.Y += description.Gravity.Y;

			// The magnetic pull grows linearly with the distance from the particle's absolute
			// position to MagneticPoint.
			tmp.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
			tmp.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;
			Vector2D.Add(in accel, in tmp, out accel);

			// Air resistance is an acceleration opposite to the current velocity, proportional to
			// it.
			tmp1.X = -particle->Direction.X * description.AirResistance;
			tmp1.Y = -particle->Direction.Y * description.AirResistance;
			Vector2D.Add(in accel, in tmp1, out accel);
			particle->Direction.X += accel.X * timeInSeconds;
			particle->Direction.Y += accel.Y * timeInSeconds;
			// Viscosity is raised to the step length in whole milliseconds, so a 16 ms step with
			// viscosity 0.999 scales velocity by 0.999^16; steps under 1 ms apply no damping.
			scale = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000.0F));
			particle->Direction.X *= scale;
			particle->Direction.Y *= scale;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			// Wind shifts the position directly and does not add to the velocity.
			particle->Position.X += description.Wind.X * timeInSeconds;
			particle->Position.Y += description.Wind.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// The render position is blended toward BlendPosition in proportion to life progress
			// times BlendAlphaMultiplier, while the simulated Position stays unblended.
			elapsed = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, elapsed, out particle->RenderPosition);

			// The render position is remapped into TurbulenceArea's unit square, and turbulence
			// applies only inside it.
			remapCood.X = (particle->RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
			remapCood.Y = (particle->RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;

			if (remapCood.X >= 0.0F && remapCood.Y >= 0.0F && remapCood.X < 1.0F && remapCood.Y < 1.0F)
			{
				// Turbulence strength ramps linearly from zero to full over TurbulenceFadeInTime
				// seconds of particle age.
				float turbulenceElapsed = particle->ElapsedTime / description.TurbulenceFadeInTime;
				if (turbulenceElapsed > 1.0F) turbulenceElapsed = 1.0F;

				byte* textureBuf = (byte*)(void*)(IntPtr)description.TurbulenceMapImage;
				float rnd0 = textureBuf[(int)(remapCood.X * description.TurbulenceMapImageSize.Width) + ((int)(remapCood.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width)];
				// A second byte is read with the roles of the two remapped coordinates exchanged,
				// giving a separate value for the Y offset.
				float rnd1 = textureBuf[(int)(remapCood.Y * description.TurbulenceMapImageSize.Width) + ((int)(remapCood.X * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width)];
				rnd0 *= (1.0F / 255.0F);
				rnd1 *= (1.0F / 255.0F);

				remapCood.X = rnd0 * 2.0F - 1.0F;
				remapCood.Y = rnd1 * 2.0F - 1.0F;
				Vector2D.Multiply(in remapCood, description.TurbulenceAffectPosition * turbulenceElapsed, out remapCood);
				Vector2D.Add(in particle->RenderPosition, in remapCood, out particle->RenderPosition);

				float rndRange = description.TurbulenceAffectSize * turbulenceElapsed;
				// The size jitter reuses the first sample, and a negative render size is clamped
				// to zero.
				rnd0 = rnd0 * 2.0F - 1.0F;
				rnd0 *= rndRange;
				particle->RenderSizeX += rnd0;
				if (particle->RenderSizeX < 0.0F) particle->RenderSizeX = 0.0F;
			}
		}

		/// <summary>
		/// Nexts the key frame.
		/// </summary>
		/// <param name="random">The random.</param>
		/// <param name="emitter">The emitter.</param>
		/// <param name="particle">The particle.</param>
		/// <returns></returns>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle14139464 *particle)
		{
			KeyFrame2[] keyFrames = emitter.KeyFrames;

			// The particle is already on the last keyframe, so there is nothing to advance to.
			// Without Loopback, or with no lifetime, the caller removes it; with Loopback it
			// restarts from keyframe 0 with its elapsed time cleared.
			if (particle->KeyFrameIndex >= keyFrames.Length - 1)
			{
				if (!emitter.Loopback || keyFrames.Length < 2 || particle->LifeTime <= 0.0F)
				{
					return false;
				}

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0F;
			}

			// The update flags come from the keyframe being left, before the index is incremented
			// to the target keyframe.
			ParticlesFlags updateFlags = keyFrames[particle->KeyFrameIndex].UpdateFlags;
			particle->KeyFrameIndex++;

			ref KeyFrame2 skip = ref keyFrames[particle->KeyFrameIndex];
			// This is the reciprocal of the time left until the target keyframe: with LifeTime 2,
			// StartTimePercent 0.5 and 0.2 s elapsed it is 1 / 0.8 = 1.25, so moving ColorR from
			// 0.2 to a target of 1.0 gives a delta of 1.0 per second.
			float maxLifeTime = 1.0F / (skip.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			float s, tmp;

			if ((updateFlags & ParticlesFlags.ColorR) != 0)
			{
				s = 1.0F - random.NextFloat() * 2.0F;

				// Color targets are multiplied by the particle's stored mask channel, so the tint
				// chosen at creation carries through every keyframe.
				tmp = skip.Color.R * particle->ColorMaskR;
				particle->DeltaColorR = ((tmp + (skip.ColorVariance.R * s)) - particle->ColorR) * maxLifeTime;
			}
			else
			{
				// A channel without its flag keeps a delta of zero and holds its value until the
				// next keyframe.
				particle->DeltaColorR = 0.0F;
			}

			if ((updateFlags & ParticlesFlags.ColorG) != 0)
			{
				s = 1.0F - random.NextFloat() * 2.0F;

				tmp = skip.Color.G * particle->ColorMaskG;
				particle->DeltaColorG = ((tmp + (skip.ColorVariance.G * s)) - particle->ColorG) * maxLifeTime;
			}
			else
			{
				particle->DeltaColorG = 0.0F;
			}

			if ((updateFlags & ParticlesFlags.ColorB) != 0)
			{
				s = 1.0F - random.NextFloat() * 2.0F;

				tmp = skip.Color.B * particle->ColorMaskB;
				particle->DeltaColorB = ((tmp + (skip.ColorVariance.B * s)) - particle->ColorB) * maxLifeTime;
			}
			else
			{
				particle->DeltaColorB = 0.0F;
			}

			if ((updateFlags & ParticlesFlags.ColorA) != 0)
			{
				s = 1.0F - random.NextFloat() * 2.0F;

				tmp = skip.Color.A * particle->ColorMaskA;
				particle->DeltaColorA = ((tmp + (skip.ColorVariance.A * s)) - particle->ColorA) * maxLifeTime;
			}
			else
			{
				particle->DeltaColorA = 0.0F;
			}

			if ((updateFlags & ParticlesFlags.SizeX) != 0)
			{
				s = 1.0F - random.NextFloat() * 2.0F;

				particle->DeltaSizeX = ((skip.Size.X + (skip.SizeVariance.X * s)) - particle->SizeX) * maxLifeTime;
			}
			else
			{
				particle->DeltaSizeX = 0.0F;
			}

			if ((updateFlags & ParticlesFlags.Rotate) != 0)
			{
				s = 1.0F - random.NextFloat() * 2.0F;

				particle->DeltaRotate = ((skip.Rotate + (skip.RotateVariance * s)) - particle->Rotate) * maxLifeTime;
			}
			else
			{
				particle->DeltaRotate = 0.0F;
			}

			// This random value is drawn whether or not the Frame flag is set; with the flag,
			// FrameSpeed is chosen to reach the target frame, and without it a new speed is taken
			// from the emitter.
			s = 1.0F - random.NextFloat() * 2.0F;
			if ((updateFlags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = ((skip.Frame + (skip.FrameVariance * s)) - particle->Frame) * maxLifeTime;
			}
			else
			{
				particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * s);
			}

			return true;
		}
	}
}
