/*
 * Advances and spawns one layer's particles, which are stored as packed Particle7585864 records
 * inside the layer's byte buffer. Each frame, Update ages every live particle through
 * ProcessLifeTime. Particles still short of their next keyframe are moved by StepParticle; the
 * others go to NextKeyFrame, which either retargets them or ends them, and an ended particle's
 * slot is filled by the last live particle. Update then emits burst particles and rate-based
 * particles for each emitter context, building each one with InitParticle and at once giving it
 * keyframe deltas through NextKeyFrame. NextKeyFrame writes the per-second color, size and frame
 * deltas, and StepParticle consumes them. Gravity and wind are scaled once per frame into a
 * stack-allocated context that every StepParticle call in that frame shares.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1064551932 : LayerUpdater
	{
		/// <summary>
		/// Reports the byte size of one record, which is the stride Update relies on when it
		/// reinterprets ParticlesData as Particle7585864 records.
		/// </summary>
		public unsafe override int ParticleSize => sizeof(Particle7585864);

		/// <summary>
		/// Fills a newly claimed slot from the emitter settings and keyframe 0. delta is the
		/// fraction of the frame still ahead of the particle and places it between the emitter's
		/// previous and current positions: 0 gives Position and 1 gives PrevPosition. Each
		/// randomness = 1 - 2*NextFloat maps a draw of 0 to +1 and a draw of 1 to -1, so every
		/// variance spreads both ways around its base value.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer,
			ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform,
			Particle7585864* particle, float delta)
		{
			ref Emitter emitter = ref layer.Emitter;
			float randomness;
			Vector2D temp;

			//lifetime
			randomness = 1.0f - random.NextFloat() * 2.0f;
			(*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomness;
			(*particle).KeyFrameIndex = 0;
			(*particle).ElapsedTime = 0.0f;

			// Interpolate the emit position between the previous and the current emitter position
			Vector2D offset = default;
			// Example: Position (10,0), PrevPosition (0,0) and delta 0.25 give offset (-2.5,0) and
			// EmitPosition (7.5,0), a quarter of the way back along the emitter's path.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position,
				out offset);
			Vector2D.Multiply(in offset, delta, out offset);
			Vector2D.Add(in emitterContext.Position, in offset, out (*particle).EmitPosition);

			// Convert the generated position into the coordinate system
			// and add the settings - saves one step later
			Vector2D position;
			// Position is kept relative to EmitPosition. The emitter-function point, its jitter
			// and the emitter offset from origin are combined before the 2x2 transform, so a
			// single matrix multiply covers all of them.
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);

			temp.X = random.NextFloat();
			position.X +=
				(temp.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			position.X += emitter.EmitterPosition.X - origin.X;
			temp.Y = random.NextFloat();
			position.Y +=
				(temp.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			position.Y += emitter.EmitterPosition.Y - origin.Y;

			(*particle).Position.X = transform.A * position.X + transform.B * position.Y;
			(*particle).Position.Y = transform.C * position.X + transform.D * position.Y;

			(*particle).RenderPosition.X = (*particle).EmitPosition.X
				+ (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y
				+ (*particle).Position.Y;

			//direction
			randomness = 1.0f - random.NextFloat() * 2.0f;
			// The angle is converted to radians before CosSin, and the resulting unit direction
			// goes through the same transform as the position.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle
				+ emitter.AngleVariance * randomness), out float x, out float y);

			// Convert the created direction into the coordinate system
			// and add the settings
			(*particle).Direction.X = transform.A * x + transform.B * y;
			(*particle).Direction.Y = transform.C * x + transform.D * y;

			//speed
			randomness = 1.0f - random.NextFloat() * 2.0f;
			// From here on Direction holds the velocity: the unit vector scaled by the randomized
			// speed, plus a share of the emitter's own motion added below.
			float speed = emitter.Speed
				+ emitter.SpeedVariance * randomness;

			(*particle).Direction.X *= speed;
			(*particle).Direction.Y *= speed;

			//radial
			randomness = 1.0f - random.NextFloat() * 2.0f;
			(*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance
				* randomness;

			//tangential
			randomness = 1.0f - random.NextFloat() * 2.0f;
			(*particle).TangentialAccel = emitter.TangentialAccel
				+ emitter.TangentialAccelVariance * randomness;

			//speed inheritance
			(*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			(*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			//color
			randomness = 1.0f - random.NextFloat() * 2.0f;
			(*particle).ColorR = layer.KeyFrames[0].Color.R;
			(*particle).ColorR = (*particle).ColorR
				* (1.0f - emitter.ColorInheritance)
				+ emitterContext.Color.R * emitter.ColorInheritance;
			(*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * randomness;

			// Each channel starts from keyframe 0 blended with the emitter context's color.
			// Example: with ColorInheritance 0.25, keyframe R 1.0 and context R 0.2, R becomes
			// 0.75 + 0.05 = 0.8 before its variance is added. G, B and A repeat this, each with
			// its own draw.
			randomness = 1.0f - random.NextFloat() * 2.0f;
			(*particle).ColorG = layer.KeyFrames[0].Color.G;
			(*particle).ColorG = (*particle).ColorG
				* (1.0f - emitter.ColorInheritance)
				+ emitterContext.Color.G * emitter.ColorInheritance;
			(*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * randomness;

			randomness = 1.0f - random.NextFloat() * 2.0f;
			(*particle).ColorB = layer.KeyFrames[0].Color.B;
			(*particle).ColorB = (*particle).ColorB
				* (1.0f - emitter.ColorInheritance)
				+ emitterContext.Color.B * emitter.ColorInheritance;
			(*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * randomness;

			randomness = 1.0f - random.NextFloat() * 2.0f;
			(*particle).ColorA = layer.KeyFrames[0].Color.A;
			(*particle).ColorA = (*particle).ColorA
				* (1.0f - emitter.ColorInheritance)
				+ emitterContext.Color.A * emitter.ColorInheritance;
			(*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * randomness;

			//size
			randomness = 1.0f - random.NextFloat() * 2.0f;
			(*particle).SizeX = layer.KeyFrames[0].Size.X;
			(*particle).SizeX = (*particle).SizeX
				* (1.0f - emitter.SizeInheritance)
				+ emitterContext.Size.X * emitter.SizeInheritance;
			(*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * randomness;
			(*particle).RenderSizeX = (*particle).SizeX;

			// Size uses the same inheritance blend. RenderSizeX/Y start equal to SizeX/Y, and
			// StepParticle rebuilds them from those values each step, so turbulence never
			// accumulates into the stored size.
			randomness = 1.0f - random.NextFloat() * 2.0f;
			(*particle).SizeY = layer.KeyFrames[0].Size.Y;
			(*particle).SizeY = (*particle).SizeY
				* (1.0f - emitter.SizeInheritance)
				+ emitterContext.Size.Y * emitter.SizeInheritance;
			(*particle).SizeY += layer.KeyFrames[0].SizeVariance.Y * randomness;
			(*particle).RenderSizeY = (*particle).SizeY;

			//frame
			randomness = 1.0f - random.NextFloat() * 2.0f;
			(*particle).Frame
				= layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomness;

			// This FrameSpeed is provisional. NextKeyFrame, which Update calls right after
			// InitParticle, overwrites it either with a speed aimed at the next keyframe's frame
			// or with a fresh roll of these same emitter values.
			randomness = 1.0f - random.NextFloat() * 2.0f;
			(*particle).FrameSpeed = emitter.FrameSpeed
				+ emitter.FrameSpeedVariance * randomness;
		}

		/// <summary>
		/// Runs one frame for the layer in three passes: age and move existing particles, emit
		/// pending bursts, then emit by rate. New particles are written after the surviving ones,
		/// so the first pass never touches them.
		/// </summary>
		public unsafe override void Update(Layer layer, XorshiftRandom random,
			in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime is in milliseconds, while all particle timing is in seconds, so 16 ms
			// becomes 0.016. invDeltaTime later turns a leftover time into a fraction of this
			// frame.
			float deltaTime = frameTime * 0.001f;
			float invDeltaTime = 1.0f / deltaTime;

			layer.ElapsedTime += deltaTime;

			// The buffer stays pinned for the whole update so that the particle pointer remains
			// valid. Particle i sits at byte offset i * ParticleSize.
			fixed (byte* particlesPtr = layer.ParticlesData)
			{
				Particle7585864* particles = (Particle7585864*)particlesPtr;

				// Built once per frame so that every StepParticle call shares the scaled gravity
				// and wind and the same layer time for turbulence scrolling.
				PhysicsEnvironmentContext* physicsEnvironmentContext
					= stackalloc PhysicsEnvironmentContext[1];
				physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale,
					physicsEnvironmentContext);

				for (int particleIndex = 0;
					particleIndex < layer.ParticlesCount;
					particleIndex++)
				{
					// ProcessLifeTime adds deltaTime and reports whether the particle is still
					// short of its target keyframe; only in that case is it moved by physics for
					// the full frame.
					if (ProcessLifeTime(particles + particleIndex, layer.KeyFrames, deltaTime))
					{
						StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext,
							particles + particleIndex, deltaTime);
					}
					else
					{
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames,
							particles + particleIndex))
						{
							// NextKeyFrame ended this particle. The last live particle is copied
							// into its slot and the count drops, so particle order is not kept.
							// The copied particle has not been processed yet this frame, so
							// revisiting the slot handles it exactly once.
							layer.ParticlesCount--;
							particles[particleIndex] = particles[layer.ParticlesCount];
						}
						else
						{
							// The particle was retargeted. Its ElapsedTime is rolled back because
							// the repeated ProcessLifeTime call adds deltaTime again. This lets a
							// particle that passed several keyframes in one frame step through
							// each of them in turn.
							particles[particleIndex].ElapsedTime -= deltaTime;
						}

						// Decrementing the index makes the for loop revisit the same slot on its
						// next iteration.
						particleIndex--;
						continue;
					}
				}

				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// A negative ParticleLimit wraps to a large unsigned value and is then clamped to
				// Capacity, so both emit loops stop at Capacity particles.
				uint emitParticleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

				if (emitParticleLimit > layer.Capacity)
				{
					emitParticleLimit = layer.Capacity;
				}

				for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
				{
					ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];

					// Burst particles are placed at the emitter's current position (delta 0) and
					// get keyframe deltas, but they are not aged or stepped until the next frame.
					// Any counts left when the limit is reached stay in EmitParticleCount for
					// later frames.
					while (emitterContext.EmitParticleCount > 0
						&& layer.ParticlesCount < emitParticleLimit)
					{
						InitParticle(random, layer, ref emitterContext, origin,
							transform, particles + layer.ParticlesCount, 0.0f);
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames,
							particles + layer.ParticlesCount);
						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}

				ref EmitterEnvironment emitterEnv = ref layer.EmitterEnvironment;
				// EmissionRate is used as the number of seconds between two emitted particles, not
				// as a count per second. A value of zero or less turns rate emission off.
				float emitInterval = emitterEnv.EmissionRate;

				if (emitInterval > 0.0f)
				{
					for (int emitterIndex = 0; emitterIndex < layer.EmittersCount;
						emitterIndex++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];
						float elapsedTime
							= emitterContext.ElapsedTime += deltaTime;
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0) continue;

						// A Duration of -1 means the context keeps emitting for as long as it
						// lives; otherwise it stops once its elapsed time passes Duration.
						if (emitterEnv.Duration == -1.0f
							|| elapsedTime <= emitterEnv.Duration)
						{
							// The emission window is a fraction of the context's LifeTime, and the
							// default 0..1 skips the check. Example: LifeTime 4 with a window of
							// 0.25..0.5 emits only between 1 and 2 seconds. Skipping here also
							// leaves EmitCount unchanged.
							if (emitterEnv.StartEmitTimePercent != 0.0f
								|| emitterEnv.EndEmitTimePercent != 1.0f)
							{
								float startEmitTime = emitterEnv.StartEmitTimePercent
									* emitterContext.LifeTime;
								float endEmitTime = emitterEnv.EndEmitTimePercent
									* emitterContext.LifeTime;

								if (emitterContext.ElapsedTime < startEmitTime
									|| emitterContext.ElapsedTime > endEmitTime)
								{
									continue;
								}
							}

							// EmitCount carries unused time over from earlier frames. Example:
							// interval 0.005, carry 0.002 and deltaTime 0.016 give 0.018. The loop
							// then spawns at leftovers 0.013, 0.008 and 0.003, with delta
							// fractions 0.8125, 0.5 and 0.1875, and carries 0.003 into the next
							// frame.
							float leftDeltaTime
								= emitterContext.EmitCount + deltaTime;

							while (leftDeltaTime >= emitInterval
								&& layer.ParticlesCount < emitParticleLimit)
							{
								leftDeltaTime -= emitInterval;

								// Particles spawned earlier in the frame have more leftover time,
								// so they are placed nearer the previous emitter position and aged
								// more. This spreads a fast-moving emitter's output along its
								// path.
								InitParticle(random, layer, ref emitterContext, origin,
									transform, particles + layer.ParticlesCount,
									leftDeltaTime * invDeltaTime);
								NextKeyFrame(random, layer.Emitter, layer.KeyFrames,
									particles + layer.ParticlesCount);

								// The new particle is aged by its leftover time. If that passes a
								// keyframe, it moves on to its next keyframe as a live particle
								// does, and it is not counted only when NextKeyFrame ends it.
								bool kept = ProcessLifeTime(layer.ParticlesCount + particles, layer.KeyFrames, leftDeltaTime);
								while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
									kept = ProcessLifeTime(layer.ParticlesCount + particles, layer.KeyFrames, 0);
								if (kept)
								{
									StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext,
										layer.ParticlesCount + particles, leftDeltaTime);
									layer.ParticlesCount++;
								}
							}

							// Reached only when the particle limit stopped the loop. The backlog
							// is cut to less than one interval, so a full layer does not release a
							// burst once room frees up.
							if (leftDeltaTime >= emitInterval)
							{
								leftDeltaTime %= emitInterval;
							}

							emitterContext.EmitCount = leftDeltaTime;
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the time, then compares it with the start time of the keyframe at KeyFrameIndex,
		/// which after NextKeyFrame is the keyframe the particle is heading toward. Example:
		/// LifeTime 2 and StartTimePercent 0.5 keep returning true until 1 second has elapsed.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle7585864* particle,
			KeyFrame2[] keyFrames, float timeInSeconds)
		{
			(*particle).ElapsedTime += timeInSeconds;

			return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent
				* (*particle).LifeTime;
		}

		/// <summary>
		/// Scales gravity and wind by the layer's scale once per frame, so StepParticle reads them
		/// from the context instead of from the raw environment.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment,
			in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
			Vector2D.Multiply(scale, environment.Wind, out context->Wind);
		}

		// Step particle by taking account of their life time
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
			PhysicsEnvironmentContext* context, Particle7585864* particle, float timeInSeconds)
		{
			(*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
			(*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
			(*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
			(*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
			(*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
			(*particle).RenderSizeX = (*particle).SizeX;
			(*particle).SizeY += (*particle).DeltaSizeY * timeInSeconds;
			(*particle).RenderSizeY = (*particle).SizeY;
			(*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

			// force accumulates acceleration from the radial and tangential terms, gravity, the
			// magnetic pull and drag, and is then integrated into Direction, which holds the
			// velocity.
			Vector2D force = Vector2D.Zero;
			Vector2D temp;

			// Radial and tangential forces need a direction away from the emit point. A particle
			// sitting exactly on that point has none, so only the other forces apply to it.
			if ((*particle).Position.X != 0.0f || (*particle).Position.Y != 0.0f)
			{
				Vector2D radialDirection = default;
				Vector2D.Normalize((*particle).Position, out radialDirection);
				// (y, -x) is the radial direction turned a quarter turn, so TangentialAccel swirls
				// the particle around its emit point.
				Vector2D tangentialDirection = new Vector2D(radialDirection.Y, -radialDirection.X);

				radialDirection.X *= (*particle).RadialAccel;
				radialDirection.Y *= (*particle).RadialAccel;
				tangentialDirection.X *= (*particle).TangentialAccel;
				tangentialDirection.Y *= (*particle).TangentialAccel;

				force.X = radialDirection.X + tangentialDirection.X;
				force.Y = radialDirection.Y + tangentialDirection.Y;
			}

			force.X += context->Gravity.X;
			force.Y += context->Gravity.Y;
			// The pull grows with the distance from the particle's unblended position to
			// MagneticPoint, like a spring whose strength is MagneticForce.
			temp.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X
				- (*particle).Position.X) * physicsEnvironment.MagneticForce;
			temp.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y
				- (*particle).Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(force, temp, out force);

			// Drag opposes the velocity in proportion to it. Velocity is updated before position,
			// so the position step uses the new velocity. Wind then moves the position directly
			// and is not slowed by drag.
			temp.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
			temp.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(force, temp, out force);

			(*particle).Direction.X += (float)force.X * timeInSeconds;
			(*particle).Direction.Y += (float)force.Y * timeInSeconds;

			(*particle).Position.X += (*particle).Direction.X * timeInSeconds;
			(*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
			(*particle).Position.X += context->Wind.X * timeInSeconds;
			(*particle).Position.Y += context->Wind.Y * timeInSeconds;

			(*particle).RenderPosition.X = (*particle).EmitPosition.X
				+ (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y
				+ (*particle).Position.Y;

			// RenderPosition is rebuilt from EmitPosition and Position on every step, so the blend
			// and turbulence below shift only what is drawn and never feed back into the
			// simulation. The blend grows with age: an elapsed time of 1 out of a lifetime of 4,
			// with multiplier 2, gives 0.5.
			float blendFactor = (*particle).ElapsedTime / (*particle).LifeTime
				* physicsEnvironment.BlendAlphaMultiplier;

			Vector2D.Mix((*particle).RenderPosition,
				physicsEnvironment.BlendPosition, blendFactor,
				out (*particle).RenderPosition);

			// The sample point scrolls across the turbulence map with layer time and is truncated
			// to whole pixels. Negative coordinates are then mirrored to positive ones.
			int x = (int)((*particle).RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
			int y = (int)((*particle).RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

			x = x < 0 ? -x : x;
			y = y < 0 ? -y : y;

			int tileX = x / physicsEnvironment.TurbulenceMapImageSize.Width;
			int tileY = y / physicsEnvironment.TurbulenceMapImageSize.Height;

			int turbulenceImageX = x - tileX * physicsEnvironment.TurbulenceMapImageSize.Width;
			int turbulenceImageY = y - tileY * physicsEnvironment.TurbulenceMapImageSize.Height;

			// Odd tiles are flipped, so the map repeats mirrored without seams. Example: width 64
			// and x 70 give tile 1 and local 6, which becomes 6 + (63 - 12) = 57, the mirror of 6.
			turbulenceImageX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1
				- (turbulenceImageX << 1)) * (tileX & 1);
			turbulenceImageY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1
				- (turbulenceImageY << 1)) * (tileY & 1);

			// Turbulence fades in over TurbulenceFadeInTime seconds of the particle's age and then
			// stays at full strength.
			float turbulenceFactor
				= (*particle).ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

			if (turbulenceFactor > 1.0f)
			{
				turbulenceFactor = 1.0f;
			}

			byte* turbulencePtr = (byte*)(void*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
			Vector2D turbulence;
			// The map holds one byte per pixel. X reads pixel (imageX, imageY), and Y reads the
			// same column in the vertically flipped row, so one map supplies two different values.
			turbulence.X = (turbulencePtr + turbulenceImageX)[turbulenceImageY
				* physicsEnvironment.TurbulenceMapImageSize.Width];
			turbulence.Y = (turbulencePtr + turbulenceImageX)[
				(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - turbulenceImageY)
				* physicsEnvironment.TurbulenceMapImageSize.Width];
			// Maps a byte from 0..255 to -1..1: 0 becomes -1 and 255 becomes 1.
			Vector2D.Multiply(turbulence, 1.0f / 255.0f * 2.0f, out turbulence);
			Vector2D.Subtract(turbulence, 1.0f, out turbulence);

			Vector2D turbulenceOffset = default;
			Vector2D.Multiply(turbulence, physicsEnvironment.TurbulenceAffectPosition
				* turbulenceFactor, out turbulenceOffset);
			Vector2D.Add((*particle).RenderPosition, turbulenceOffset,
				out (*particle).RenderPosition);

			// Size turbulence changes only RenderSizeX/Y, which are clamped at zero because the
			// offset can be negative.
			float turbulenceSize = physicsEnvironment.TurbulenceAffectSize * turbulenceFactor;

			(*particle).RenderSizeX += turbulence.X * turbulenceSize;

			if ((*particle).RenderSizeX < 0.0f)
			{
				(*particle).RenderSizeX = 0.0f;
			}

			(*particle).RenderSizeY += turbulence.Y * turbulenceSize;

			if ((*particle).RenderSizeY < 0.0f)
			{
				(*particle).RenderSizeY = 0.0f;
			}
		}

		/// <summary>
		/// Moves a particle onto its next keyframe and sets per-second deltas so that each flagged
		/// channel reaches that keyframe's value exactly at its start time. Returns false when the
		/// particle is on its last keyframe and cannot loop, which Update treats as the end of its
		/// life.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter,
			KeyFrame2[] keyframes, Particle7585864* particle)
		{
			if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
			{
				// Looping needs Loopback, at least two keyframes and a positive LifeTime. It
				// restarts the particle's time at zero, which drops any overshoot.
				if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0.0f)
				{
					return false;
				}

				// Loop!
				(*particle).KeyFrameIndex = 0;
				(*particle).ElapsedTime = 0.0f;
			}

			ref KeyFrame2 current = ref keyframes[(*particle).KeyFrameIndex];
			// The flags come from the keyframe being left, while the target values come from the
			// next one.
			ParticlesFlags flags = current.UpdateFlags;

			(*particle).KeyFrameIndex++;

			float randomness;
			float invDeltaTime;

			ref KeyFrame2 next = ref keyframes[(*particle).KeyFrameIndex];
			// One over the seconds left until the next keyframe. Example: LifeTime 2, next start
			// 0.5 and elapsed 0.2 give 1/0.8 = 1.25. An alpha going from 1 to 0 then gets
			// DeltaColorA -1.25 and reaches 0 after 0.8 seconds.
			invDeltaTime = 1.0f / (next.StartTimePercent
				* (*particle).LifeTime - (*particle).ElapsedTime);

			// A channel without its flag gets a zero delta and holds its value until a later
			// keyframe sets a delta for it.
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				randomness = 1.0f - random.NextFloat() * 2.0f;
				float colorR = next.Color.R;

				(*particle).DeltaColorR = (colorR + next.ColorVariance.R * randomness
					- (*particle).ColorR) * invDeltaTime;
			}
			else
			{
				(*particle).DeltaColorR = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				randomness = 1.0f - random.NextFloat() * 2.0f;
				float colorG = next.Color.G;

				(*particle).DeltaColorG = (colorG + next.ColorVariance.G * randomness
					- (*particle).ColorG) * invDeltaTime;
			}
			else
			{
				(*particle).DeltaColorG = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				randomness = 1.0f - random.NextFloat() * 2.0f;
				float colorB = next.Color.B;

				(*particle).DeltaColorB = (colorB + next.ColorVariance.B * randomness
					- (*particle).ColorB) * invDeltaTime;
			}
			else
			{
				(*particle).DeltaColorB = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				randomness = 1.0f - random.NextFloat() * 2.0f;
				float colorA = next.Color.A;

				(*particle).DeltaColorA = (colorA + next.ColorVariance.A * randomness
					- (*particle).ColorA) * invDeltaTime;
			}
			else
			{
				(*particle).DeltaColorA = 0.0f;
			}

			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				randomness = 1.0f - random.NextFloat() * 2.0f;

				(*particle).DeltaSizeX = (next.Size.X + next.SizeVariance.X * randomness
					- (*particle).SizeX) * invDeltaTime;
			}
			else
			{
				(*particle).DeltaSizeX = 0.0f;
			}

			if ((flags & ParticlesFlags.SizeY) != 0)
			{
				randomness = 1.0f - random.NextFloat() * 2.0f;

				(*particle).DeltaSizeY = (next.Size.Y + next.SizeVariance.Y * randomness
					- (*particle).SizeY) * invDeltaTime;
			}
			else
			{
				(*particle).DeltaSizeY = 0.0f;
			}

			// Drawn regardless of the flags because both branches use it. Without the Frame flag,
			// FrameSpeed is re-rolled from the emitter instead of aimed at a target frame.
			randomness = 1.0f - random.NextFloat() * 2.0f;

			if ((flags & ParticlesFlags.Frame) != 0)
			{
				(*particle).FrameSpeed = (next.Frame + next.FrameVariance * randomness
					- (*particle).Frame) * invDeltaTime;
			}
			else
			{
				(*particle).FrameSpeed = emitter.FrameSpeed
					+ emitter.FrameSpeedVariance * randomness;
			}

			return true;
		}
	}
}
