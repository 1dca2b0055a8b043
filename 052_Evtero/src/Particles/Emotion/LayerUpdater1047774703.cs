/*
 * Advances one particle layer by one frame and turns each particle into an emitter that other
 * layers follow. Update first ages the live particles. Each one either takes a physics step, moves
 * on to its next keyframe, or ends and becomes an emitter on DeathLayer. Then Update spawns new
 * particles from the layer's emitter contexts: a one-off count per context first, then rate-driven
 * emission spread over the frame. InitParticle sets a particle's starting state, NextKeyFrame
 * works out per-second rates toward the next keyframe, ProcessLifeTime advances time and reports
 * whether the current segment still holds, and StepParticle integrates motion. Particle i is
 * mirrored into the BirthLayer emitter context at index i.
 */
using System;
using System.Runtime.CompilerServices;

using Evtero;
using Evtero.Particles;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	/// <summary>
	/// Particles live in the layer's raw ParticlesData bytes, and BirthLayer's emitter contexts are
	/// read at the same index as each particle, so spawning appends one context per particle and
	/// ending a particle removes the one at its index.
	/// </summary>
	public class LayerUpdater1047774703 : LayerUpdater
	{
		/// <inheritdoc/>
		public override unsafe int ParticleSize => sizeof(Particle7585864);

		/// <summary>
		/// Initializes a new <see cref="Particle"/> instance.
		/// </summary>
		/// <param name="random">The deterministic random number generator.</param>
		/// <param name="layer">The parent <see cref="Layer"/>.</param>
		/// <param name="emitterContext">The parent <see cref="Emitter"/> position.</param>
		/// <param name="origin">The origin of the <see cref="Emotion"/>.</param>
		/// <param name="transform">The transform made of scale and rotation of the <see cref="Emotion"/>.</param>
		/// <param name="particle">A pointer to <see cref="Particle"/> instance to initialize.</param>
		/// <param name="delta">The delta time, in milliseconds, to apply to the newly created instance.</param>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7585864* particle, float delta)
		{
			Vector2D swizzle;
			Vector2D emitPosition;
			ref Emitter Emitter = ref layer.Emitter;

			// If NextFloat returns values in [0, 1], @base lies in [-1, 1], so each value becomes
			// base plus or minus up to its variance; for example, LifeTime 2 with variance 0.5
			// gives 1.5 to 2.5 seconds.
			float @base = 1f - random.NextFloat() * 2f;
			particle->LifeTime = Emitter.LifeTime + Emitter.LifeTimeVariance * @base;
			// Starting at keyframe 0 lets the NextKeyFrame call that Update always makes next
			// compute rates from keyframe 0 toward keyframe 1.
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0f;

			Vector2D emitterVelocity;
			// Prev minus Position, scaled by delta (the fraction of the frame since this particle
			// was due), pulls the spawn point back along the emitter's path; Position (10,0), Prev
			// (6,0) and delta 0.25 give EmitPosition (9,0), and delta 0 keeps the current
			// position.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterVelocity);
			Vector2D.Multiply(in emitterVelocity, delta, out emitterVelocity);

			Vector2D.Add(in emitterContext.Position, in emitterVelocity, out particle->EmitPosition);

			// The emitter function supplies a shape-local offset, which is then jittered and
			// shifted to be relative to origin.
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out emitPosition);

			// Variance and translation
			swizzle.X = random.NextFloat();
			// PositionVariance.X 4 with swizzle 0.75 adds (1.5 - 1) * 4 = 2 units.
			emitPosition.X += (swizzle.X * 2f - 1f) * Emitter.PositionVariance.X;
			// Making the offset relative to origin means the transform below rotates and scales
			// about the origin rather than about the emitter.
			emitPosition.X += Emitter.EmitterPosition.X - origin.X;

			swizzle.Y = random.NextFloat();
			emitPosition.Y += (swizzle.Y * 2f - 1f) * Emitter.PositionVariance.Y;
			emitPosition.Y += Emitter.EmitterPosition.Y - origin.Y;

			// Position is the transformed offset from EmitPosition, so RenderPosition below is
			// their sum, and StepParticle keeps that relation.
			particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
			particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// Direction
			emitPosition.X += Emitter.DirectionOrigin.X;
			// The direction comes from the offset shifted by DirectionOrigin, so particles head
			// away from that point; an offset of (3,4) with DirectionOrigin (0,0) normalizes to
			// (0.6,0.8).
			emitPosition.Y += Emitter.DirectionOrigin.Y;
			// A zero vector is not normalized because its length is zero; its direction stays zero
			// and only inherited velocity moves the particle.
			if (emitPosition.X != 0f || emitPosition.Y != 0f)
			{
				Vector2D.Normalize(in emitPosition, out emitPosition);
			}

			particle->Direction.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
			particle->Direction.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

			// Apply speed
			@base = 1f - random.NextFloat() * 2f;
			// Speed turns the unit direction into a velocity in units per second.
			float speed = Emitter.Speed + Emitter.SpeedVariance * @base;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			@base = 1f - random.NextFloat() * 2f;
			particle->RadialAccel = Emitter.RadialAccel + Emitter.RadialAccelVariance * @base;

			@base = 1f - random.NextFloat() * 2f;
			particle->TangentialAccel = Emitter.TangentialAccel + Emitter.TangentialAccelVariance * @base;

			// Inherited emitter velocity is added after speed scaling, so it is not multiplied by
			// speed.
			particle->Direction.X += emitterContext.Direction.X * Emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * Emitter.SpeedInheritance;

			@base = 1f - random.NextFloat() * 2f;
			particle->ColorR = layer.KeyFrames[0].Color.R;
			// ColorInheritance blends the keyframe color with the emitter's color; key R 1,
			// emitter R 0 and inheritance 0.25 give 0.75 before variance is added.
			particle->ColorR = particle->ColorR * (1f - Emitter.ColorInheritance) + emitterContext.Color.R * Emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * @base;

			@base = 1f - random.NextFloat() * 2f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1f - Emitter.ColorInheritance) + emitterContext.Color.G * Emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * @base;

			@base = 1f - random.NextFloat() * 2f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1f - Emitter.ColorInheritance) + emitterContext.Color.B * Emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * @base;

			@base = 1f - random.NextFloat() * 2f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1f - Emitter.ColorInheritance) + emitterContext.Color.A * Emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * @base;

			@base = 1f - random.NextFloat() * 2f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1f - Emitter.SizeInheritance) + emitterContext.Size.X * Emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * @base;
			// RenderSize starts equal to Size, and StepParticle copies Size into it on every step.
			particle->RenderSizeX = particle->SizeX;

			@base = 1f - random.NextFloat() * 2f;
			particle->SizeY = layer.KeyFrames[0].Size.Y;
			particle->SizeY = particle->SizeY * (1f - Emitter.SizeInheritance) + emitterContext.Size.Y * Emitter.SizeInheritance;
			particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * @base;
			particle->RenderSizeY = particle->SizeY;

			@base = 1f - random.NextFloat() * 2f;
			// FrameSpeed set below may be overwritten by NextKeyFrame when keyframe 0 animates
			// Frame directly.
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * @base;

			@base = 1f - random.NextFloat() * 2f;
			particle->FrameSpeed = Emitter.FrameSpeed + Emitter.FrameSpeedVariance * @base;
		}

		/// <inheritdoc/>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// Frametime in seconds and frequency for processing
			float timeDeltaInSeconds = frameTime * 0.001f;
			// A frameTime of 16 ms gives 0.016 s and a frequency of 62.5, which turns leftover
			// emission seconds into the fraction of the frame InitParticle expects.
			float timeDeltaFrequency = 1f / timeDeltaInSeconds;

			// Activity timing
			layer.ElapsedTime += timeDeltaInSeconds;

			// Pin memory for faster passthrough
			fixed (byte* particlesData = layer.ParticlesData)
			{
				// Value Types
				Particle7585864* particlesDataTyped = (Particle7585864*)particlesData;

				// Birth and Death layers
				Layer layerBirth = layer.BirthLayer;
				Layer layerDeath = layer.DeathLayer;

				// Physics environment
				PhysicsEnvironmentContext* physicsEnvironment = stackalloc PhysicsEnvironmentContext[1];

				physicsEnvironment->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironment);

				// Step forward existing particles
				for (int particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++)
				{
					// True means the particle is still before its target keyframe's start time, so
					// it takes a normal step; false means a keyframe boundary was crossed.
					if (ProcessLifeTime(&particlesDataTyped[particleIndex], layer.KeyFrames, timeDeltaInSeconds))
					{
						StepParticle(in layer.PhysicsEnvironment, physicsEnvironment, &particlesDataTyped[particleIndex], timeDeltaInSeconds);
					}

					// Next state
					else
					{
						// Activity has ended
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesDataTyped[particleIndex]))
						{
							// Delete the emitter, it ran it's course
							layerBirth.RemoveEmitter(particleIndex);

							// Create a new one in it's place
							ref EmitterContext emitterContext = ref layerDeath.AddEmitter();
							// The ended particle hands off to DeathLayer as a new emitter at its
							// last render position; PrevPosition equals Position, so particles
							// spawned from it get no interpolated offset.
							emitterContext.Position = particlesDataTyped[particleIndex].RenderPosition;
							emitterContext.PrevPosition = emitterContext.Position;
							emitterContext.Direction = particlesDataTyped[particleIndex].Direction;
							emitterContext.Color.R = particlesDataTyped[particleIndex].ColorR;
							emitterContext.Color.G = particlesDataTyped[particleIndex].ColorG;
							emitterContext.Color.B = particlesDataTyped[particleIndex].ColorB;
							emitterContext.Color.A = particlesDataTyped[particleIndex].ColorA;
							emitterContext.Size.X = particlesDataTyped[particleIndex].RenderSizeX;
							emitterContext.Size.Y = particlesDataTyped[particleIndex].RenderSizeY;
							emitterContext.EmitParticleCount = layerDeath.EmitterEnvironment.InitialParticleCount;
							emitterContext.EmitCount = 0f;
							// The context keeps the particle's lifetime, which the
							// Start/EndEmitTimePercent window uses when that layer emits.
							emitterContext.LifeTime = particlesDataTyped[particleIndex].LifeTime;
							// float.MinValue is the most negative float, so adding frame times
							// keeps ElapsedTime below zero and the context never passes the
							// rate-emission check.
							emitterContext.ElapsedTime = random.NextFloat() <= layerDeath.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

							// Swap the last particle in place and act as if it was just updated
							layer.ParticlesCount--;
							particlesDataTyped[particleIndex] = particlesDataTyped[layer.ParticlesCount];
						}
						else
						{
							// Subtracting this frame's time lets the repeated ProcessLifeTime call
							// add it back and test it against the new target keyframe, which
							// repeats until one segment holds the elapsed time or the particle
							// ends.
							particlesDataTyped[particleIndex].ElapsedTime -= timeDeltaInSeconds;
						}

						// Revisiting this index handles both the particle moved in by the swap and
						// the same particle after its keyframe change.
						particleIndex--;
						continue;
					}

					// Step position forward
					ref EmitterContext emitterContextBirth = ref layerBirth.EmitterContexts[particleIndex];
					emitterContextBirth.PrevPosition = emitterContextBirth.Position;
					emitterContextBirth.Position = particlesDataTyped[particleIndex].RenderPosition;
					emitterContextBirth.Direction = particlesDataTyped[particleIndex].Direction;
					emitterContextBirth.Color.R = particlesDataTyped[particleIndex].ColorR;
					emitterContextBirth.Color.G = particlesDataTyped[particleIndex].ColorG;
					emitterContextBirth.Color.B = particlesDataTyped[particleIndex].ColorB;
					emitterContextBirth.Color.A = particlesDataTyped[particleIndex].ColorA;
					emitterContextBirth.Size.X = particlesDataTyped[particleIndex].RenderSizeX;
					emitterContextBirth.Size.Y = particlesDataTyped[particleIndex].RenderSizeY;
				}

				// Prepare function parameters
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

				// Create new particles
				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// Clamping to Capacity keeps every write at index ParticlesCount inside the pinned
				// buffer.
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (particleLimit > layer.Capacity)
				{
					particleLimit = layer.Capacity;
				}

				for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
				{
					ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];
					// The one-off count drains by one per spawned particle; if the limit stops it,
					// the remainder stays on the context and continues on later frames.
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						// Delta 0 spawns exactly at the context's current position, with no aging
						// or physics step this frame.
						InitParticle(random, layer, ref emitterContext, origin, transform, &particlesDataTyped[layer.ParticlesCount], 0f);
						// The return value is ignored here; the call only sets the rates toward
						// keyframe 1.
						NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesDataTyped[layer.ParticlesCount]);

						ref EmitterContext emitterContextBirth = ref layerBirth.AddEmitter();
						emitterContextBirth.Position = particlesDataTyped[layer.ParticlesCount].RenderPosition;
						emitterContextBirth.PrevPosition = emitterContextBirth.Position;
						emitterContextBirth.Direction = particlesDataTyped[layer.ParticlesCount].Direction;
						emitterContextBirth.Color.R = particlesDataTyped[layer.ParticlesCount].ColorR;
						emitterContextBirth.Color.G = particlesDataTyped[layer.ParticlesCount].ColorG;
						emitterContextBirth.Color.B = particlesDataTyped[layer.ParticlesCount].ColorB;
						emitterContextBirth.Color.A = particlesDataTyped[layer.ParticlesCount].ColorA;
						emitterContextBirth.Size.X = particlesDataTyped[layer.ParticlesCount].RenderSizeX;
						emitterContextBirth.Size.Y = particlesDataTyped[layer.ParticlesCount].RenderSizeY;
						// Each new birth context gets BirthLayer's own initial one-off count and
						// probability roll.
						emitterContextBirth.EmitParticleCount = layerBirth.EmitterEnvironment.InitialParticleCount;
						emitterContextBirth.EmitCount = 0f;
						emitterContextBirth.LifeTime = particlesDataTyped[layer.ParticlesCount].LifeTime;
						emitterContextBirth.ElapsedTime = random.NextFloat() <= layerBirth.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

						layer.ParticlesCount++;

						emitterContext.EmitParticleCount--;
					}
				}

				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				float emissionRate = emitterEnvironment.EmissionRate;
				// An EmissionRate of zero or less turns off time-based emission, leaving only the
				// one-off counts.
				if (emissionRate > 0f)
				{
					// Obtain delta, in seconds, between each emitter update and frequency
					for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];

						// ElapsedTime of a context advances only here, so it does not grow when
						// EmissionRate is zero or less.
						float timeElapsed = emitterContext.ElapsedTime += timeDeltaInSeconds;
						// A context that failed its probability roll never emits over time.
						if (timeElapsed < 0) continue;

						// Emit while Duration duration is valid or duration is infinite
						if (emitterEnvironment.Duration == -1f || timeElapsed <= emitterEnvironment.Duration)
						{
							// Emit while StartEmitTimePercent duration is in progress, or duration is infinite
							if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
							{
								// The emit window is relative to the context's lifetime; Start
								// 0.2, End 0.8 and LifeTime 2 allow emission only while
								// ElapsedTime is between 0.4 and 1.6.
								float startEmitTimePercent = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
								float endEmitTimePercent = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
								if (emitterContext.ElapsedTime < startEmitTimePercent || emitterContext.ElapsedTime > endEmitTimePercent)
								{
									continue;
								}
							}

							// EmitCount holds time left over from earlier frames, and EmissionRate
							// is the number of seconds between particles.
							float frameEmitTime = emitterContext.EmitCount + timeDeltaInSeconds;

							// With EmitCount 0.01, a frame of 0.016 and a rate of 0.01, the total
							// of 0.026 emits two particles and leaves 0.006.
							while (frameEmitTime >= emissionRate && layer.ParticlesCount < particleLimit)
							{
								frameEmitTime -= emissionRate;

								// After the subtraction, frameEmitTime is how long ago this
								// particle was due, so each particle in a batch starts at a
								// different point along the emitter's path.
								InitParticle(random, layer, ref emitterContext, origin, transform, &particlesDataTyped[layer.ParticlesCount], frameEmitTime * timeDeltaFrequency);
								NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesDataTyped[layer.ParticlesCount]);

								// HACK: Fixes appearing to pop into existance
								bool kept = ProcessLifeTime(&particlesDataTyped[layer.ParticlesCount], layer.KeyFrames, frameEmitTime);
								while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesDataTyped[layer.ParticlesCount]))
									kept = ProcessLifeTime(&particlesDataTyped[layer.ParticlesCount], layer.KeyFrames, 0);
								if (kept)
								{
									ref EmitterContext emitterContextBirth = ref layerBirth.AddEmitter();
									// PrevPosition is taken before the catch-up step and Position
									// after it, so the child's path spans only the partial step.
									emitterContextBirth.PrevPosition = particlesDataTyped[layer.ParticlesCount].RenderPosition;
									StepParticle(in layer.PhysicsEnvironment, physicsEnvironment, &particlesDataTyped[layer.ParticlesCount], frameEmitTime);
									emitterContextBirth.Position = particlesDataTyped[layer.ParticlesCount].RenderPosition;
									emitterContextBirth.Direction = particlesDataTyped[layer.ParticlesCount].Direction;
									emitterContextBirth.Color.R = particlesDataTyped[layer.ParticlesCount].ColorR;
									emitterContextBirth.Color.G = particlesDataTyped[layer.ParticlesCount].ColorG;
									emitterContextBirth.Color.B = particlesDataTyped[layer.ParticlesCount].ColorB;
									emitterContextBirth.Color.A = particlesDataTyped[layer.ParticlesCount].ColorA;
									emitterContextBirth.Size.X = particlesDataTyped[layer.ParticlesCount].RenderSizeX;
									emitterContextBirth.Size.Y = particlesDataTyped[layer.ParticlesCount].RenderSizeY;
									emitterContextBirth.EmitParticleCount = layerBirth.EmitterEnvironment.InitialParticleCount;
									// If the next frame has the same length, adding it brings the
									// child's accumulator to this particle's overdue time, which
									// lines up its emission phase.
									emitterContextBirth.EmitCount = frameEmitTime - timeDeltaInSeconds;
									emitterContextBirth.LifeTime = particlesDataTyped[layer.ParticlesCount].LifeTime;
									emitterContextBirth.ElapsedTime = random.NextFloat() <= layerBirth.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

									layer.ParticlesCount++;
								}
							}

							// EmitCount loops around 0-Emit while time is consumed from the Emitter
							if (frameEmitTime >= emissionRate)
							{
								// This runs only when the limit stopped emission; whole intervals
								// are dropped so the backlog does not burst out later. For
								// example, 0.035 with a rate of 0.01 becomes 0.005.
								frameEmitTime %= emissionRate;
							}

							// The accumulator persists on the context across frames.
							emitterContext.EmitCount = frameEmitTime;
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the time and compares it with the start time of the keyframe the particle is
		/// heading to; with LifeTime 2 and a target start of 0.5, it returns true until ElapsedTime
		/// reaches 1.0.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Gravity and wind are scaled component-wise by the layer scale, once per frame rather
		/// than once per particle.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Applies the linear color, size and frame rates, then integrates radial, tangential,
		/// gravity, magnetic and drag acceleration into velocity and position, and finally blends
		/// the render position.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7585864* particle, float timeInSeconds)
		{
			// The rates come from NextKeyFrame, so after the segment's remaining time each channel
			// reaches the next keyframe's sampled value.
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->SizeY += particle->DeltaSizeY * timeInSeconds;
			particle->RenderSizeY = particle->SizeY;
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D acceleration = Vector2D.Zero;
			// Radial and tangential acceleration need a direction from the emit point, so a
			// particle sitting on that point gets neither.
			if (particle->Position.X != 0f || particle->Position.Y != 0f)
			{
				Vector2D normalizedPosition;
				Vector2D.Normalize(in particle->Position, out normalizedPosition);

				// (y, -x) is perpendicular to the outward direction, so TangentialAccel pushes the
				// particle around the emit point.
				Vector2D normalizedPositionRadial = new Vector2D(normalizedPosition.Y, -normalizedPosition.X);
				normalizedPosition.X *= particle->RadialAccel;
				normalizedPosition.Y *= particle->RadialAccel;
				normalizedPositionRadial.X *= particle->TangentialAccel;
				normalizedPositionRadial.Y *= particle->TangentialAccel;

				acceleration.X = normalizedPosition.X + normalizedPositionRadial.X;
				acceleration.Y = normalizedPosition.Y + normalizedPositionRadial.Y;
			}

			// H = gravity + radial + tangential + magnetic + drag
			acceleration.X += context->Gravity.X;
			// Gravity here is the scaled copy from TransformPhysicsParameters, not the raw
			// environment value.
			acceleration.Y += context->Gravity.Y;

			// Magnetic
			Vector2D magnetic;
			// The pull grows linearly with the distance from the particle's unblended world
			// position to MagneticPoint.
			magnetic.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			magnetic.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(in acceleration, in magnetic, out acceleration);

			// Drag
			Vector2D drag;
			// Drag is opposite to the current velocity and proportional to it.
			drag.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			drag.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(in acceleration, in drag, out acceleration);

			// Apply velocity
			particle->Direction.X += (acceleration.X * timeInSeconds);
			// Velocity is updated before position, so this step's acceleration already affects
			// this step's movement.
			particle->Direction.Y += (acceleration.Y * timeInSeconds);

			// Apply Position based on velocity
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// Wind effect
			particle->Position.X += context->Wind.X * timeInSeconds;
			// Wind shifts position directly and does not build up in velocity.
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			// Respect the emitter's position
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// With ElapsedTime 1, LifeTime 2 and a multiplier of 0.5, the render position moves a
			// quarter of the way toward BlendPosition; Position itself stays unblended.
			float percent = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, percent, out particle->RenderPosition);
		}

		/// <summary>
		/// Returns false when the particle has ended; otherwise it advances KeyFrameIndex and sets
		/// per-second rates that reach the new target keyframe at its start time.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle)
		{
			// At the last keyframe there is no next one to blend toward. Without Loopback, or with
			// no lifetime, the particle is finished and the caller removes it. With Loopback it
			// restarts at keyframe 0 with elapsed time reset.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				// Looping needs at least two keyframes and a positive lifetime; otherwise the
				// particle ends.
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
				{
					return false;
				}

				// ElapsedTime restarts at zero, so keyframe start times and the blend percent in
				// StepParticle apply again from the beginning.
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0f;
			}

			ref readonly KeyFrame2 keyFrameCurrent = ref keyframes[particle->KeyFrameIndex];
			// The flags of the keyframe being left decide which channels animate during this
			// segment; unflagged channels get a zero rate and hold their values.
			ParticlesFlags flags = keyFrameCurrent.UpdateFlags;

			particle->KeyFrameIndex++;

			ref readonly KeyFrame2 keyFrameNext = ref keyframes[particle->KeyFrameIndex];
			// This is the inverse of the time left until the target keyframe starts.
			float invDelta = 1f / (keyFrameNext.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			float swizzle;

			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				// Current ColorA 1, target 0, start 1.0, LifeTime 2 and ElapsedTime 0.5 give (0 -
				// 1) / 1.5, about -0.667 per second.
				swizzle = 1f - random.NextFloat() * 2f;
				float colorR = keyFrameNext.Color.R;
				particle->DeltaColorR = ((colorR + keyFrameNext.ColorVariance.R * swizzle) - particle->ColorR) * invDelta;
			}

			else
			{
				particle->DeltaColorR = 0f;
			}

			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				swizzle = 1f - random.NextFloat() * 2f;
				float colorG = keyFrameNext.Color.G;
				particle->DeltaColorG = (colorG + keyFrameNext.ColorVariance.G * swizzle - particle->ColorG) * invDelta;
			}

			else
			{
				particle->DeltaColorG = 0f;
			}

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				swizzle = 1f - random.NextFloat() * 2f;
				float colorB = keyFrameNext.Color.B;
				particle->DeltaColorB = (colorB + keyFrameNext.ColorVariance.B * swizzle - particle->ColorB) * invDelta;
			}

			else
			{
				particle->DeltaColorB = 0f;
			}

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				swizzle = 1f - random.NextFloat() * 2f;
				float colorA = keyFrameNext.Color.A;
				particle->DeltaColorA = (colorA + keyFrameNext.ColorVariance.A * swizzle - particle->ColorA) * invDelta;
			}

			else
			{
				particle->DeltaColorA = 0f;
			}

			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				swizzle = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeX = ((keyFrameNext.Size.X + keyFrameNext.SizeVariance.X * swizzle) - particle->SizeX) * invDelta;
			}

			else
			{
				particle->DeltaSizeX = 0f;
			}

			if ((flags & ParticlesFlags.SizeY) != 0)
			{
				swizzle = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeY = ((keyFrameNext.Size.Y + keyFrameNext.SizeVariance.Y * swizzle) - particle->SizeY) * invDelta;
			}

			else
			{
				particle->DeltaSizeY = 0f;
			}

			// Optional Frame rather than speed
			swizzle = 1f - random.NextFloat() * 2f;
			// The random draw just above happens whether or not Frame is flagged, so the number of
			// draws per call does not depend on this flag.
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = ((keyFrameNext.Frame + keyFrameNext.FrameVariance * swizzle) - particle->Frame) * invDelta;
			}

			else
			{
				// Without the flag, FrameSpeed becomes a fresh sample of the emitter's frame speed
				// instead of a rate toward the keyframe frame.
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * swizzle;
			}

			// True tells Update to keep the particle and test it again against the new target.
			return true;
		}
	}
}
