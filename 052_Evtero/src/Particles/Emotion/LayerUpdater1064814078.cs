/*
 * Advances one particle layer by one frame. Particles are stored as raw structs in the layer's
 * byte buffer. Update first walks the live particles: ProcessLifeTime ages each one, and
 * StepParticle integrates it while it is still before its next keyframe; otherwise NextKeyFrame
 * moves it on. A particle whose keyframes run out in that walk is removed and hands its state to a
 * new emitter context on the death layer. Update then emits new particles for each emitter
 * context, first its pending burst and then a timed stream of one particle per EmissionRate
 * seconds. InitParticle builds each new particle and NextKeyFrame gives it its per-second deltas.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1064814078 : LayerUpdater
	{
		/// <summary>
		/// Update reinterprets ParticlesData as an array of this struct, so this size is the stride
		/// of each particle slot.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle7848008);

		/// <summary>
		/// Sets only a particle's starting state from keyframe 0 and the emitter context. The
		/// per-second deltas are left to NextKeyFrame, which both callers run right after this, so
		/// KeyFrames must hold at least one entry. delta is the fraction of the way back from
		/// Position toward PrevPosition at which the particle is placed.
		/// </summary>
		protected unsafe void InitParticle(
			XorshiftRandom random,
			Layer layer,
			ref EmitterContext emitterContext,
			in Vector2D origin,
			in Matrix2D transform,
			Particle7848008* particle,
			float delta)
		{
			Vector2D randomOffset, emitOffset;

			ref Emitter emitter = ref layer.Emitter;
			// Each s = 1 - 2r turns a draw r into a signed factor, so r = 0.25 gives 0.5. Every
			// varied property draws its own s, in this fixed order.
			float s = 1.0f - random.NextFloat() * 2.0f;

			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * s;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;

			var doffset = new Vector2D();
			// EmitPosition = Position + (PrevPosition - Position) * delta. With delta 0.25, a move
			// from (0,0) to (8,0) puts the particle at (6,0), a quarter of the way back along the
			// move.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out doffset);
			Vector2D.Multiply(in doffset, delta, out doffset);

			Vector2D.Add(in emitterContext.Position, in doffset, out particle->EmitPosition);

			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out emitOffset);
			randomOffset.X = random.NextFloat();
			// Adds uniform jitter of up to PositionVariance on each axis, then shifts by
			// EmitterPosition relative to origin, before the matrix is applied.
			emitOffset.X += (randomOffset.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			emitOffset.X += emitter.EmitterPosition.X - origin.X;

			randomOffset.Y = random.NextFloat();
			emitOffset.Y += (randomOffset.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			emitOffset.Y += emitter.EmitterPosition.Y - origin.Y;

			// Position is the transformed offset from EmitPosition, not an absolute point;
			// StepParticle keeps it that way and rebuilds RenderPosition from the two.
			particle->Position.X = transform.A * emitOffset.X + transform.B * emitOffset.Y;
			particle->Position.Y = transform.C * emitOffset.X + transform.D * emitOffset.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			s = 1.0f - random.NextFloat() * 2.0f;
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * s), out float ang_c, out float ang_s);
			// Angle and AngleVariance are in degrees. The unit direction is rotated by the same
			// matrix as the offset, then scaled by the varied speed.
			particle->Direction.X = transform.A * ang_c + transform.B * ang_s;
			particle->Direction.Y = transform.C * ang_c + transform.D * ang_s;
			
			s = 1.0f - random.NextFloat() * 2.0f;
			float speed = emitter.Speed + emitter.SpeedVariance * s;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			s = 1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * s;

			s = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * s;

			// The inherited emitter velocity is added after the speed scaling and is not passed
			// through the matrix.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			s = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorR = layer.KeyFrames[0].Color.R;
			// Blends keyframe 0 toward the emitter context by ColorInheritance, then adds
			// variance. Keyframe R 1.0, context R 0.2 and inheritance 0.5 give 0.6 before
			// variance.
			particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * s;

			s = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * s;

			s = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * s;

			s = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * s;

			s = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * s;
			// RenderSize starts equal to Size; StepParticle rebuilds it from Size each step before
			// adding turbulence.
			particle->RenderSizeX = particle->SizeX;

			s = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeY = layer.KeyFrames[0].Size.Y;
			particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
			particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * s;
			particle->RenderSizeY = particle->SizeY;

			s = 1.0f - random.NextFloat() * 2.0f;
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * s;

			s = 1.0f - random.NextFloat() * 2.0f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * s;

			s = 1.0f - random.NextFloat() * 2.0f;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * s;
		}

		public override unsafe void Update(
            Layer layer,
			XorshiftRandom random, 
            in Vector2D origin,
            in Matrix2D transform,
			in Vector2D scale, 
			float frameTime)
		{
			// frameTime is scaled by 0.001 into the per-step time used everywhere below, and
			// invFrameTimeMs is its reciprocal. frameTime 16 gives 0.016 and 62.5.
			float invFrameTime = frameTime * 0.001f;
			float invFrameTimeMs = 1.0f / invFrameTime;
			layer.ElapsedTime += invFrameTime;

			// Pins the byte buffer so it can be read as particle structs. ParticlesCount and
			// Capacity bound the slots that are used.
			fixed (byte* ptr = layer.ParticlesData)
			{
				Particle7848008* particles = (Particle7848008*)ptr;
				Layer deathLayer = layer.DeathLayer;

				// Gravity and wind are scaled by scale once per Update into this context and
				// shared by every StepParticle call in this call.
				PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
				physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;

				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

				for (int u = 0; u < layer.ParticlesCount; u++)
				{
					// ProcessLifeTime adds this frame's time and is true while the particle is
					// still before the keyframe it is heading to.
					if (ProcessLifeTime(&particles[u], layer.KeyFrames, invFrameTime))
					{
						StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[u], invFrameTime);
					}
					else
					{
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[u]))
						{
							// The dying particle's render position, velocity, color, render size
							// and lifetime seed a new context on the death layer. LifeTime later
							// sets that context's emission window.
							ref EmitterContext emitter = ref deathLayer.AddEmitter();
							emitter.Position = particles[u].RenderPosition;
							emitter.PrevPosition = emitter.Position;
							emitter.Direction = particles[u].Direction;
							emitter.Color.R = particles[u].ColorR;
							emitter.Color.G = particles[u].ColorG;
							emitter.Color.B = particles[u].ColorB;
							emitter.Color.A = particles[u].ColorA;
							emitter.Size.X = particles[u].RenderSizeX;
							emitter.Size.Y = particles[u].RenderSizeY;
							emitter.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
							emitter.EmitCount = 0;
							emitter.LifeTime = particles[u].LifeTime;
							// A failed roll sets float.MinValue, which keeps the context out of
							// timed emission. Its EmitParticleCount burst is still emitted,
							// because the burst loop checks only the count.
							emitter.ElapsedTime = (random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability) ? 0 : float.MinValue;

							// Removes by swapping the last particle into slot u. The moved
							// particle has not been processed this frame yet, so u-- makes the
							// loop handle it next.
							layer.ParticlesCount--;
							particles[u] = particles[layer.ParticlesCount];
						}
						else
						{
							// Undoes this frame's aging so that the retry of the same slot adds it
							// back exactly once. After a loopback this leaves the age at 0 once
							// the retry re-adds the time.
							particles[u].ElapsedTime -= invFrameTime;
						}

						// Revisits slot u, either for the particle swapped in or for the same
						// particle on its new keyframe. A particle can therefore pass several
						// keyframes in one frame.
						u--;
					}
				}

				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// The cast turns a negative ParticleLimit into a huge value, which is then clamped
				// to Capacity; -1 becomes 4294967295 and ends up equal to Capacity.
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

				if (particleLimit > layer.Capacity)
				{
					particleLimit = layer.Capacity;
				}

				for (int i = 0; i < layer.EmittersCount; i++)
				{
                    ref EmitterContext emitter = ref emitterContexts[i];

					// Burst particles start at the context's current position (delta 0) and are
					// not aged. A burst cut short by the limit keeps its remaining count for later
					// frames.
					while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						InitParticle(
							random,
							layer,
							ref emitter,
							in origin,
							in transform,
							&particles[layer.ParticlesCount],
							0);

						// Sets the new particle's deltas toward keyframe 1 and its frame speed.
						// The result is ignored, so a burst particle is kept even when
						// NextKeyFrame returns false.
						NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
						layer.ParticlesCount++;
						emitter.EmitParticleCount--;
					}
				}

				ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
				float emitRate = environment.EmissionRate;

				// EmissionRate is used as seconds between particles, not particles per second; 0
				// or less turns timed emission off.
				if (emitRate > 0.0f)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext emitter = ref emitterContexts[i];
						// timesUp is the context's age after this frame. Duration -1 means
						// emission never ends; otherwise emission stops once the age passes
						// Duration.
						float timesUp = emitter.ElapsedTime += invFrameTime;
						// A context that failed its probability roll never emits over time.
						if (timesUp < 0) continue;

						if (environment.Duration == -1 || timesUp <= environment.Duration)
						{
							// The window is a share of the context's LifeTime. With LifeTime 2,
							// start 0.25 and end 0.5, it emits only between ages 0.5 and 1.0, and
							// EmitCount keeps its leftover while skipped.
							if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
							{
								float startEmitTime = environment.StartEmitTimePercent * emitter.LifeTime;
								float endEmitTime = environment.EndEmitTimePercent * emitter.LifeTime;

								if (emitter.ElapsedTime < startEmitTime || emitter.ElapsedTime > endEmitTime)
								{
									continue;
								}
							}

							// near is the time banked since the last particle. With EmitCount
							// 0.002, frame 0.016 and rate 0.005, near 0.018 emits three particles,
							// leaving 0.013, 0.008 and 0.003 in turn.
							float near = emitter.EmitCount + invFrameTime;

							while (near >= emitRate && layer.ParticlesCount < particleLimit)
							{
								near -= emitRate;
								// Leftover time as a fraction of the frame: 0.013 / 0.016 gives
								// 0.8125, so the first, oldest particle sits furthest back toward
								// PrevPosition.
								float farr = near * invFrameTimeMs;

								InitParticle(
									random,
									layer,
									ref emitter,
									in origin,
									in transform,
									&particles[layer.ParticlesCount],
									farr);

								NextKeyFrame(
									random,
									in layer.Emitter,
									layer.KeyFrames,
									&particles[layer.ParticlesCount]);

								// The new particle is aged by its leftover time. If that passes a
								// keyframe, it moves on to its next keyframe as a live particle
								// does, and it is not counted only when NextKeyFrame ends it.
								bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, near);
								while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
									kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
								if (kept)
								{
									StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], near);
									layer.ParticlesCount++;
								}
							}

							// Only true when the particle limit stopped the loop; whole intervals
							// that could not emit are dropped. Near 0.012 at rate 0.005 keeps
							// 0.002.
							if (near >= emitRate)
							{
								near %= emitRate;
							}

							emitter.EmitCount = near;
						}
					}
				}
			}
		}

		/// <summary>
		/// NextKeyFrame has already moved KeyFrameIndex to the keyframe being approached. With
		/// LifeTime 2 and its StartTimePercent 0.5, this is true until the age reaches 1.0.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			float lt = keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
			return particle->ElapsedTime < lt;
		}

		protected unsafe void TransformPhysicsParameters(
            in PhysicsEnvironment environment,
			in Vector2D scale,
			PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Interpolates the keyframed values, integrates velocity and offset, then derives the
		/// drawn position and size. Only RenderPosition and RenderSize get the blend and
		/// turbulence, so these never feed back into the physics.
		/// </summary>
		protected unsafe void StepParticle(
			in PhysicsEnvironment physicsEnvironment, 
			PhysicsEnvironmentContext* context,
			Particle7848008* particle,
			float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			// RenderSize is reset from Size here, so the turbulence added below does not build up
			// from step to step.
			particle->RenderSizeX = particle->SizeX;
			particle->SizeY += particle->DeltaSizeY * timeInSeconds;
			particle->RenderSizeY = particle->SizeY;
			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D accel = Vector2D.Zero;
			// Radial and tangential acceleration act along the unit offset from EmitPosition and
			// its perpendicular. They are skipped at a zero offset, which has no direction to
			// normalize.
			if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
			{
				Vector2D.Normalize(in particle->Position, out Vector2D r);
				var t = new Vector2D(r.Y, -r.X);
				r.X *= particle->RadialAccel;
				r.Y *= particle->RadialAccel;
				t.X *= particle->TangentialAccel;
				t.Y *= particle->TangentialAccel;
				accel.X = r.X + t.X;
				accel.Y = r.Y + t.Y;
			}

			accel.X += context->Gravity.X;
			accel.Y += context->Gravity.Y;

			var magnetic = new Vector2D();
			// Magnetic pull is proportional to the distance from the unblended absolute position
			// to MagneticPoint.
			magnetic.X = physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X;
			magnetic.X *= physicsEnvironment.MagneticForce;
			magnetic.Y = physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y;
			magnetic.Y *= physicsEnvironment.MagneticForce;
			Vector2D.Add(in accel, in magnetic, out accel);

			var drag = new Vector2D();
			drag.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			drag.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(in accel, in drag, out accel);

			// Velocity is updated before position, so the new position uses this step's velocity.
			// Wind is then added straight to the offset, not to the velocity.
			particle->Direction.X += accel.X * timeInSeconds;
			particle->Direction.Y += accel.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// Blend grows with age: age 1, LifeTime 2 and multiplier 0.5 give 0.25 toward
			// BlendPosition.
			float blend = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

			Vector2D.Mix(
				in particle->RenderPosition,
				in physicsEnvironment.BlendPosition,
				blend,
				out particle->RenderPosition);

			// The sample point drifts with the layer's total elapsed time. It is truncated to int,
			// and the sign is dropped next.
			int xIndex = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
			int yIndex = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

			xIndex = (xIndex < 0) ? -xIndex : xIndex;
			yIndex = (yIndex < 0) ? -yIndex : yIndex;

			int wIndex = xIndex / physicsEnvironment.TurbulenceMapImageSize.Width;
			int hIndex = yIndex / physicsEnvironment.TurbulenceMapImageSize.Height;

			xIndex -= wIndex * physicsEnvironment.TurbulenceMapImageSize.Width;
			yIndex -= hIndex * physicsEnvironment.TurbulenceMapImageSize.Height;

			// Tiles the map in mirrored copies. With Width 64, x = 70 gives copy 1 and remainder
			// 6, and an odd copy is flipped to 63 - 6 = 57, so neighbouring copies meet without a
			// seam.
			xIndex += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (xIndex << 1)) * (wIndex & 1);
			yIndex += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (yIndex << 1)) * (hIndex & 1);
			
			// Turbulence ramps in linearly over TurbulenceFadeInTime seconds of the particle's age
			// and then stays at full strength.
			float fadeIn = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
			fadeIn = (fadeIn > 1.0f) ? 1.0f : fadeIn;

			byte* map = (byte*)physicsEnvironment.TurbulenceMapImage.ToPointer();
			
			var turbulence = new Vector2D();
			// The map holds one byte per pixel. X reads the sample's row and Y reads the
			// vertically mirrored row, so the two axes get different values from one map.
			turbulence.X = map[xIndex + yIndex * physicsEnvironment.TurbulenceMapImageSize.Width];
			turbulence.Y = map[xIndex + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - yIndex) * physicsEnvironment.TurbulenceMapImageSize.Width];
			
			// Maps each byte to [-1, 1]: 0 gives -1 and 255 gives 1.
			Vector2D.Multiply(in turbulence, 2.0f / 255.0f, out turbulence);
			Vector2D.Subtract(in turbulence, 1.0f, out turbulence);
			Vector2D.Multiply(in turbulence, physicsEnvironment.TurbulenceAffectPosition * fadeIn, out var turbulenceOffset);
			Vector2D.Add(in particle->RenderPosition, in turbulenceOffset, out particle->RenderPosition);
			
			float sizeTurbulence = physicsEnvironment.TurbulenceAffectSize * fadeIn;
			particle->RenderSizeX += turbulence.X * sizeTurbulence;
			// Turbulence may shrink the drawn size but never below zero.
			particle->RenderSizeX = (particle->RenderSizeX < 0.0f) ? 0.0f : particle->RenderSizeX;

			particle->RenderSizeY += turbulence.Y * sizeTurbulence;
			particle->RenderSizeY = (particle->RenderSizeY < 0.0f) ? 0.0f : particle->RenderSizeY;
		}

		/// <summary>
		/// Moves the particle on to its next keyframe. Deltas are set so that each flagged value
		/// reaches the target keyframe, plus its variance, just as the age reaches that keyframe's
		/// start.
		/// </summary>
		protected unsafe bool NextKeyFrame(
			XorshiftRandom random, 
			in Emitter emitter,
			KeyFrame2[] keyframes, 
			Particle7848008* particle)
		{
			// At the last keyframe the particle either dies (false) or restarts at keyframe 0 with
			// its age reset when Loopback is set. A particle with no lifetime dies even with
			// Loopback.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				// A single keyframe has no keyframe 1 to head to, so looping needs at least two.
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
				{
					return false;
				}

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0f;
			}

			ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
			// Flags come from the keyframe being left, so that keyframe decides which values
			// animate over the coming span; unflagged values get a zero delta and hold.
			ParticlesFlags flags = keyFrame.UpdateFlags;
			particle->KeyFrameIndex++;
			ref KeyFrame2 keyFrame2 = ref keyframes[particle->KeyFrameIndex];
			// invDuration is one over the seconds left until the target keyframe starts. With
			// LifeTime 2, target 0.5, age 0.2 and R going from 0.2 to 1.0, it is 1.25, and the
			// delta is 1.0 per second.
			float invDuration = 1.0f / (keyFrame2.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			float variance;

			// Each flagged property draws one random value, so the random sequence consumed
			// depends on the flags.
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				float target = keyFrame2.Color.R;
				particle->DeltaColorR = (target + keyFrame2.ColorVariance.R * variance - particle->ColorR) * invDuration;
			}
			else
			{
				particle->DeltaColorR = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				float target = keyFrame2.Color.G;
				particle->DeltaColorG = ((target + keyFrame2.ColorVariance.G * variance) - particle->ColorG) * invDuration;
			}
			else
			{
				particle->DeltaColorG = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				float target = keyFrame2.Color.B;
				particle->DeltaColorB = (target + keyFrame2.ColorVariance.B * variance - particle->ColorB) * invDuration;
			}
			else
			{
				particle->DeltaColorB = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				float target = keyFrame2.Color.A;
				particle->DeltaColorA = (target + keyFrame2.ColorVariance.A * variance - particle->ColorA) * invDuration;
			}
			else
			{
				particle->DeltaColorA = 0.0f;
			}

			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = (keyFrame2.Size.X + keyFrame2.SizeVariance.X * variance - particle->SizeX) * invDuration;
			}
			else
			{
				particle->DeltaSizeX = 0.0f;
			}

			if ((flags & ParticlesFlags.SizeY) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeY = (keyFrame2.Size.Y + keyFrame2.SizeVariance.Y * variance - particle->SizeY) * invDuration;
			}
			else
			{
				particle->DeltaSizeY = 0.0f;
			}

			if ((flags & ParticlesFlags.Rotate) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaRotate = (keyFrame2.Rotate + keyFrame2.RotateVariance * variance - particle->Rotate) * invDuration;
			}
			else
			{
				particle->DeltaRotate = 0.0f;
			}

			// This draw happens whether or not Frame is flagged. It either varies the target frame
			// or re-rolls the emitter's FrameSpeed.
			variance = 1.0f - random.NextFloat() * 2.0f;

			if ((flags & ParticlesFlags.Frame) != 0)
			{
				// When flagged, FrameSpeed becomes the rate that reaches the target frame at the
				// target keyframe's start, since StepParticle advances Frame by FrameSpeed.
				particle->FrameSpeed = (keyFrame2.Frame + keyFrame2.FrameVariance * variance - particle->Frame) * invDuration;
			}
			else
			{
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
			}

			return true;
		}
	}
}
