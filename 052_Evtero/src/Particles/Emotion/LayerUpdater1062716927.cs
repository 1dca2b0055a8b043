/*
 * Advances one particle layer by a frame. Live particles are aged, moved through their keyframes
 * under physics and turbulence, and retired when finished; new ones are emitted from the layer's
 * emitter contexts, both in bursts and at a timed interval. Each live particle owns an emitter
 * context in the birth layer at the same index, refreshed every frame with its position,
 * direction, color and size so a child layer can emit from it; a finished particle instead hands
 * its last state to a new context in the death layer. New particles are built by InitParticle and
 * must get their per-second deltas from NextKeyFrame before ProcessLifeTime and StepParticle
 * advance them. Records live in the layer's raw byte buffer, pinned for the whole update, and are
 * removed by moving the last record into the freed slot.
 */
namespace Evtero.Particles.Emotion {
	using Evtero.Utils;
	using System;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Works on layers whose particle buffer holds Particle5750856 records; all per-particle state
	/// lives in those records and the class itself keeps no fields.
	/// </summary>
	public unsafe class LayerUpdater1062716927 : LayerUpdater
	{
		/// <summary>
		/// Byte size of one particle record; Update reads layer.ParticlesData as a run of records
		/// of this size.
		/// </summary>
		public override int ParticleSize { get { return sizeof(Particle5750856); } }

		/// <summary>
		/// Fills a fresh particle from the emitter and keyframe 0. delta chooses where along the
		/// emitter context's last move the particle starts: 0 places it at the current position and
		/// 1 at the previous one. Per-second deltas and the target keyframe are left unset, so
		/// every caller follows it with NextKeyFrame.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
		{
			Vector2D rv;
			Vector2D position, origPosition;

			ref Emitter emitter = ref layer.Emitter;
			// 1 - 2·NextFloat turns a value in [0,1] into one in [-1,1], so each varied property
			// lands within its variance on either side of its base; a fresh randn is drawn for
			// each property.
			float randn = 1F - random.NextFloat() * 2F;

			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randn;

			// Index 0 is only the starting keyframe; the NextKeyFrame call after init moves it to
			// 1, the first target.
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0F;

			Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out Vector2D inter);
			Vector2D.Multiply(inter, delta, out inter);
			// With Position (10,0), PrevPosition (0,0) and delta 0.75 the emit point is (10,0) +
			// (-10,0)·0.75 = (2.5,0).
			Vector2D.Add(emitterContext.Position, inter, out particle->EmitPosition);

			// The emitter function supplies the starting offset, which the steps below jitter,
			// shift and then transform.
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

			rv.X = random.NextFloat();
			position.X += (rv.X * 2F - 1F) * emitter.PositionVariance.X;
			// The offset gets a uniform jitter within PositionVariance and is shifted by the
			// emitter's own position relative to origin, all before the transform is applied.
			position.X += emitter.EmitterPosition.X - origin.X;

			rv.Y = random.NextFloat();
			position.Y += (rv.Y * 2F - 1F) * emitter.PositionVariance.Y;
			position.Y += emitter.EmitterPosition.Y - origin.Y;

			// matrix multiplication
			particle->Position.X = transform.A * position.X + transform.B * position.Y;
			particle->Position.Y = transform.C * position.X + transform.D * position.Y;

			// Position stays relative to EmitPosition for the particle's whole life; the render
			// position is their sum, and StepParticle recomputes it the same way.
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			randn = 1F - random.NextFloat() * 2F;
			// Angle and AngleVariance are in degrees; the unit vector goes through the same matrix
			// as the position, so the transform also rotates or flips the launch direction.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randn), out float cosine, out float sine);

			// matrix multiplication
			particle->Direction.X = transform.A * cosine + transform.B * sine;
			particle->Direction.Y = transform.C * cosine + transform.D * sine;

			randn = 1F - random.NextFloat() * 2F;
			float speed = emitter.Speed + emitter.SpeedVariance * randn;
			// Speed scales the transformed unit vector; a negative speed reverses it.
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			randn = 1F - random.NextFloat() * 2F;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randn;

			randn = 1F - random.NextFloat() * 2F;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randn;

			// Inherited velocity is added after the transform and speed scaling, so it is not
			// rotated; SpeedInheritance 0 ignores the parent's motion.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			randn = 1F - random.NextFloat() * 2F;
			particle->ColorR = layer.KeyFrames[0].Color.R;
			// Each channel blends keyframe 0 and the parent context by ColorInheritance before
			// adding variance: inheritance 0.25, key R 1 and parent R 0.2 give 0.75 + 0.05 = 0.8.
			particle->ColorR = particle->ColorR * (1F - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance + layer.KeyFrames[0].ColorVariance.R * randn;

			randn = 1F - random.NextFloat() * 2F;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1F - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance + layer.KeyFrames[0].ColorVariance.G * randn;

			randn = 1F - random.NextFloat() * 2F;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1F - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance + layer.KeyFrames[0].ColorVariance.B * randn;

			randn = 1F - random.NextFloat() * 2F;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1F - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance + layer.KeyFrames[0].ColorVariance.A * randn;

			randn = 1F - random.NextFloat() * 2F;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1F - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance + layer.KeyFrames[0].SizeVariance.X * randn;
			// RenderSizeX starts equal to SizeX; turbulence later changes only this rendered copy.
			particle->RenderSizeX = particle->SizeX;

			randn = 1F - random.NextFloat() * 2F;
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * randn;

			randn = 1F - random.NextFloat() * 2F;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randn;

			randn = 1F - random.NextFloat() * 2F;
			// This FrameSpeed is always replaced by NextKeyFrame, which sets it from either the
			// frame target or the emitter values with a fresh draw.
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randn;
		}

		/// <summary>
		/// frameTime is in milliseconds. Three passes follow: update or retire live particles,
		/// release burst counts, then timed emission; both emission passes stop at the particle
		/// limit.
		/// </summary>
		public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			float timeInSeconds = frameTime * 0.001F;
			// Turns the leftover seconds of a timed emission into a fraction of this frame for
			// InitParticle's delta.
			float frameTimeRecip = 1F / timeInSeconds;

			// Layer time drives turbulence evolution in StepParticle through the physics context.
			layer.ElapsedTime += timeInSeconds;

			// Pinning keeps the pointers below valid while records are read, written and swapped
			// in place.
			fixed (byte* particlesData = layer.ParticlesData)
			{
				Particle5750856* particles = (Particle5750856*)particlesData;

				Layer birthLayer = layer.BirthLayer;
				Layer deathLayer = layer.DeathLayer;

				// Gravity and wind are scaled once per frame rather than per particle; the context
				// lives on the stack only for this call.
				PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
				physicsContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

				// Update particles
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// ProcessLifeTime adds the frame time and reports whether the particle is
					// still before its target keyframe; only then is it integrated this frame.
					if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
					{
						StepParticle(layer.PhysicsEnvironment, physicsContext, particles + i, timeInSeconds);
					}
					else
					{
						// Reaching the target keyframe either starts interpolation toward the
						// following one or, past the last keyframe without loopback, retires the
						// particle.
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
						{
							// birthLayer => deathLayer
							birthLayer.RemoveEmitter(i);

							{
								// The death-layer context starts from the particle's final state
								// with no motion history, so its first emissions all come from one
								// point; it takes the particle's lifetime for its own emit window.
								ref EmitterContext emitterContext = ref deathLayer.AddEmitter();

								emitterContext.Position = particles[i].RenderPosition;
								emitterContext.PrevPosition = emitterContext.Position;
								emitterContext.Direction = particles[i].Direction;

								emitterContext.Color.R = particles[i].ColorR;
								emitterContext.Color.G = particles[i].ColorG;
								emitterContext.Color.B = particles[i].ColorB;
								emitterContext.Color.A = particles[i].ColorA;

								emitterContext.Size.X = particles[i].RenderSizeX;

								// The burst count comes from the death layer's
								// InitialParticleCount and is released in that layer's burst pass.
								emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
								emitterContext.EmitCount = 0F;
								emitterContext.LifeTime = particles[i].LifeTime;
								// A failed EmitProbability roll stores float.MinValue, which stays
								// negative after any frame time is added, so the timed pass skips
								// this context for good; its burst particles are still released.
								emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0F : float.MinValue;
							}

							// The last record moves into slot i only after slot i's state was
							// copied to the death layer; if i was the last slot, the lower count
							// alone ends the loop.
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// The retry runs ProcessLifeTime again on this particle, which would
							// add the frame time twice; subtracting it first keeps the age right.
							// After a loopback reset the age is 0, and the retry brings it back to
							// 0.
							particles[i].ElapsedTime -= timeInSeconds;
						}

						// Index i is visited again, either for the record swapped in or for the
						// same particle checked against its new keyframe, which may already be due
						// too.
						i--;
						continue;
					}

					// The birth-layer context at the particle's index follows it; the old position
					// becomes PrevPosition so the child layer can spread its emissions along this
					// frame's move.
					ref EmitterContext emitterContext1 = ref birthLayer.EmitterContexts[i];
					emitterContext1.PrevPosition = emitterContext1.Position;
					emitterContext1.Position = particles[i].RenderPosition;
					emitterContext1.Direction = particles[i].Direction;

					emitterContext1.Color.R = particles[i].ColorR;
					emitterContext1.Color.G = particles[i].ColorG;
					emitterContext1.Color.B = particles[i].ColorB;
					emitterContext1.Color.A = particles[i].ColorA;

					emitterContext1.Size.X = particles[i].RenderSizeX;
				}

				// The emitter function is prepared once, before any InitParticle call of this
				// frame.
				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;

				// A negative ParticleLimit becomes a large unsigned value and is then clamped,
				// e.g. -1 becomes 4294967295 and the limit becomes Capacity.
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (particleLimit > layer.Capacity)
				{
					particleLimit = layer.Capacity;
				}

				// Burst pass: each context releases its pending EmitParticleCount at once, all at
				// the context's current position (delta 0); whatever the limit stops stays pending
				// for a later frame.
				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref EmitterContext emitterContext = ref emitterContexts[i];

					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						// The new record is written just past the live ones and counted only after
						// its birth-layer context is set up.
						InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0F);
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

						// A context is added alongside each new particle so the birth layer's list
						// grows with the particle list, which the update loop relies on when it
						// reads EmitterContexts[i].
						ref EmitterContext emitterContext1 = ref birthLayer.AddEmitter();

						emitterContext1.Position = particles[layer.ParticlesCount].RenderPosition;
						emitterContext1.PrevPosition = emitterContext1.Position;
						emitterContext1.Direction = particles[layer.ParticlesCount].Direction;

						emitterContext1.Color.R = particles[layer.ParticlesCount].ColorR;
						emitterContext1.Color.G = particles[layer.ParticlesCount].ColorG;
						emitterContext1.Color.B = particles[layer.ParticlesCount].ColorB;
						emitterContext1.Color.A = particles[layer.ParticlesCount].ColorA;

						emitterContext1.Size.X = particles[layer.ParticlesCount].RenderSizeX;

						emitterContext1.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
						emitterContext1.EmitCount = 0F;
						emitterContext1.LifeTime = particles[layer.ParticlesCount].LifeTime;
						// Same probability roll as for death-layer contexts.
						emitterContext1.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0F : float.MinValue;

						layer.ParticlesCount++;

						emitterContext.EmitParticleCount--;
					}
				}

				ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
				// EmissionRate acts as the seconds between timed emissions; 0 or less turns the
				// timed pass off.
				float emissionRate = environment.EmissionRate;
				if (emissionRate > 0)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[i];

						// Context age is what Duration and the emit window below are measured
						// against.
						emitterContext.ElapsedTime += timeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (emitterContext.ElapsedTime < 0) continue;
						// Duration -1 means no end; otherwise emission stops once the context is
						// older than Duration.
						if (environment.Duration == -1F || emitterContext.ElapsedTime <= environment.Duration)
						{
							// With start 0 and end 1 the window is the whole lifetime and the
							// check is skipped. Otherwise, for lifetime 2 s, start 0.25 and end
							// 0.5, emission runs only at ages 0.5 s to 1 s, and skipped frames add
							// nothing to EmitCount.
							if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
							{
								// Start duration
								float startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
								float endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;

								if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
								{
									continue;
								}
							}

							// Billing emit particles
							float emitTime = emitterContext.EmitCount + timeInSeconds;
							// EmitCount carries time not yet spent on a particle. Example: 0.02 s
							// frame, interval 0.005, carry 0: emitTime 0.02 yields four particles;
							// the first has 0.015 s left, so delta 0.75 places it three quarters
							// back along the move and it is aged 0.015 s.
							while (emitTime >= emissionRate && layer.ParticlesCount < particleLimit)
							{
								emitTime -= emissionRate;

								InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, emitTime * frameTimeRecip);
								NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

								// The new particle is aged by its leftover time. If that time
								// passes a keyframe, the particle moves on to its next keyframe as
								// a live particle does, and it is not counted only when
								// NextKeyFrame ends it.
								bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitTime);
								while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
									kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
								if (kept)
								{
									ref EmitterContext emitterContext1 = ref birthLayer.AddEmitter();

									// PrevPosition is taken before the leftover step and Position
									// after it, so the child layer sees the particle's move within
									// this frame.
									emitterContext1.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

									// The particle is advanced by its leftover time only, matching
									// the age given by ProcessLifeTime.
									StepParticle(layer.PhysicsEnvironment, physicsContext, particles + layer.ParticlesCount, emitTime);

									emitterContext1.Position = particles[layer.ParticlesCount].RenderPosition;
									emitterContext1.Direction = particles[layer.ParticlesCount].Direction;

									emitterContext1.Color.R = particles[layer.ParticlesCount].ColorR;
									emitterContext1.Color.G = particles[layer.ParticlesCount].ColorG;
									emitterContext1.Color.B = particles[layer.ParticlesCount].ColorB;
									emitterContext1.Color.A = particles[layer.ParticlesCount].ColorA;

									emitterContext1.Size.X = particles[layer.ParticlesCount].RenderSizeX;

									emitterContext1.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
									// emitTime - timeInSeconds is zero or negative; once the birth
									// layer adds a frame of the same length it equals the time
									// this particle has existed, so the child emits only for that
									// span.
									emitterContext1.EmitCount = emitTime - timeInSeconds;
									emitterContext1.LifeTime = particles[layer.ParticlesCount].LifeTime;

									emitterContext1.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0F : float.MinValue;

									layer.ParticlesCount++;
								}
							}

							// Only true when the particle limit stopped the loop; whole intervals
							// are dropped so a backlog does not burst out later, e.g. 0.023 with
							// interval 0.005 keeps 0.003.
							if (emitTime >= emissionRate)
							{
								emitTime %= emissionRate;
							}

							// The remainder is kept for the next frame.
							emitterContext.EmitCount = emitTime;
						}
					}
				}
			}
		}

		// 粒子的生命周期
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			// ElapsedTime is total age, not time within a keyframe, and the target is the start of
			// the keyframe at KeyFrameIndex. With lifetime 2 s and keyframes at 0, 0.5 and 1, a
			// particle stays at index 1 until age 1 s and at index 2 until 2 s.
			particle->ElapsedTime += timeInSeconds;

			// 粒子的生命时期尚未结束
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Only gravity and wind are multiplied by scale; StepParticle uses the other physics
		/// values unscaled.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
			Vector2D.Multiply(scale, environment.Wind, out context->Wind);
		}

		// 步进
		/// <param name="physicsEnvironment">物理环境</param>
		/// <param name="particle">粒子</param>
		/// <param name="timeInSeconds">时间（秒）</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5750856* particle, float timeInSeconds)
		{
			// Keyframe deltas are per second, so each property moves linearly and reaches its
			// target when ProcessLifeTime reports the keyframe due.
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			particle->SizeX += particle->DeltaSizeX * timeInSeconds;

			// Render size restarts from SizeX every step, so turbulence changes do not build up
			// across frames.
			particle->RenderSizeX = particle->SizeX;

			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D direction = Vector2D.Zero;
			// Radial and tangential acceleration need a direction away from the emit point; at the
			// emit point itself there is none, so both are skipped.
			if (particle->Position.X != 0F || particle->Position.Y != 0F)
			{
				Vector2D.Normalize(particle->Position, out Vector2D normalize);
				// The normal is the unit offset turned by 90 degrees, giving the tangential
				// direction.
				Vector2D normal = new Vector2D(normalize.Y, -normalize.X);

				normalize.X *= particle->RadialAccel;
				normalize.Y *= particle->RadialAccel;

				normal.X *= particle->TangentialAccel;
				normal.Y *= particle->TangentialAccel;

				direction.X = normalize.X + normal.X;
				direction.Y = normalize.Y + normal.Y;
			}

			// Gravity is added as an acceleration, with no mass term.
			direction.X += context->Gravity.X;
			direction.Y += context->Gravity.Y;

			// 磁场力
			Vector2D.Subtract(physicsEnvironment.MagneticPoint, particle->EmitPosition, out Vector2D magvec);
			// Magnetic pull is the vector from the particle's unblended world position to
			// MagneticPoint, times MagneticForce, so it grows with distance.
			Vector2D.Subtract(magvec, particle->Position, out magvec);
			magvec.X *= physicsEnvironment.MagneticForce;
			magvec.Y *= physicsEnvironment.MagneticForce;
			Vector2D.Add(direction, magvec, out direction);

			// 空气阻力方程（相减网格向量的方向）
			Vector2D.Negate(particle->Direction, out Vector2D negvec);
			// Air resistance is the velocity times -AirResistance, a linear drag.
			Vector2D.Multiply(negvec, physicsEnvironment.AirResistance, out negvec);
			Vector2D.Add(direction, negvec, out direction);
			
			// Velocity is updated first and the position then moves with the new velocity in the
			// same step.
			particle->Direction.X += direction.X * timeInSeconds;
			particle->Direction.Y += direction.Y * timeInSeconds;
			
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			
			// Wind moves the position directly and never enters the velocity, so drag does not act
			// on it.
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// Blend position:
			float mult = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

			// mult grows from 0 at birth to BlendAlphaMultiplier at the end of life; the blend
			// changes only RenderPosition, so Position and the physics run on unblended.
			Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, mult, out particle->RenderPosition);

			// ReSharper disable InconsistentNaming
			int turbulenceWorldX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
			int turbulenceWorldY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
			// ReSharper restore InconsistentNaming

			turbulenceWorldX = turbulenceWorldX < 0 ? -turbulenceWorldX : turbulenceWorldX;
			turbulenceWorldY = turbulenceWorldY < 0 ? -turbulenceWorldY : turbulenceWorldY;

			// Number of whole map tiles before the point on each axis.
			int flipIndexX = turbulenceWorldX / physicsEnvironment.TurbulenceMapImageSize.Width;
			int flipIndexY = turbulenceWorldY / physicsEnvironment.TurbulenceMapImageSize.Height;

			int turbulenceWorldMapX = turbulenceWorldX - flipIndexX * physicsEnvironment.TurbulenceMapImageSize.Width;
			int turbulenceWorldMapY = turbulenceWorldY - flipIndexY * physicsEnvironment.TurbulenceMapImageSize.Height;

			// Odd tiles are mirrored: m + (W-1-2m) = W-1-m. With width 64, x 70 is 6 in tile 1 and
			// maps to 57; x 130 is 2 in tile 2 and stays 2, so neighbouring tiles meet edge to
			// edge.
			turbulenceWorldMapX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (turbulenceWorldMapX << 1)) * (flipIndexX & 1);
			turbulenceWorldMapY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (turbulenceWorldMapY << 1)) * (flipIndexY & 1);

			// Turbulence ramps up linearly over TurbulenceFadeInTime from birth and then stays at
			// full strength.
			float fadeMult = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
			if (fadeMult > 1F)
			{
				fadeMult = 1F;
			}

			byte* ptrTurbulenceImage = (byte*)physicsEnvironment.TurbulenceMapImage;

			// 生成主效果
            // a rather useful trick to save a couple of percents for [0,255] -> [-1,1] mapping :-)
            Vector2D result;

			// The map is read row by row with Width bytes per row; X takes the byte at column x,
			// row y, and Y the same column in the mirrored row H-1-y.
			result.X = ((ptrTurbulenceImage + turbulenceWorldMapX)[turbulenceWorldMapY * physicsEnvironment.TurbulenceMapImageSize.Width]);
			result.Y = ((ptrTurbulenceImage + turbulenceWorldMapX)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - turbulenceWorldMapY) * physicsEnvironment.TurbulenceMapImageSize.Width]);
            // b/127.5 - 1 maps byte 0 to -1 and 255 to 1.
            Vector2D.Multiply(result, 1 / 127.5F, out result);
            Vector2D.Subtract(result, 1F, out result);

            // 修正波动效果的强大
            Vector2D.Multiply(result, physicsEnvironment.TurbulenceAffectPosition * fadeMult, out Vector2D vecRes);
			Vector2D.Add(particle->RenderPosition, vecRes, out particle->RenderPosition);

			// Size turbulence reuses the X sample.
			float magnitude = physicsEnvironment.TurbulenceAffectSize * fadeMult;
			particle->RenderSizeX += result.X * magnitude;
			
			// Turbulence can push the size below zero, so it is clamped at 0.
			if (particle->RenderSizeX < 0F)
			{
				particle->RenderSizeX = 0F;
			}
		}

		/// <summary>
		/// Moves the particle's target to the next keyframe and sets per-second deltas that reach
		/// it on time; returns false when no keyframe is left, which both callers treat as the end
		/// of the particle.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle)
		{
			// 如果是最后一个KeyFrame
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				// Looping needs loopback, at least two keyframes and a positive lifetime; index
				// and age restart at 0, so the particle replays from keyframe 0 toward keyframe 1.
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0F)
				{
					return false;
				}

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0F;
			}

			ref KeyFrame2 presentKeyFrame = ref keyframes[particle->KeyFrameIndex];
			// Flags of the keyframe being left decide which properties animate toward the next
			// one; the others get a zero delta and hold their value.
			ParticlesFlags flags = presentKeyFrame.UpdateFlags;

			particle->KeyFrameIndex++;
			ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];

			// recip is one over the seconds until the next keyframe starts: lifetime 2 s, next
			// keyframe at 0.5 and age 0.2 s give 1/0.8 = 1.25 per second.
			float recip = 1F / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			float randn;
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				randn = 1F - random.NextFloat() * 2F;
				float destination = nextKeyFrame.Color.R;
				// Each transition draws a new variance for its target and measures from the
				// current value; current R 0.8, target 0.2 and recip 1.25 give a delta of -0.75
				// per second.
				particle->DeltaColorR = (destination + nextKeyFrame.ColorVariance.R * randn - particle->ColorR) * recip;
			}
			else
			{
				particle->DeltaColorR = 0F;
			}

			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				randn = 1F - random.NextFloat() * 2F;
				float destination = nextKeyFrame.Color.G;
				particle->DeltaColorG = (destination + nextKeyFrame.ColorVariance.G * randn - particle->ColorG) * recip;
			}
			else
			{
				particle->DeltaColorG = 0F;
			}

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				randn = 1F - random.NextFloat() * 2F;
				float destination = nextKeyFrame.Color.B;
				particle->DeltaColorB = (destination + nextKeyFrame.ColorVariance.B * randn - particle->ColorB) * recip;
			}
			else
			{
				particle->DeltaColorB = 0F;
			}

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				randn = 1F - random.NextFloat() * 2F;
				float destination = nextKeyFrame.Color.A;
				particle->DeltaColorA = (destination + nextKeyFrame.ColorVariance.A * randn - particle->ColorA) * recip;
			}
			else
			{
				particle->DeltaColorA = 0F;
			}

			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				randn = 1F - random.NextFloat() * 2F;
				particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * randn - particle->SizeX) * recip;
			}
			else
			{
				particle->DeltaSizeX = 0F;
			}

			if ((flags & ParticlesFlags.Rotate) != 0)
			{
				randn = 1F - random.NextFloat() * 2F;
				particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * randn - particle->Rotate) * recip;
			}
			else
			{
				particle->DeltaRotate = 0F;
			}

			// One draw serves whichever branch below runs.
			randn = 1F - random.NextFloat() * 2F;

			if ((flags & ParticlesFlags.Frame) != 0)
			{
				// With the Frame flag the speed is set to reach the next keyframe's frame on time;
				// without it, the emitter's frame speed with variance is used.
				particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * randn - particle->Frame) * recip;
			}
			else
			{
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randn;
			}

			return true;
		}
	}
}
