/*
 * Advances one layer of Particle15974472 particles by one frame and spawns new ones. Each live
 * particle is aged against the keyframe it is heading to. While it is short of it, StepParticle
 * integrates colour, size, frame and motion; once it reaches it, NextKeyFrame either sets new
 * per-second deltas or ends it. An ended particle is swap-removed and hands its state to a fresh
 * emitter on DeathLayer. BirthLayer's emitter context at a particle's index is refreshed from that
 * particle, one context is added per spawned particle and one removed per ended one, and new
 * particles come from burst counts and then from timed emission, both capped by ParticleLimit and
 * Capacity.
 */
using System;

namespace Evtero.Particles.Emotion
{
	public partial class LayerUpdater1072940527 : LayerUpdater
	{
		public override unsafe void Update(Layer layer, Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime is scaled by 0.001 to get seconds, so a frameTime of 16 gives 0.016; every
			// per-second rate below uses this value.
			float timeInSeconds = frameTime * .001f;
			// Turns leftover emission time into a fraction of this frame for InitParticle's
			// emit-point interpolation.
			float oneOverTimeInSeconds = 1f / timeInSeconds;

			// The layer's running clock reaches StepParticle through physicsContext and drives the
			// turbulence drift.
			layer. ElapsedTime += timeInSeconds;

			// Pins the raw byte buffer so it can be read as a packed array of Particle15974472,
			// ParticleSize bytes each; every particle pointer below is valid only inside this
			// block.
			fixed ( Byte * particlesData = layer. ParticlesData )
			{
				 Particle15974472 * particles = (Particle15974472 *) particlesData;

				 Layer birthLayer = layer. BirthLayer;
				 Layer deathLayer = layer. DeathLayer;

				 // One stack context holds this frame's scaled gravity, scaled wind and the layer
				 // clock, shared by every StepParticle call in this update.
				 PhysicsEnvironmentContext * physicsContext = stackalloc PhysicsEnvironmentContext [ 1 ];

				physicsContext->ElapsedTime = layer. ElapsedTime;

				TransformPhysicsParameters(in layer. PhysicsEnvironment, in scale, physicsContext);

				// ParticlesCount changes inside the loop, so the bound is re-read on each pass.
				for ( int a = 0; a < layer. ParticlesCount; a++ )
				{
					// ProcessLifeTime adds this frame's time and reports whether the particle is
					// still short of its target keyframe; only then is it stepped.
					if ( ProcessLifeTime(&particles [ a ], layer. KeyFrames, timeInSeconds) )
					{
						StepParticle(in layer. PhysicsEnvironment, physicsContext, &particles[a], timeInSeconds);
					}
					else
					{
						// A false result means the particle is at its last keyframe and does not
						// loop back, so it ends here.
						if ( !NextKeyFrame(random, in layer. Emitter, layer. KeyFrames, &particles[a]) )
						{
							// The birth-layer context at index a belongs to this particle, so it
							// is removed along with it.
							birthLayer. RemoveEmitter (a);

							// The ended particle seeds a death emitter with its last render
							// position, velocity, colour and size; PrevPosition equals Position,
							// so interpolated spawns from it all land on one point.
							ref EmitterContext context = ref deathLayer. AddEmitter();

							context. Position = particles[ a ]. RenderPosition;
							context. PrevPosition = context. Position;

							context. Direction = particles[ a ]. Direction;

							context. Color. R = particles[ a ]. ColorR;
							context. Color. G = particles[ a ]. ColorG;
							context. Color. B = particles[ a ]. ColorB;
							context. Color. A = particles[ a ]. ColorA;

							context. Size. X = particles[ a ]. RenderSizeX;
							context. Size. Y = particles[ a ]. RenderSizeY;

							// The death emitter starts with the death layer's full burst count
							// still to emit.
							context. EmitParticleCount = (deathLayer.EmitterEnvironment.InitialParticleCount);

							context. EmitCount = 0;

							context. LifeTime = particles[ a ]. LifeTime;
							// A failed roll stores float.MinValue, which adding frame times cannot
							// lift above zero, so timed emission skips that context.
							context. ElapsedTime = (random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue);

							// Swap-remove: the last particle is copied into slot a and the count
							// shrinks, so order is not kept, and the a-- below makes the loop look
							// at slot a again.
							layer. ParticlesCount--;
							particles[a] = particles[layer.ParticlesCount];
						}
						else
						{
							particles[a].ElapsedTime -= timeInSeconds;
						}

						// ProcessLifeTime already added the frame time, so it is taken back above for a
						// particle on its next keyframe before the revisit adds it again.
						a--;

						continue;
					}

					// update emitter context

					ref EmitterContext emitterContext = ref birthLayer. EmitterContexts [ a ];

					// A live particle refreshes the birth-layer context at its index; keeping the
					// old position in PrevPosition lets spawns from it be spread along its path,
					// as InitParticle does.
					emitterContext. PrevPosition = emitterContext. Position;
					emitterContext. Position = particles[ a ]. RenderPosition;
					emitterContext. Direction = particles[ a ]. Direction;

					emitterContext. Color. R = particles[ a ]. ColorR;
					emitterContext. Color. G = particles[ a ]. ColorG;
					emitterContext. Color. B = particles[ a ]. ColorB;
					emitterContext. Color. A = particles[ a ]. ColorA;

					emitterContext. Size. X = particles[ a ]. RenderSizeX;
					emitterContext. Size. Y = particles[ a ]. RenderSizeY;
				}

				// Prepare runs once, before any InitParticle call in this update, and each of
				// those calls uses Emit with the same parameters.
				layer. EmitterFunction. Prepare (layer. EmitterFunctionParameters);

				// emit particles

				EmitterContext [] emitterContexts = layer. EmitterContexts;

				// The cap is the smaller of ParticleLimit and Capacity, e.g. a limit of 500 with
				// capacity 256 gives 256, so writes at particles[ParticlesCount] stay within
				// Capacity.
				uint emitParticleLimit = (uint) (layer. EmitterEnvironment. ParticleLimit);

				if ( emitParticleLimit > layer. Capacity )
				{
					emitParticleLimit = layer. Capacity;
				}

				// Burst pass: each context emits its remaining EmitParticleCount one particle at a
				// time until the cap is reached; whatever is left waits for a later frame.
				for ( int a = 0; a < layer.EmittersCount; a++ )
				{
					ref EmitterContext emitterContext = ref emitterContexts [ a ];

					while ( emitterContext. EmitParticleCount > 0 && layer. ParticlesCount < emitParticleLimit )
					{
						// A delta of 0 puts the emit point at the context's current Position, and
						// particles from this pass are not stepped this frame.
						InitParticle (random, layer, ref emitterContext, in origin, in transform, &particles [ layer. ParticlesCount ], 0f);

						// set next keyframe

						NextKeyFrame (random, in layer. Emitter, layer. KeyFrames, &particles [ layer. ParticlesCount ]);

						// Each spawned particle gets its own birth-layer context, matching the
						// removal above when a particle ends.
						ref EmitterContext context = ref birthLayer. AddEmitter();

						context. Position = particles[ layer.ParticlesCount ]. RenderPosition;
						context. PrevPosition = context. Position;

						context. Direction = particles[ layer.ParticlesCount ]. Direction;

						context. Color. R = particles[ layer.ParticlesCount ]. ColorR;
						context. Color. G = particles[ layer.ParticlesCount ]. ColorG;
						context. Color. B = particles[ layer.ParticlesCount ]. ColorB;
						context. Color. A = particles[ layer.ParticlesCount ]. ColorA;

						context. Size. X = particles[ layer.ParticlesCount ]. RenderSizeX;
						context. Size. Y = particles[ layer.ParticlesCount ]. RenderSizeY;

						context. EmitParticleCount = (birthLayer.EmitterEnvironment.InitialParticleCount);

						context. EmitCount = 0;

						context. LifeTime = particles[ layer.ParticlesCount ]. LifeTime;
						context. ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue);

						// The count is raised only after the slot at the old count has been
						// filled.
						layer. ParticlesCount++;

						emitterContext. EmitParticleCount--;
					}
				}

				// update emitters

				ref EmitterEnvironment emitterEnvironment = ref layer. EmitterEnvironment;

				// EmissionRate is a time interval: EmitCount collects elapsed seconds and one
				// particle is released for each whole EmissionRate in it. Zero or less turns timed
				// emission off.
				float emissionRate = emitterEnvironment. EmissionRate;

				if ( emissionRate > 0 )
				{
					for ( int a = 0; a < layer. EmittersCount; a++ )
					{
						ref EmitterContext emitterContext = ref emitterContexts[a];

						float elapsedtime = (emitterContext. ElapsedTime += timeInSeconds);
						// A context that failed its probability roll never emits over time.
						if ( elapsedtime < 0 ) continue;

						// A Duration of -1 means no time limit; otherwise emission runs only while
						// the context's elapsed time is within Duration, and EmitCount is left as
						// it is outside that span.
						if ( emitterEnvironment. Duration == -1 || elapsedtime <= emitterEnvironment. Duration )
						{
							// The window is checked only when it differs from the full 0..1 span;
							// e.g. 0.25 and 0.75 with LifeTime 4 allow emission from 1 to 3
							// seconds, and a skipped frame adds nothing to EmitCount.
							if ( emitterEnvironment. StartEmitTimePercent != 0 || emitterEnvironment. EndEmitTimePercent != 1 )
							{
								float minTime = emitterEnvironment. StartEmitTimePercent * emitterContext. LifeTime;
								float maxTime = emitterEnvironment. EndEmitTimePercent * emitterContext. LifeTime;

								if ( emitterContext. ElapsedTime < minTime || emitterContext. ElapsedTime > maxTime )
								{
									continue;
								}
							}

							// Worked case: rate 0.01, stored 0.004 and a 0.016 frame give 0.020,
							// which releases two particles with leftovers 0.010 and 0.000.
							float emitCount = (emitterContext. EmitCount + timeInSeconds);

							while ( emitCount >= emissionRate && layer. ParticlesCount < emitParticleLimit )
							{
								emitCount -= emissionRate;

								// The leftover says how long before the end of the frame the
								// particle was born; divided by the frame time it picks a point
								// back toward PrevPosition, e.g. 0.010 of a 0.016 frame gives
								// 0.625.
								InitParticle (random, layer, ref emitterContext, in origin, in transform, &particles [ layer. ParticlesCount ], emitCount * oneOverTimeInSeconds);

								NextKeyFrame (random, in layer. Emitter, layer. KeyFrames, &particles [ layer. ParticlesCount ]);

								// The new particle is aged by its leftover time. If that passes a
								// keyframe, it moves on to its next keyframe as a live particle
								// does, and it is not counted only when NextKeyFrame ends it.
								bool kept = ProcessLifeTime(&particles [ layer. ParticlesCount ], layer. KeyFrames, emitCount);
								while (!kept && NextKeyFrame (random, in layer. Emitter, layer. KeyFrames, &particles [ layer. ParticlesCount ]))
									kept = ProcessLifeTime(&particles [ layer. ParticlesCount ], layer. KeyFrames, 0);
								if ( kept )
								{
									ref EmitterContext context = ref birthLayer. AddEmitter();

									// PrevPosition is taken before stepping, so the new context
									// spans the particle's movement over its leftover time.
									context. PrevPosition = particles[ layer.ParticlesCount ]. RenderPosition;

									// Stepping by the leftover time moves the particle to where it
									// would be at frame end instead of leaving it at its spawn
									// point.
									StepParticle(in layer. PhysicsEnvironment, physicsContext, &particles [ layer. ParticlesCount ], emitCount);

									context. Position = particles[ layer.ParticlesCount ]. RenderPosition;

									context. Direction = particles[ layer.ParticlesCount ]. Direction;

									context. Color. R = particles[ layer.ParticlesCount ]. ColorR;
									context. Color. G = particles[ layer.ParticlesCount ]. ColorG;
									context. Color. B = particles[ layer.ParticlesCount ]. ColorB;
									context. Color. A = particles[ layer.ParticlesCount ]. ColorA;

									context. Size. X = particles[ layer.ParticlesCount ]. RenderSizeX;
									context. Size. Y = particles[ layer.ParticlesCount ]. RenderSizeY;

									context. EmitParticleCount = (birthLayer.EmitterEnvironment.InitialParticleCount);

									context. EmitCount = emitCount - timeInSeconds;

									context. LifeTime = particles[ layer.ParticlesCount ]. LifeTime;
									context. ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue);

									layer. ParticlesCount++;
								}
							}

							// This is reached only when the cap stopped the loop; the modulo drops
							// the backlog, e.g. 0.035 with rate 0.01 keeps 0.005, so a full layer
							// does not release a burst later.
							if ( emitCount >= emissionRate )
							{
								emitCount %= emissionRate;
							}

							emitterContext. EmitCount = emitCount;
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the time and compares against the start of the keyframe at KeyFrameIndex, which
		/// NextKeyFrame has already advanced to the target; LifeTime 2 with StartTimePercent 0.5
		/// stays true until 1 second.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds) => ((particle->ElapsedTime += timeInSeconds) < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);

		/// <summary>
		/// Gravity and wind are scaled by the layer scale once per update instead of once per
		/// particle.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Integrates one particle over timeInSeconds; Position is an offset from EmitPosition and
		/// Direction serves as its velocity.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle15974472* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			// RenderSize is rebuilt from Size on each step because turbulence below adds to it for
			// rendering only.
			particle->RenderSizeX = particle->SizeX;
			particle->SizeY += particle->DeltaSizeY * timeInSeconds;
			particle->RenderSizeY = particle->SizeY;
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D acceleration = Vector2D.Zero;

			// Radial acceleration points along the offset from the emit point and tangential
			// acceleration at right angles to it; at the emit point itself there is no direction,
			// so both are skipped.
			if (particle->Position.X != 0f || particle->Position.Y != 0f)
			{
				Vector2D direction;
				
				Vector2D.Normalize(in particle->Position, out direction);

				Vector2D radial = new Vector2D(direction.Y, -direction.X);

				direction.X *= particle->RadialAccel;
				direction.Y *= particle->RadialAccel;
				radial.X *= particle->TangentialAccel;
				radial.Y *= particle->TangentialAccel;

				acceleration.X = direction.X + radial.X;
				acceleration.Y = direction.Y + radial.Y;
			}

			// accelerate gravity

			acceleration.X += context->Gravity.X;
			acceleration.Y += context->Gravity.Y;

			// accelerate magnetic force

			Vector2D magnetism;
			// Magnetism pulls toward MagneticPoint in proportion to its distance from the absolute
			// position, emit point plus offset.
			magnetism.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			magnetism.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

			Vector2D.Add(in acceleration, in magnetism, out acceleration);

			// accelerate air

			Vector2D deceleration;
			
			// Air resistance opposes the current velocity in proportion to it.
			deceleration.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			deceleration.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

			Vector2D.Add(in acceleration, in deceleration, out acceleration);

			// step

			particle->Direction.X += acceleration.X * timeInSeconds;
			// Velocity is updated before position, so this step's position change already uses the
			// new velocity.
			particle->Direction.Y += acceleration.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// accelerate wind

			particle->Position.X += context->Wind.X * timeInSeconds;
			// Wind moves the position directly and never enters Direction, so it gives drift
			// without building up speed.
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// blend point

			float percent = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

			// The weight grows with life fraction times BlendAlphaMultiplier, drawing the render
			// point toward BlendPosition as the particle ages while Position itself is unchanged.
			Vector2D.Mix (in particle->RenderPosition, in physicsEnvironment.BlendPosition, percent, out particle->RenderPosition);

			// turbulence

			int x = (int) (particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
			// The sample point drifts with the layer clock through TurbulenceEvolution.
			int y = (int) (particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

			// Negative coordinates are reflected to positive before tiling.
			x = (x < 0 ? -x : x);
			y = (y < 0 ? -y : y);

			int mx = x / physicsEnvironment.TurbulenceMapImageSize.Width;
			int my = y / physicsEnvironment.TurbulenceMapImageSize.Height;

			x -= mx * physicsEnvironment.TurbulenceMapImageSize.Width;
			y -= my * physicsEnvironment.TurbulenceMapImageSize.Height;

			// Every odd tile is mirrored so the map repeats without seams: with Width 64, x 70
			// falls in tile 1 at 6 and is mirrored to 57.
			x += ((physicsEnvironment.TurbulenceMapImageSize.Width - 1) - (x << 1)) * (mx & 1);
			y += ((physicsEnvironment.TurbulenceMapImageSize.Height - 1) - (y << 1)) * (my & 1);

			// Turbulence fades in linearly over TurbulenceFadeInTime seconds of the particle's
			// life, then stays at full strength.
			float forceMultiplier = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

			if (forceMultiplier > 1f)
			{
				forceMultiplier = 1f;
			}

			byte* map = (byte*)(void*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
			// X is read at row y and Y at the flipped row Height-1-y, both in column x of a
			// one-byte-per-pixel map with row stride Width.
			Vector2D turbulence = new Vector2D ((map + x)[y * physicsEnvironment.TurbulenceMapImageSize.Width], (map + x)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - y) * physicsEnvironment.TurbulenceMapImageSize.Width]);

			// Bytes are mapped from 0..255 to -1..1, so 0 gives -1 and 255 gives 1.
			Vector2D.Multiply (in turbulence, 2f / 255f, out turbulence);
			Vector2D.Subtract (in turbulence, 1f, out turbulence);

			Vector2D mixedTurbulence;
				Vector2D.Multiply(in turbulence, physicsEnvironment.TurbulenceAffectPosition * forceMultiplier, out mixedTurbulence);

			// Only RenderPosition is offset, and it is rebuilt on each step, so turbulence never
			// accumulates.
			Vector2D.Add (in particle->RenderPosition, in mixedTurbulence, out particle->RenderPosition);

			// affect size

			float magnitude = physicsEnvironment.TurbulenceAffectSize * forceMultiplier;

			// Render size is pushed by the same sample and clamped at zero.
			particle->RenderSizeX += turbulence.X * magnitude;

			if (particle->RenderSizeX < 0f)
			{
				particle->RenderSizeX = 0f;
			}

			particle->RenderSizeY += turbulence.Y * magnitude;

			if (particle->RenderSizeY < 0f)
			{
				particle->RenderSizeY = 0f;
			}
		}

		/// <summary>
		/// Moves the particle on to its next keyframe and sets per-second deltas so that each
		/// flagged value reaches its target just as that keyframe starts.
		/// </summary>
		protected unsafe bool NextKeyFrame(Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle15974472 * particle)
		{
			// At the last keyframe the particle ends unless Loopback restarts it at keyframe 0
			// with its elapsed time reset. A particle with no lifetime ends even with Loopback.
			if (particle->KeyFrameIndex >= (keyframes.Length - 1))
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
				{
					return false;
				}
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0f;
			}

			ref KeyFrame2 frame = ref keyframes[particle->KeyFrameIndex];
			ParticlesFlags flags = frame.UpdateFlags;

			// From here KeyFrameIndex names the target keyframe that ProcessLifeTime tests
			// against.
			particle->KeyFrameIndex++;

			float variance;

			ref KeyFrame2 nextFrame = ref keyframes [particle->KeyFrameIndex];

			// The reciprocal of the time left until the target starts: LifeTime 2,
			// StartTimePercent 0.5 and elapsed 0.2 give 1/0.8 = 1.25, so ColorR going from 0.2 to
			// 1.0 gets a delta of 1.0 per second.
			float frameTime = 1f / (nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				// 1 - 2r maps a random r from 0..1 onto 1..-1, a spread centred on zero.
				variance = 1f - (random.NextFloat() * 2f);

				// The target is tinted by the mask value stored at birth, so the particle keeps
				// its mask pixel through every keyframe.
				float color = (nextFrame.Color.R * particle->ColorMaskR);

				particle->DeltaColorR = ((color + (nextFrame.ColorVariance.R * variance) - particle->ColorR) * frameTime);
			}
			else
			{
				// A channel without its flag gets a zero delta and holds its value until a later
				// keyframe sets it.
				particle->DeltaColorR = 0f;
			}

			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				variance = 1f - (random.NextFloat() * 2f);

				float color = (nextFrame.Color.G * particle->ColorMaskG);

				particle->DeltaColorG = ((color + (nextFrame.ColorVariance.G * variance) - particle->ColorG) * frameTime);
			}
			else
			{
				particle->DeltaColorG = 0f;
			}

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				variance = 1f - (random.NextFloat() * 2f);

				float color = (nextFrame.Color.B * particle->ColorMaskB);

				particle->DeltaColorB = ((color + (nextFrame.ColorVariance.B * variance) - particle->ColorB) * frameTime);
			}
			else
			{
				particle->DeltaColorB = 0f;
			}

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				variance = 1f - (random.NextFloat() * 2f);

				float color = (nextFrame.Color.A * particle->ColorMaskA);

				particle->DeltaColorA = ((color + (nextFrame.ColorVariance.A * variance) - particle->ColorA) * frameTime);
			}
			else
			{
				particle->DeltaColorA = 0f;
			}

			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				variance = 1f - (random.NextFloat() * 2f);

				particle->DeltaSizeX = ((nextFrame.Size.X + (nextFrame.SizeVariance.X * variance) - particle->SizeX) * frameTime);
			}
			else
			{
				particle->DeltaSizeX = 0f;
			}

			if ((flags & ParticlesFlags.SizeY) != 0)
			{
				variance = 1f - (random.NextFloat() * 2f);

				particle->DeltaSizeY = ((nextFrame.Size.Y + (nextFrame.SizeVariance.Y * variance) - particle->SizeY) * frameTime);
			}
			else
			{
				particle->DeltaSizeY = 0f;
			}

			// This draw is made whether or not the Frame flag is set.
			variance = 1f - (random.NextFloat() * 2f);

			if ((flags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = ((nextFrame.Frame + (nextFrame.FrameVariance * variance) - particle->Frame) * frameTime);
			}
			else
			{
				// Without the Frame flag, the animation runs at a newly rolled emitter frame speed
				// instead of heading for a target frame.
				particle->FrameSpeed = (emitter.FrameSpeed + emitter.FrameSpeedVariance * variance);
			}

			return true;
		}
	}
}
