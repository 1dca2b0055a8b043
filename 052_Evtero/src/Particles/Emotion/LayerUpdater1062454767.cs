/*
 * Advances one particle layer per frame and spawns new particles into it, keeping a birth layer
 * and a death layer in step with those particles. Update pins the layer's byte buffer as an array
 * of Particle5488712, ages each live particle with ProcessLifeTime, and moves it with StepParticle
 * until it reaches its next keyframe; NextKeyFrame then either retargets the particle or ends it.
 * Ending a particle swap-removes it and opens a death-layer emitter context from its last state,
 * while each surviving particle writes its state into the birth-layer context at its own index.
 * New particles come first from each context's pending burst count and then from a per-context
 * time accumulator, capped at the smaller of ParticleLimit and Capacity, and each new particle
 * gets its own birth-layer context. Every spawn calls InitParticle for the starting state and then
 * NextKeyFrame for the per-second rates toward keyframe 1.
 */
using Evtero.Utils;

#pragma warning disable CS0169 // The field is never used
#pragma warning disable CS0649 // Field is never assigned to, and will always have its default value
namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1062454767 : LayerUpdater
	{
		/// <summary>
		/// The size of one particle record, which is the stride the layer's ParticlesData bytes are
		/// read with.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle5488712);

		/// <summary>
		/// Fills a new particle from the layer's emitter settings and the emitting context. delta
		/// runs from 0 to 1 and places the emit point between the context's current position (0)
		/// and its previous position (1). layer.KeyFrames must have at least one entry.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
			in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
		{
			Vector2D temp, position;
			ref Emitter emitter = ref layer.Emitter;

			float formfactor;

			// Each "1 - 2r" draw turns a NextFloat value r in [0,1] into a factor in [-1,1], so
			// every value below is its base plus or minus up to its variance.
			formfactor = 1.0f - random.NextFloat() * 2.0f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * formfactor;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;

			Vector2D position_movement;
			// EmitPosition = Position + (PrevPosition - Position) * delta. For example, delta 0.25
			// puts the particle a quarter of the way back along the context's last move.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out position_movement);
			Vector2D.Multiply(in position_movement, delta, out position_movement);
			Vector2D.Add(in emitterContext.Position, in position_movement, out particle->EmitPosition);

			// The emitter function gives a shape-local offset. Position jitter and the emitter
			// offset relative to origin are then added to it before the transform.
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);

			temp.X = random.NextFloat();
			position.X += (temp.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			position.X += (emitter.EmitterPosition.X - origin.X);
			temp.Y = random.NextFloat();
			position.Y += (temp.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			position.Y += (emitter.EmitterPosition.Y - origin.Y);

			// Position is kept relative to EmitPosition and is rotated or scaled by the 2x2
			// matrix. Only RenderPosition holds the absolute point.
			particle->Position.X = transform.A * position.X + transform.B * position.Y;
			particle->Position.Y = transform.C * position.X + transform.D * position.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// The launch direction points from DirectionOrigin's negation toward the untransformed
			// offset. A zero result is left unnormalized, so the particle starts with no speed of
			// its own.
			position.X += emitter.DirectionOrigin.X;
			position.Y += emitter.DirectionOrigin.Y;

			if (position.X != 0.0f || position.Y != 0.0f)
				Vector2D.Normalize(in position, out position);

			particle->Direction.X = transform.A * position.X + transform.B * position.Y;
			particle->Direction.Y = transform.C * position.X + transform.D * position.Y;

			// Direction now has unit length, so this scaling makes its length the random speed.
			formfactor = 1.0f - random.NextFloat() * 2.0f;
			float speed = emitter.Speed + emitter.SpeedVariance * formfactor;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			formfactor = 1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * formfactor;
			formfactor = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * formfactor;

			// Part of the context's own velocity is added after the speed scaling, so
			// SpeedInheritance is not scaled by speed.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			formfactor = 1.0f - random.NextFloat() * 2.0f;
			// Each channel blends keyframe 0 with the context by the inheritance weight and then
			// adds variance. For example, ColorInheritance 0.25, keyframe R 1 and context R 0 give
			// 0.75 before variance.
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorR =
				particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * formfactor;
			formfactor = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG =
				particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * formfactor;
			formfactor = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB =
				particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * formfactor;
			formfactor = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA =
				particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * formfactor;

			formfactor = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * formfactor;
			particle->RenderSizeX = particle->SizeX;

			formfactor = 1.0f - random.NextFloat() * 2.0f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * formfactor;
			formfactor = 1.0f - random.NextFloat() * 2.0f;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * formfactor;
		}

		/// <summary>
		/// Per-frame entry point. It first ages and moves live particles, then handles burst
		/// emission, then handles timed emission. frameTime is in milliseconds.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform,
			in Vector2D scale, float frameTime)
		{
			// For example, 16 ms becomes 0.016 s, and invDelta becomes 62.5. invDelta turns a
			// leftover time into a fraction of this frame.
			float timeInSeconds = frameTime * 0.001f;
			float invDelta = 1.0f / timeInSeconds;
			layer.ElapsedTime += timeInSeconds;

			// Pins the managed byte array so the particle pointer stays valid for the whole
			// update.
			fixed (byte* bufferPtr = layer.ParticlesData)
			{
				Particle5488712* particlesBuffer = (Particle5488712*)bufferPtr;
				Layer birthLayer = layer.BirthLayer;
				Layer deathLayer = layer.DeathLayer;

				// The scaled gravity and wind and the layer's elapsed time are computed once and
				// shared by every StepParticle call in this frame.
				PhysicsEnvironmentContext* physicsEnvContext = stackalloc PhysicsEnvironmentContext[1];
				physicsEnvContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvContext);

				for (int j = 0; j < layer.ParticlesCount; j++)
				{
					// While the particle's age is still below its target keyframe's start time, it
					// just moves. Otherwise it has reached the keyframe and must be retargeted or
					// ended.
					if (ProcessLifeTime(&particlesBuffer[j], layer.KeyFrames, timeInSeconds))
						StepParticle(in layer.PhysicsEnvironment, physicsEnvContext, &particlesBuffer[j], timeInSeconds);
					else
					{
						// A false result means the particle is finished: it has passed its last
						// keyframe and does not loop.
						bool reset = NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesBuffer[j]);
						if (!reset)
						{
							// remove
							birthLayer.RemoveEmitter(j);

							{
								// emit death emitter
								ref EmitterContext emitterRef = ref deathLayer.AddEmitter();

								// The death context starts at the particle's final render state.
								// Setting PrevPosition equal to Position makes every death
								// particle's interpolation land on the same point.
								emitterRef.Position = particlesBuffer[j].RenderPosition;
								emitterRef.PrevPosition = emitterRef.Position;
								emitterRef.Direction = particlesBuffer[j].Direction;
								emitterRef.Color.R = particlesBuffer[j].ColorR;
								emitterRef.Color.G = particlesBuffer[j].ColorG;
								emitterRef.Color.B = particlesBuffer[j].ColorB;
								emitterRef.Color.A = particlesBuffer[j].ColorA;
								emitterRef.Size.X = particlesBuffer[j].RenderSizeX;
								// InitialParticleCount is the burst that the death layer's burst
								// loop will spawn from this context.
								emitterRef.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
								emitterRef.EmitCount = 0.0f;
								emitterRef.LifeTime = particlesBuffer[j].LifeTime;
								// float.MinValue is so negative that adding frame times never
								// makes ElapsedTime reach zero. A failed roll therefore leaves the
								// context with only its initial burst.
								emitterRef.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
							}

							// Swap-remove: the last particle is copied into slot j, so the order
							// of particles is not kept.
							layer.ParticlesCount--;
							particlesBuffer[j] = particlesBuffer[layer.ParticlesCount];
						}
						else
						{
							// This cancels the time that ProcessLifeTime adds again when slot j is
							// run a second time, so the particle is not aged twice this frame.
							particlesBuffer[j].ElapsedTime -= timeInSeconds;
						}
						// Runs slot j again, either for the retargeted particle or for the
						// particle moved into it.
						j--;
						continue;
					}

					// The birth layer's contexts are read with the same index as the particles, so
					// particle j feeds context j.
					ref EmitterContext emitter = ref birthLayer.EmitterContexts[j];
					// Keeping the old position as PrevPosition lets the birth layer spread its
					// emissions along this frame's move.
					emitter.PrevPosition = emitter.Position;
					emitter.Position = particlesBuffer[j].RenderPosition;
					emitter.Direction = particlesBuffer[j].Direction;
					emitter.Color.R = particlesBuffer[j].ColorR;
					emitter.Color.G = particlesBuffer[j].ColorG;
					emitter.Color.B = particlesBuffer[j].ColorB;
					emitter.Color.A = particlesBuffer[j].ColorA;
					emitter.Size.X = particlesBuffer[j].RenderSizeX;
				}

				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				EmitterContext[] emitters = layer.EmitterContexts;

				// The cap is the smaller of the configured limit and the buffer capacity, so
				// writes at ParticlesCount stay inside the buffer.
				uint emitLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (emitLimit > layer.Capacity)
					emitLimit = (uint)layer.Capacity;

				// Burst pass. Each context spawns its pending EmitParticleCount at its current
				// position. Any count left when the cap is reached stays on the context for a
				// later frame.
				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref EmitterContext emitter = ref emitters[i];
					while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < emitLimit)
					{
						InitParticle(random, layer, ref emitter, in origin, in transform, &particlesBuffer[layer.ParticlesCount], 0);
						// This sets the rates toward keyframe 1. Its result is not checked here.
						NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesBuffer[layer.ParticlesCount]);

						// emit to birth
						{
							ref EmitterContext bemitter = ref birthLayer.AddEmitter();
							bemitter.Position = particlesBuffer[layer.ParticlesCount].RenderPosition;
							bemitter.PrevPosition = bemitter.Position;
							bemitter.Direction = particlesBuffer[layer.ParticlesCount].Direction;
							bemitter.Color.R = particlesBuffer[layer.ParticlesCount].ColorR;
							bemitter.Color.G = particlesBuffer[layer.ParticlesCount].ColorG;
							bemitter.Color.B = particlesBuffer[layer.ParticlesCount].ColorB;
							bemitter.Color.A = particlesBuffer[layer.ParticlesCount].ColorA;
							bemitter.Size.X = particlesBuffer[layer.ParticlesCount].RenderSizeX;
							// Each new particle opens its own birth-layer context with that
							// layer's initial burst.
							bemitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
							bemitter.EmitCount = 0.0f;
							bemitter.LifeTime = particlesBuffer[layer.ParticlesCount].LifeTime;
							bemitter.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
						}

						layer.ParticlesCount++;
						emitter.EmitParticleCount--;
					}
				}

				ref EmitterEnvironment environment = ref layer.EmitterEnvironment;

				// emit contexts
				float interval = environment.EmissionRate;
				// EmissionRate is used as seconds between particles, because it is compared
				// against accumulated seconds. A value of zero or less turns timed emission off.
				if (interval > 0)
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext emitter = ref emitters[i];
						// The context's age moves forward even when the duration or window checks
						// below skip emission.
						float emitElapsedTime = emitter.ElapsedTime += timeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (emitElapsedTime < 0) continue;

						// A Duration of -1 means the context emits for as long as it lives.
						if (environment.Duration == -1.0f || emitElapsedTime <= environment.Duration)
						{
							// The window check runs only when the window differs from the full
							// 0-to-1 span. Outside the window, EmitCount is not updated, so no
							// emission time builds up.
							if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
							{
								float startTime = environment.StartEmitTimePercent * emitter.LifeTime;
								float endTime = environment.EndEmitTimePercent * emitter.LifeTime;

								if (emitter.ElapsedTime < startTime || emitter.ElapsedTime > endTime)
									continue;
							}

							// k is the emission time owed so far. Each particle uses up one
							// interval, and the k left over is that particle's age within this
							// frame.
							float k = emitter.EmitCount + timeInSeconds;
							while (k >= interval && layer.ParticlesCount < emitLimit)
							{
								k -= interval;
								// For example, with a frame of 0.016 s, an interval of 0.005 s and
								// EmitCount 0, the particles get k = 0.011, 0.006 and 0.001. That
								// is delta 0.6875, 0.375 and 0.0625, so older particles start
								// nearer PrevPosition. The 0.001 s left over carries to the next
								// frame.
								InitParticle(random, layer, ref emitter, in origin, in transform, &particlesBuffer[layer.ParticlesCount], k * invDelta);
								NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesBuffer[layer.ParticlesCount]);

								// The new particle is aged by its leftover time k so particles
								// emitted within one frame don't bunch. If that time passes a
								// keyframe, the particle moves on to its next keyframe as a live
								// particle does, and it is not counted only when NextKeyFrame ends
								// it.
								bool kept = ProcessLifeTime(&particlesBuffer[layer.ParticlesCount], layer.KeyFrames, k);
								// Each successful retarget is followed by a check at zero extra
								// time. This repeats until the particle sits before its target
								// keyframe or NextKeyFrame ends it.
								while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesBuffer[layer.ParticlesCount]))
									kept = ProcessLifeTime(&particlesBuffer[layer.ParticlesCount], layer.KeyFrames, 0);
								if (kept)
								{
									// emit to birth
									ref EmitterContext bemitter = ref birthLayer.AddEmitter();
									// PrevPosition is taken before the particle moves by its age k
									// and Position after, so the birth context covers that first
									// partial step.
									bemitter.PrevPosition = particlesBuffer[layer.ParticlesCount].RenderPosition;
									StepParticle(in layer.PhysicsEnvironment, physicsEnvContext, &particlesBuffer[layer.ParticlesCount], k);
									bemitter.Position = particlesBuffer[layer.ParticlesCount].RenderPosition;
									bemitter.Direction = particlesBuffer[layer.ParticlesCount].Direction;
									bemitter.Color.R = particlesBuffer[layer.ParticlesCount].ColorR;
									bemitter.Color.G = particlesBuffer[layer.ParticlesCount].ColorG;
									bemitter.Color.B = particlesBuffer[layer.ParticlesCount].ColorB;
									bemitter.Color.A = particlesBuffer[layer.ParticlesCount].ColorA;
									bemitter.Size.X = particlesBuffer[layer.ParticlesCount].RenderSizeX;
									bemitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
									// This makes the birth context's accumulator equal to this
									// particle's age k once the next full frame time is added to
									// it.
									bemitter.EmitCount = k - timeInSeconds;
									bemitter.LifeTime = particlesBuffer[layer.ParticlesCount].LifeTime;
									bemitter.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

									layer.ParticlesCount++;
								}
							}
							// This only applies when the cap stopped emission. The backlog drops
							// to less than one interval, for example k 0.023 with interval 0.005
							// becomes 0.003, instead of coming out as a burst later.
							if (k >= interval) k %= interval;
							emitter.EmitCount = k;
						}
					}
			}
		}

		/// <summary>
		/// Adds the time to the particle's age and reports whether the age is still below the start
		/// of the keyframe at KeyFrameIndex. That keyframe is the current target, because
		/// NextKeyFrame has already moved the index forward. For example, with LifeTime 2 and
		/// StartTimePercent 0.5, this returns false once the age reaches 1.0.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			if (particle->ElapsedTime >= keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime)
				return false;
			return true;
		}

		/// <summary>
		/// Scales the layer's gravity and wind by the scale vector into the per-frame context.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
			PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Advances one particle by timeInSeconds. Colour, size and frame move at their per-second
		/// rates, velocity then position use the summed accelerations, and RenderPosition is
		/// rebuilt from the result.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context,
			Particle5488712* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			// RenderSizeX is reset from SizeX here, so the turbulence size change below never
			// builds up across frames.
			particle->RenderSizeX = particle->SizeX;
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D acceleration = Vector2D.Zero;

			// Radial and tangential acceleration use the offset from the emit point. They are
			// skipped at a zero offset, where that offset has no direction.
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				Vector2D vectorXX2, vectorYY2;

				Vector2D.Normalize(in particle->Position, out vectorYY2);
				// (y, -x) is the radial unit vector turned a quarter turn, which gives the
				// tangential direction.
				vectorXX2 = new Vector2D(vectorYY2.Y, -(vectorYY2.X));

				vectorYY2.X *= particle->RadialAccel;
				vectorYY2.Y *= particle->RadialAccel;
				vectorXX2.X *= particle->TangentialAccel;
				vectorXX2.Y *= particle->TangentialAccel;

				acceleration.X = vectorYY2.X + vectorXX2.X;
				acceleration.Y = vectorYY2.Y + vectorXX2.Y;
			}

			acceleration.X += context->Gravity.X;
			acceleration.Y += context->Gravity.Y;

			Vector2D vector2;

			// This pull grows with the distance from the particle's absolute position to
			// MagneticPoint.
			vector2.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) *
						physicsEnvironment.MagneticForce;
			vector2.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) *
						physicsEnvironment.MagneticForce;
			Vector2D.Add(in acceleration, in vector2, out acceleration);

			// Drag is proportional to velocity and acts against it.
			vector2.X = -(particle->Direction.X) * physicsEnvironment.AirResistance;
			vector2.Y = -(particle->Direction.Y) * physicsEnvironment.AirResistance;
			Vector2D.Add(in acceleration, in vector2, out acceleration);

			// Velocity is updated before position, so the position step uses the new velocity.
			particle->Direction.X += acceleration.X * timeInSeconds;
			particle->Direction.Y += acceleration.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// Wind moves the position directly and does not build up in the velocity.
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			// RenderPosition is recomputed from EmitPosition + Position, so the blend and
			// turbulence offsets below affect only this frame's drawn point.
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// The blend toward BlendPosition grows with the particle's age as a fraction of its
			// lifetime, times BlendAlphaMultiplier.
			float blendFactor = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendFactor,
				out particle->RenderPosition);

			// turbulence field
			int x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
			int y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

			// Negative sample coordinates are mirrored to positive ones before tiling.
			x = x < 0 ? -x : x;
			y = y < 0 ? -y : y;

			// This splits each coordinate into a tile number and a position inside the tile.
			int positionTurbulenceX = x / physicsEnvironment.TurbulenceMapImageSize.Width;
			int positionTurbulenceY = y / physicsEnvironment.TurbulenceMapImageSize.Height;
			int turbulenceX = x - positionTurbulenceX * physicsEnvironment.TurbulenceMapImageSize.Width;
			int turbulenceY = y - positionTurbulenceY * physicsEnvironment.TurbulenceMapImageSize.Height;
			// In odd tiles the coordinate is flipped to size - 1 - t, so neighbouring tiles mirror
			// each other. For example, width 64 and x 70 give tile 1, t 6, and a sampled column of
			// 57.
			turbulenceX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (turbulenceX << 1)) *
							(positionTurbulenceX & 1);
			turbulenceY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (turbulenceY << 1)) *
							(positionTurbulenceY & 1);

			// Turbulence ramps up linearly over TurbulenceFadeInTime and then stays at full
			// strength.
			float turbulenceFadeInCurrent = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
			if (turbulenceFadeInCurrent > 1.0f)
				turbulenceFadeInCurrent = 1.0f;

			byte* turbulenceMapImage = (byte*)physicsEnvironment.TurbulenceMapImage;
			Vector2D apply, offset;
			// X reads the map at (column, row), and Y reads the same column with the row flipped
			// vertically.
			apply.X = turbulenceMapImage[turbulenceX + turbulenceY * physicsEnvironment.TurbulenceMapImageSize.Width];
			apply.Y = turbulenceMapImage[turbulenceX + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - turbulenceY) *
				physicsEnvironment.TurbulenceMapImageSize.Width];
			// Bytes 0..255 map to -1..1. For example, 0 gives -1 and 255 gives 1.
			Vector2D.Multiply(in apply, 1.0f / 255.0f * 2.0f, out apply);
			Vector2D.Subtract(in apply, 1.0f, out apply);

			Vector2D.Multiply(in apply, physicsEnvironment.TurbulenceAffectPosition * turbulenceFadeInCurrent, out offset);
			Vector2D.Add(in particle->RenderPosition, in offset, out particle->RenderPosition);

			float scaleRenderSizeX = physicsEnvironment.TurbulenceAffectSize * turbulenceFadeInCurrent;
			particle->RenderSizeX += apply.X * scaleRenderSizeX;

			// The turbulence change can push the size below zero, so it is clamped at zero.
			if (particle->RenderSizeX < 0)
				particle->RenderSizeX = 0.0f;
		}

		/// <summary>
		/// Moves the particle's target to the next keyframe and sets per-second rates that reach
		/// that keyframe's randomized values when the particle's age gets to its start time. It
		/// returns false only when the particle should end.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes,
			Particle5488712* particle)
		{
			// At the last key frame the particle ends unless the emitter loops and it has a
			// lifetime. Looping restarts it at key frame 0 with zero age.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
					return false;
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0f;
			}

			// The update flags come from the keyframe being left, while the target values come
			// from the one after it.
			ref KeyFrame2 refKeyFrame = ref keyframes[particle->KeyFrameIndex];
			ParticlesFlags flags = refKeyFrame.UpdateFlags;

			particle->KeyFrameIndex++;

			float formfactor, prepartedInterval, color;

			ref KeyFrame2 refNextKeyFrame = ref keyframes[particle->KeyFrameIndex];
			// This is the reciprocal of the seconds left until the target keyframe starts. For
			// example, LifeTime 2, StartTimePercent 0.5 and age 0.2 leave 0.8 s, so moving from R
			// 0.2 to R 1 needs a rate of 1.0 per second.
			prepartedInterval = 1.0f / (refNextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			// A channel whose flag is off gets a zero rate and holds its value until the next
			// keyframe.
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				formfactor = 1.0f - random.NextFloat() * 2.0f;
				color = refNextKeyFrame.Color.R;
				particle->DeltaColorR = (color + refNextKeyFrame.ColorVariance.R * formfactor - particle->ColorR) *
										prepartedInterval;
			}
			else
				particle->DeltaColorR = 0.0f;

			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				formfactor = 1.0f - random.NextFloat() * 2.0f;
				color = refNextKeyFrame.Color.G;
				particle->DeltaColorG = (color + refNextKeyFrame.ColorVariance.G * formfactor - particle->ColorG) *
										prepartedInterval;
			}
			else
				particle->DeltaColorG = 0.0f;

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				formfactor = 1.0f - random.NextFloat() * 2.0f;
				color = refNextKeyFrame.Color.B;
				particle->DeltaColorB = (color + refNextKeyFrame.ColorVariance.B * formfactor - particle->ColorB) *
										prepartedInterval;
			}
			else
				particle->DeltaColorB = 0.0f;

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				formfactor = 1.0f - random.NextFloat() * 2.0f;
				color = refNextKeyFrame.Color.A;
				particle->DeltaColorA = (color + refNextKeyFrame.ColorVariance.A * formfactor - particle->ColorA) *
										prepartedInterval;
			}
			else
				particle->DeltaColorA = 0.0f;

			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				formfactor = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = (refNextKeyFrame.Size.X + refNextKeyFrame.SizeVariance.X * formfactor - particle->SizeX) *
					prepartedInterval;
			}
			else
				particle->DeltaSizeX = 0.0f;

			// The random draw is made whether or not the Frame flag is set. When the flag is off,
			// the frame speed falls back to the emitter's randomized speed.
			formfactor = 1.0f - random.NextFloat() * 2.0f;
			if ((flags & ParticlesFlags.Frame) != 0)
				particle->FrameSpeed = (refNextKeyFrame.Frame +
										refNextKeyFrame.FrameVariance * formfactor - particle->Frame) * prepartedInterval;
			else
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * formfactor;
			return true;
		}
	}
}
