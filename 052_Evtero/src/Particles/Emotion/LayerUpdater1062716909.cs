/*
 * Advances one particle layer per frame and spawns new particles into a fixed byte buffer that is
 * read as an array of Particle5750856 records. Update converts the frame time to seconds and ages
 * each particle with ProcessLifeTime. While a particle is inside its current keyframe span it
 * moves with StepParticle; otherwise NextKeyFrame either aims it at the next keyframe or it is
 * removed. Particle i is paired with BirthLayer.EmitterContexts[i], which is refreshed after each
 * step and added or removed with the particle, so both must keep the same order. New particles
 * come from a one-time burst and from a rate-based path that carries leftover seconds in
 * EmitCount.
 */
using System;
using System.Numerics;
using Evtero.Graphics;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	/// <summary>
	/// Every particle is created by InitParticle and then passed to NextKeyFrame, which sets the
	/// per-second deltas that StepParticle applies.
	/// </summary>
	public class LayerUpdater1062716909 : LayerUpdater
	{
		public unsafe override int ParticleSize
		{
			get
			{
				// Update reinterprets ParticlesData as records of this size, so the buffer layout
				// follows this value.
				return sizeof(Particle5750856);
			}
		}

		/// <summary>
		/// Each randomized value draws its own factor r = 1 - 2 * NextFloat, so a draw of 0.25
		/// gives 0.5 and 0.75 gives -0.5. For example, LifeTime 2 with variance 0.5 and r 0.5 gives
		/// 2.25.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
		{
			ref Emitter emitter = ref layer.Emitter;

			float r = 1 - random.NextFloat() * 2;

			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * r;

			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;

			// Places the spawn between the emitter's current and previous positions. A delta of 0
			// gives Position, a delta of 1 gives PrevPosition, and the rate path passes the
			// fraction of the frame since the particle was due.
			Vector2D lerpPosition = emitterContext.PrevPosition - emitterContext.Position;
			lerpPosition *= delta;
			particle->EmitPosition = emitterContext.Position + lerpPosition;


			Vector2D d0;

			// The emitter function writes the shape offset. The per-axis variance of
			// ±PositionVariance and the shift by EmitterPosition minus origin are added to it
			// below.
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out d0);

			Vector2D d1;

			d1.X = random.NextFloat();
			d0.X += (d1.X * 2 - 1) * emitter.PositionVariance.X;
			d0.X += emitter.EmitterPosition.X - origin.X;

			d1.Y = random.NextFloat();
			d0.Y += (d1.Y * 2 - 1) * emitter.PositionVariance.Y;
			d0.Y += emitter.EmitterPosition.Y - origin.Y;
			
			// Applies the 2x2 transform with rows (A, B) and (C, D). Position stays an offset from
			// EmitPosition, and StepParticle keeps it that way.
			particle->Position.X = transform.A * d0.X + transform.B * d0.Y;
			particle->Position.Y = transform.C * d0.X + transform.D * d0.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// The direction comes from the untransformed offset plus DirectionOrigin. A zero
			// vector is left unnormalized, so such a particle starts with only inherited velocity.
			d0.X += emitter.DirectionOrigin.X;
			d0.Y += emitter.DirectionOrigin.Y;

			if (d0.X != 0 || d0.Y != 0)
			{
				Vector2D.Normalize(d0, out d0);
			}

			// The transform is applied after normalizing, so any scale in it changes the
			// particle's speed. Direction is then multiplied by speed and holds a velocity.
			particle->Direction.X = transform.A * d0.X + transform.B * d0.Y;
			particle->Direction.Y = transform.C * d0.X + transform.D * d0.Y;

			r = 1 - random.NextFloat() * 2;

			float speed = emitter.Speed + emitter.SpeedVariance * r;

			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			r = 1 - random.NextFloat() * 2;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * r;

			r = 1 - random.NextFloat() * 2;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * r;

			// Inherited velocity is added after speed scaling and the transform, so neither of
			// them affects it.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			r = 1 - random.NextFloat() * 2;
			// ColorInheritance blends the first keyframe color with the emitter context color
			// before variance is added. For example, keyframe R 1, context R 0 and inheritance
			// 0.25 give 0.75.
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * r;
			r = 1 - random.NextFloat() * 2;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * r;
			r = 1 - random.NextFloat() * 2;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * r;
			r = 1 - random.NextFloat() * 2;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * r;

			r = 1 - random.NextFloat() * 2;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * r;
			// StepParticle rebuilds RenderSizeX from SizeX each step and then adds the turbulence
			// offset.
			particle->RenderSizeX = particle->SizeX;

			r = 1 - random.NextFloat() * 2;
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * r;

			r = 1 - random.NextFloat() * 2;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * r;

			r = 1 - random.NextFloat() * 2;
			// NextKeyFrame, called right after this in Update, sets FrameSpeed again unless it
			// returns false at its first check.
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r;
		}

		public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime arrives in milliseconds. frameTimeRev turns leftover seconds into a
			// fraction of the frame for InitParticle.
			float timeInSeconds = frameTime * 0.001f;
			float frameTimeRev = 1 / timeInSeconds;
			layer.ElapsedTime += timeInSeconds;

			// Pinning keeps the raw particle pointers valid for the whole update.
			fixed (byte* data = layer.ParticlesData)
			{
				Particle5750856* dataptr = (Particle5750856*)data;
				Layer birthLayer = layer.BirthLayer;

				// A single context holds gravity and wind scaled by `scale`, plus the layer time.
				// All particle steps in this frame share it.
				PhysicsEnvironmentContext* pec = stackalloc PhysicsEnvironmentContext[1];
				pec->ElapsedTime = layer.ElapsedTime;

				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, pec);

				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					if (ProcessLifeTime(dataptr + i, layer.KeyFrames, timeInSeconds))
					{
						StepParticle(layer.PhysicsEnvironment, pec, dataptr + i, timeInSeconds);
					}
					else
					{
						// The span has ended. If NextKeyFrame gives up, the last record is copied
						// into slot i and the count shrinks. Otherwise this frame's time is taken
						// back off, because the retry with i-- adds it again.
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, dataptr + i))
						{
							birthLayer.RemoveEmitter(i);

							layer.ParticlesCount--;
							dataptr[i] = dataptr[layer.ParticlesCount];
						}
						else
						{
							dataptr[i].ElapsedTime -= timeInSeconds;
						}

						i--;
						continue;
					}

					// PrevPosition keeps last frame's position so InitParticle in the birth layer
					// can interpolate spawn points between the two.
					ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[i];

					emitterContext.PrevPosition = emitterContext.Position;
					emitterContext.Position = dataptr[i].RenderPosition;
					emitterContext.Direction = dataptr[i].Direction;
					emitterContext.Color.R = dataptr[i].ColorR;
					emitterContext.Color.G = dataptr[i].ColorG;
					emitterContext.Color.B = dataptr[i].ColorB;
					emitterContext.Color.A = dataptr[i].ColorA;
					emitterContext.Size.X = dataptr[i].RenderSizeX;
				}

				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// Capping at Capacity keeps writes at dataptr + ParticlesCount inside the buffer.
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (particleLimit > layer.Capacity)
				{
					particleLimit = layer.Capacity;
				}

				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref EmitterContext emitterContext = ref emitterContexts[i];

					// float.MinValue marks an emitter disabled by its EmitProbability roll.
					// Enabled emitters release their whole EmitParticleCount at once with delta 0.
					while (emitterContext.ElapsedTime != float.MinValue && emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						InitParticle(random, layer, ref emitterContext, origin, transform, dataptr + layer.ParticlesCount, 0);
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames, dataptr + layer.ParticlesCount);

						ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();

						birthEmitterContext.Position = dataptr[layer.ParticlesCount].RenderPosition;
						// PrevPosition equals Position at first, so particles the child emits
						// before it moves are not spread along a path.
						birthEmitterContext.PrevPosition = birthEmitterContext.Position;
						birthEmitterContext.Direction = dataptr[layer.ParticlesCount].Direction;
						birthEmitterContext.Color.R = dataptr[layer.ParticlesCount].ColorR;
						birthEmitterContext.Color.G = dataptr[layer.ParticlesCount].ColorG;
						birthEmitterContext.Color.B = dataptr[layer.ParticlesCount].ColorB;
						birthEmitterContext.Color.A = dataptr[layer.ParticlesCount].ColorA;
						birthEmitterContext.Size.X = dataptr[layer.ParticlesCount].RenderSizeX;
						birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
						birthEmitterContext.EmitCount = 0;
						birthEmitterContext.LifeTime = dataptr[layer.ParticlesCount].LifeTime;
						// A draw at or below EmitProbability enables the child emitter. Any other
						// draw disables it with float.MinValue.
						birthEmitterContext.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0 : float.MinValue;

						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}

				ref EmitterEnvironment environment = ref layer.EmitterEnvironment;

				// emitrate is the number of seconds between spawns. For example, with rate 0.1, a
				// stored EmitCount of 0.03 and a 0.2 s frame, prevElapsed is 0.23. Spawns then
				// happen at 0.13 and 0.03, and 0.03 is stored back.
				float emitrate = environment.EmissionRate;
				if (emitrate > 0)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[i];
						// Adding a small frame time to float.MinValue rounds back to
						// float.MinValue, so disabled emitters stay marked. A Duration of -1 means
						// no time limit.
						float elapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
						if (elapsedTime != float.MinValue && (environment.Duration == -1 || elapsedTime <= environment.Duration))
						{							
							// The emit window is a fraction of the context's LifeTime. Skipping
							// via continue also leaves EmitCount unchanged, so time outside the
							// window does not build up.
							if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
							{
								float startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
								float endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;

								if (emitterContext.ElapsedTime < startEmitTime ||
									emitterContext.ElapsedTime > endEmitTime)
								{
									continue;
								}
							}

							float prevElapsed = emitterContext.EmitCount + timeInSeconds;
							while (prevElapsed >= emitrate &&
								   layer.ParticlesCount < particleLimit)
							{
								prevElapsed -= emitrate;


								// prevElapsed is now how long ago this particle was due. It is
								// used to place the particle and, below, to age and step it.
								InitParticle(random, layer, ref emitterContext, origin, transform, dataptr + layer.ParticlesCount, prevElapsed * frameTimeRev);
								NextKeyFrame(random, layer.Emitter, layer.KeyFrames, dataptr + layer.ParticlesCount);

								// The new particle is aged by its leftover time. If that passes a
								// keyframe, it moves on to its next keyframe as a live particle
								// does, and it is not counted only when NextKeyFrame ends it.
								bool kept = ProcessLifeTime(dataptr + layer.ParticlesCount, layer.KeyFrames, prevElapsed);
								while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, dataptr + layer.ParticlesCount))
									kept = ProcessLifeTime(dataptr + layer.ParticlesCount, layer.KeyFrames, 0);
								// A particle that is not kept is never counted, so the next spawn
								// overwrites its slot.
								if (kept)
								{
									ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();

									// PrevPosition is the spawn point before the catch-up step,
									// and Position is the point after it.
									birthEmitterContext.PrevPosition = dataptr[layer.ParticlesCount].RenderPosition;

									StepParticle(layer.PhysicsEnvironment, pec, dataptr + layer.ParticlesCount, prevElapsed);

									birthEmitterContext.Position = dataptr[layer.ParticlesCount].RenderPosition;
									birthEmitterContext.Direction = dataptr[layer.ParticlesCount].Direction;
									birthEmitterContext.Color.R = dataptr[layer.ParticlesCount].ColorR;
									birthEmitterContext.Color.G = dataptr[layer.ParticlesCount].ColorG;
									birthEmitterContext.Color.B = dataptr[layer.ParticlesCount].ColorB;
									birthEmitterContext.Color.A = dataptr[layer.ParticlesCount].ColorA;
									birthEmitterContext.Size.X = dataptr[layer.ParticlesCount].RenderSizeX;
									birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
									// If the birth layer's next update uses the same frame time,
									// EmitCount plus that time equals this particle's leftover
									// age.
									birthEmitterContext.EmitCount = prevElapsed - timeInSeconds;
									birthEmitterContext.LifeTime = dataptr[layer.ParticlesCount].LifeTime;
									birthEmitterContext.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0 : float.MinValue;

									layer.ParticlesCount++;
								}
							}

							// When the particle limit stops the loop, whole missed intervals are
							// dropped. For example, 0.35 with rate 0.1 becomes 0.05, so the
							// backlog does not burst out later.
							if (prevElapsed >= emitrate)
							{
								prevElapsed %= emitrate;
							}

							emitterContext.EmitCount = prevElapsed;
						}
					}
				}
			}
		}

		/// <summary>
		/// After NextKeyFrame, KeyFrameIndex points at the target keyframe. For example, a target
		/// starting at 0.5 with LifeTime 2 keeps this true until 1 second has elapsed.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
			Vector2D.Multiply(scale, environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Color, size, rotation and frame change linearly by the deltas NextKeyFrame set for the
		/// current span.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5750856* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D accel = Vector2D.Zero;

			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				// The unit outward offset, held in tangAccel, carries RadialAccel. Its
				// perpendicular (y, -x), held in radialAccel, carries TangentialAccel.
				Vector2D.Normalize(particle->Position, out Vector2D tangAccel);
				Vector2D radialAccel = new Vector2D(tangAccel.Y, -tangAccel.X);

				tangAccel.X *= particle->RadialAccel;
				tangAccel.Y *= particle->RadialAccel;
				radialAccel.X *= particle->TangentialAccel;
				radialAccel.Y *= particle->TangentialAccel;

				accel.X = tangAccel.X + radialAccel.X;
				accel.Y = tangAccel.Y + radialAccel.Y;
			}

			accel.X += context->Gravity.X;
			accel.Y += context->Gravity.Y;

			Vector2D magneticAccel;

			// The magnetic pull grows with the distance from the particle's unblended position
			// (EmitPosition + Position) to MagneticPoint.
			magneticAccel.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			magneticAccel.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

			Vector2D.Add(accel, magneticAccel, out accel);

			Vector2D resistanceAccel;
			resistanceAccel.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			resistanceAccel.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

			Vector2D.Add(accel, resistanceAccel, out accel);

			// Velocity is updated first and the position then moves with the new velocity. Wind
			// shifts the position directly, so air resistance never reduces it.
			particle->Direction.X += accel.X * timeInSeconds;
			particle->Direction.Y += accel.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			// RenderPosition is rebuilt from the physical position on each step. The blend and
			// turbulence offsets added below never feed back into Position.
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// The weight grows with the fraction of life used. For example, ElapsedTime 1,
			// LifeTime 2 and multiplier 0.5 give 0.25.
			float blendweight = (particle->ElapsedTime / particle->LifeTime) * (float)physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendweight, out particle->RenderPosition);

			// Samples move through the map with layer time. Taking absolute values mirrors
			// negative coordinates.
			int sampleX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
			int sampleY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
			sampleX = sampleX < 0 ? -sampleX : sampleX;
			sampleY = sampleY < 0 ? -sampleY : sampleY;

			int quotientX = sampleX / physicsEnvironment.TurbulenceMapImageSize.Width;
			int quotientY = sampleY / physicsEnvironment.TurbulenceMapImageSize.Height;

			sampleX = sampleX - quotientX * physicsEnvironment.TurbulenceMapImageSize.Width;
			sampleY = sampleY - quotientY * physicsEnvironment.TurbulenceMapImageSize.Height;

			// Odd tiles are mirrored so neighbouring tiles meet seamlessly. For example, width 64
			// and x 70 give quotient 1 and remainder 6, which becomes 6 + (63 - 12) = 57.
			sampleX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (sampleX << 1)) * (quotientX & 1);
			sampleY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (sampleY << 1)) * (quotientY & 1);
			
			float fadein = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
			if (fadein > 1)
			{
				fadein = 1;
			}

			// The map is read as one byte per pixel, stored row by row, Width bytes per row.
			byte* img = (byte*)(IntPtr)physicsEnvironment.TurbulenceMapImage;

			Vector2D turbulenceSample;

			turbulenceSample.X = img[sampleX + sampleY * physicsEnvironment.TurbulenceMapImageSize.Width];
			// The Y component reads the same column from the vertically flipped row.
			turbulenceSample.Y = img[sampleX + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - sampleY) * physicsEnvironment.TurbulenceMapImageSize.Width];

			// Maps a byte to -1..1, so 0 gives -1 and 255 gives 1.
			turbulenceSample *= 2.0f / 255.0f;
			turbulenceSample -= Vector2D.One;

			Vector2D.Multiply(turbulenceSample, physicsEnvironment.TurbulenceAffectPosition * fadein, out Vector2D offsetPosition);

			Vector2D.Add(particle->RenderPosition, offsetPosition, out particle->RenderPosition);

			float turbulenceAffectSize = physicsEnvironment.TurbulenceAffectSize * fadein;
			// Only the X sample changes size, and the rendered size is clamped at zero.
			particle->RenderSizeX += turbulenceSample.X * turbulenceAffectSize;
			if (particle->RenderSizeX < 0)
			{
				particle->RenderSizeX = 0;
			}
		}

		/// <summary>
		/// Returns false at the last keyframe unless Loopback is set, there are at least two
		/// keyframes and LifeTime is positive. Looping restarts at keyframe 0 with ElapsedTime 0.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle)
		{
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
				{
					return false;
				}

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}

			ref KeyFrame2 key = ref keyframes[(particle->KeyFrameIndex)];
			// The flags of the keyframe being left choose which values animate. Values without a
			// flag get a zero delta and hold steady.
			ParticlesFlags updateFlags = key.UpdateFlags;
			particle->KeyFrameIndex++;

			float timeRev;
			float rndv;
			float v;

			ref KeyFrame2 nkey = ref keyframes[(particle->KeyFrameIndex)];
			// Each delta is the target minus the current value, divided by the time left. For
			// example, R going from 0.2 to 1.0 with the next start at 0.5 of a LifeTime of 2, from
			// 0 elapsed, gives 0.8 per second.
			timeRev = 1 / (nkey.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			if ((updateFlags & ParticlesFlags.ColorR) != 0)
			{
				rndv = 1 - random.NextFloat() * 2;
				v = nkey.Color.R;
				particle->DeltaColorR = (v + nkey.ColorVariance.R * rndv - particle->ColorR) * timeRev;
			}
			else
			{
				particle->DeltaColorR = 0;
			}

			if ((updateFlags & ParticlesFlags.ColorG) != 0)
			{
				rndv = 1 - random.NextFloat() * 2;
				v = nkey.Color.G;
				particle->DeltaColorG = (v + nkey.ColorVariance.G * rndv - particle->ColorG) * timeRev;
			}
			else
			{
				particle->DeltaColorG = 0;
			}

			if ((updateFlags & ParticlesFlags.ColorB) != 0)
			{
				rndv = 1 - random.NextFloat() * 2;
				v = nkey.Color.B;
				particle->DeltaColorB = (v + nkey.ColorVariance.B * rndv - particle->ColorB) * timeRev;
			}
			else
			{
				particle->DeltaColorB = 0;
			}

			if ((updateFlags & ParticlesFlags.ColorA) != 0)
			{
				rndv = 1 - random.NextFloat() * 2;
				v = nkey.Color.A;
				particle->DeltaColorA = (v + nkey.ColorVariance.A * rndv - particle->ColorA) * timeRev;
			}
			else
			{
				particle->DeltaColorA = 0;
			}

			if ((updateFlags & ParticlesFlags.SizeX) != 0)
			{
				rndv = 1 - random.NextFloat() * 2;
				particle->DeltaSizeX = (nkey.Size.X + nkey.SizeVariance.X * rndv - particle->SizeX) * timeRev;
			}
			else
			{
				particle->DeltaSizeX = 0;
			}

			if ((updateFlags & ParticlesFlags.Rotate) != 0)
			{
				rndv = 1 - random.NextFloat() * 2;
				particle->DeltaRotate = (nkey.Rotate + nkey.RotateVariance * rndv - particle->Rotate) * timeRev;
			}
			else
			{
				particle->DeltaRotate = 0;
			}

			// This single draw serves both branches. The Frame flag makes the frame reach its
			// target; otherwise the speed is re-rolled from the emitter.
			rndv = 1 - random.NextFloat() * 2;

			if ((updateFlags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (nkey.Frame + nkey.FrameVariance * rndv - particle->Frame) * timeRev;
			}
			else
			{
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rndv;
			}

			return true;
		}
	}
}
