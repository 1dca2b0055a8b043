/*
 * Advances one particle layer by one frame: it ages and moves the live particles, moves them
 * through their keyframes, removes the ones that finish, and spawns new ones from the layer's
 * emitter contexts. Particles live in the raw byte buffer layer.ParticlesData, read as an array of
 * Particle7848008, and the code reads birthLayer.EmitterContexts at the same index i as the
 * particle. Each frame copies a particle's state into that context, and a finished particle seeds
 * a new deathLayer context. Spawning runs in two passes: a burst that drains each context's
 * EmitParticleCount, then timed emission that uses EmitCount to carry leftover seconds into the
 * next frame. Every spawn calls InitParticle and then NextKeyFrame, which sets the per-second
 * deltas that StepParticle applies.
 */
namespace Evtero.Particles.Emotion
{
	public class LayerUpdater2121778671 : LayerUpdater
	{
		/// <summary>
		/// Byte size of one particle record, which is the stride of the buffer that Update reads as
		/// Particle7848008 entries.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle7848008);

		protected unsafe void InitParticle(Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
		{
			Vector2D pos;

			ref var emitter = ref layer.Emitter;
			// Maps a draw r to 1 - 2r, a signed factor for variances; for example r = 0.25 gives
			// 0.5 and r = 0.75 gives -0.5.
			var randomscalar = 1.0f - random.NextFloat() * 2.0f;

			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomscalar;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;

			// EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 spawns at
			// the context's current position and delta 1 spawns at the previous one; for example
			// Position (10,0), PrevPosition (0,0) and delta 0.25 give (7.5,0).
			Vector2D deltaDif = default;
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaDif);
			Vector2D.Multiply(in deltaDif, delta, out deltaDif);
			Vector2D.Add(in emitterContext.Position, in deltaDif, out particle->EmitPosition);

			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out pos);

			randomscalar = random.NextFloat();
			// Adds a signed random spread on each axis, then moves the offset by the emitter's
			// position measured from origin.
			pos.X += (randomscalar * 2.0f - 1.0f) * emitter.PositionVariance.X;
			pos.X += emitter.EmitterPosition.X - origin.X;
			randomscalar = random.NextFloat();
			pos.Y += (randomscalar * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			pos.Y += emitter.EmitterPosition.Y- origin.Y;

			// Applies the 2x2 matrix A,B,C,D with no translation; Position stays an offset from
			// EmitPosition, and RenderPosition is their sum.
			particle->Position.X = (transform.A * pos.X + transform.B * pos.Y);
			particle->Position.Y = (transform.C * pos.X + transform.D * pos.Y);

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// The launch direction is the offset pushed by DirectionOrigin; a zero result is not
			// normalized, so the particle gets no launch speed and moves only through inherited
			// context motion.
			pos.X = pos.X + emitter.DirectionOrigin.X;
			pos.Y = pos.Y + emitter.DirectionOrigin.Y;

			if (pos.X != 0.0f || pos.Y != 0.0f)
			{
				Vector2D.Normalize(in pos, out pos);
			}

			particle->Direction.X = (transform.A * pos.X + transform.B * pos.Y);
			particle->Direction.Y = (transform.C * pos.X + transform.D * pos.Y);

			// Scales the unit direction by Speed plus or minus SpeedVariance; a negative result
			// sends the particle the other way.
			randomscalar = 1.0f - random.NextFloat() * 2.0f;
			var scalar = emitter.Speed + emitter.SpeedVariance * randomscalar;
			particle->Direction.X = particle->Direction.X * scalar;
			particle->Direction.Y = particle->Direction.Y * scalar;

			randomscalar = 1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomscalar;

			randomscalar = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomscalar;

			// Adds the emitting context's own motion scaled by SpeedInheritance, so particles from
			// a moving emitter keep part of its velocity.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			randomscalar = 1.0f - random.NextFloat() * 2.0f;
			// Each channel mixes keyframe 0 with the context value by ColorInheritance and then
			// adds variance; for example keyframe R 1.0, context R 0.0 and inheritance 0.25 give
			// 0.75 before variance. KeyFrames must hold at least one entry.
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomscalar;


			randomscalar = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomscalar;

			randomscalar = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomscalar;

			randomscalar = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomscalar;

			randomscalar = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomscalar;
			// RenderSize starts equal to Size; StepParticle keeps it equal after each step.
			particle->RenderSizeX = particle->SizeX;

			randomscalar = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeY = layer.KeyFrames[0].Size.Y;
			particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
			particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * randomscalar;
			particle->RenderSizeY = particle->SizeY;

			randomscalar = 1.0f - random.NextFloat() * 2.0f;
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * randomscalar;

			randomscalar = 1.0f - random.NextFloat() * 2.0f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomscalar;

			randomscalar = 1.0f - random.NextFloat() * 2.0f;
			// This frame speed is kept only when NextKeyFrame finds no Frame flag; otherwise
			// NextKeyFrame replaces it with a rate toward the next keyframe's frame.
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomscalar;
		}

		public override unsafe void Update(Layer layer, Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime is taken in milliseconds; 16 gives 0.016 seconds.
			var timeInSeconds = frameTime * 0.001f;
			// Turns a leftover time into a fraction of this frame for InitParticle's position
			// blend; 0.004 s left of a 0.016 s frame gives 0.25.
			var multiplier = 1.0f / timeInSeconds;

			layer.ElapsedTime += timeInSeconds;

			fixed (byte* pd = layer.ParticlesData)
			{
				var particles = (Particle7848008*)pd;
				var birthLayer = layer.BirthLayer;
				var deathLayer = layer.DeathLayer;

				// One scratch context per call holds gravity and wind after scaling by scale, so
				// the scaling is done once per frame and not once per particle.
				var context = stackalloc PhysicsEnvironmentContext[1];
				context->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);

				for (var i = 0; i < layer.ParticlesCount; i++)
				{
					// True while the particle is still before the start time of the keyframe it is
					// moving toward; only then does it get a physics step.
					if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
					{
						StepParticle(in layer.PhysicsEnvironment, context, &particles[i], timeInSeconds);
					}
					else
					{
						// NextKeyFrame returns false when the particle has no keyframe left and
						// does not loop, which ends the particle.
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
						{
							// The finished particle hands its final state to a new death-layer
							// context, which then bursts InitialParticleCount particles of its
							// own.
							birthLayer.RemoveEmitter(i);
							ref var deathEmitterContext = ref deathLayer.AddEmitter();

							deathEmitterContext.Position = particles[i].RenderPosition;
							deathEmitterContext.PrevPosition = deathEmitterContext.Position;
							deathEmitterContext.Direction = particles[i].Direction;
							deathEmitterContext.Color.R = particles[i].ColorR;
							deathEmitterContext.Color.G = particles[i].ColorG;
							deathEmitterContext.Color.B = particles[i].ColorB;
							deathEmitterContext.Color.A = particles[i].ColorA;

							deathEmitterContext.Size.X = particles[i].RenderSizeX;
							deathEmitterContext.Size.Y = particles[i].RenderSizeY;
							deathEmitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
							deathEmitterContext.EmitCount = 0.0f;
							deathEmitterContext.LifeTime = particles[i].LifeTime;
							// The probability roll decides whether the new context may emit over
							// time; with EmitProbability 0.3 a draw of 0.2 starts it at 0 and a
							// draw of 0.5 gives float.MinValue.
							deathEmitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

							// Removes by moving the last particle into slot i; that moved particle
							// has not been updated yet this frame.
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// Takes back the time ProcessLifeTime just added, so the slot's repeat
							// pass adds it once against the new keyframe.
							particles[i].ElapsedTime -= timeInSeconds;
						}

						// Runs slot i again, either for the particle moved in or for the same
						// particle under its new keyframe. If the removed particle was the last
						// one, the loop ends on the next check.
						i--;
						continue;
					}

					// Copies the particle's state into the matching birth context. Shifting
					// Position into PrevPosition first gives the birth layer a segment along which
					// to spread its spawns.
					ref var emitterContext = ref birthLayer.EmitterContexts[i];
					emitterContext.PrevPosition = emitterContext.Position;
					emitterContext.Position = particles[i].RenderPosition;
					emitterContext.Direction = particles[i].Direction;
					emitterContext.Color.R = particles[i].ColorR;
					emitterContext.Color.G = particles[i].ColorG;
					emitterContext.Color.B = particles[i].ColorB;
					emitterContext.Color.A = particles[i].ColorA;
					emitterContext.Size.X = particles[i].RenderSizeX;
					emitterContext.Size.Y = particles[i].RenderSizeY;
				}

				// Called once before any spawn in this frame, ahead of the Emit calls that
				// InitParticle makes.
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

				var emitterContexts = layer.EmitterContexts;

				// The cast to uint makes a negative ParticleLimit a very large value, and the
				// clamp then brings it down to Capacity.
				var limiter = (uint)layer.EmitterEnvironment.ParticleLimit;

				if (limiter > layer.Capacity)
				{
					limiter = layer.Capacity;
				}

				// Burst pass: each context drains its pending EmitParticleCount until the layer is
				// full; any count that does not fit waits for later frames. These particles spawn
				// at the current position (delta 0) and get no physics step this frame.
				for (var i = 0; i < layer.EmittersCount; i++)
				{
					ref var emitterContext = ref emitterContexts[i];

					while (
						(emitterContext.EmitParticleCount > 0) &&
						(layer.ParticlesCount < limiter))
					{
						InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0.0f);
						// Sets deltas from keyframe 0 toward keyframe 1; the return value is
						// ignored, so the particle is counted even if it has no next keyframe.
						NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

						ref var birthEmitterContext = ref birthLayer.AddEmitter();

						birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
						birthEmitterContext.PrevPosition = birthEmitterContext.Position;
						birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
						birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
						birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
						birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
						birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;

						birthEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
						birthEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
						birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
						birthEmitterContext.EmitCount = 0.0f;
						birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
						birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

						layer.ParticlesCount++;

						emitterContext.EmitParticleCount--;
					}
				}

				ref var environment = ref layer.EmitterEnvironment;
				var emitRate = environment.EmissionRate;

				if (emitRate > 0.0f)
				{
					for (var i = 0; i < layer.EmittersCount; i++)
					{
						ref var emitterContext = ref emitterContexts[i];
						// The context's age grows by the frame time and also drives the Duration
						// and emit-window checks below.
						var time = emitterContext.ElapsedTime += timeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (time < 0) continue;

						// Duration -1 means emit without a time limit.
						if ((environment.Duration == -1.0f) || (time <= environment.Duration))
						{
							// The emit window is a fraction of the context's LifeTime, and the
							// default 0 to 1 skips the check; for example LifeTime 2 with 0.25 to
							// 0.5 emits only between 0.5 s and 1 s of age.
							if ((environment.StartEmitTimePercent != 0.0f) || (environment.EndEmitTimePercent != 1.0f))
							{
								var startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
								var endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;

								if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
								{
									continue;
								}
							}

							// emitRate works as seconds between particles. With EmitCount 0.01, a
							// 0.016 s frame and a rate of 0.01, deltaTime is 0.026; the loop
							// spawns at 0.016 and at 0.006 left, then carries 0.006.
							var deltaTime = emitterContext.EmitCount + timeInSeconds;

							while (
								(deltaTime >= emitRate) && 
								(layer.ParticlesCount < limiter))
							{
								deltaTime -= emitRate;
								// The leftover deltaTime is how long ago in this frame the
								// particle was born. An older particle gets a larger fraction,
								// which places it nearer PrevPosition.
								InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], deltaTime * multiplier);
								NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
								// The new particle is aged by its leftover time. If that passes a
								// keyframe, it moves on to its next keyframe as a live particle
								// does, and it is not counted only when NextKeyFrame ends it.
								bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, deltaTime);
								while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
									kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
								// A particle that was not kept leaves ParticlesCount unchanged, so
								// the next spawn in this loop writes over its slot.
								if (kept)
								{
									ref var birthEmitterContext = ref birthLayer.AddEmitter();

									// PrevPosition is taken before the catch-up step and Position
									// after it, so the birth context covers the path travelled
									// during the leftover time.
									birthEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

									StepParticle(in layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], deltaTime);

									birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
									birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
									birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
									birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
									birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
									birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;

									birthEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
									birthEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
									birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
									// Negative by the part of the frame before this particle's
									// birth, so adding one full frame gives deltaTime, the
									// particle's actual age.
									birthEmitterContext.EmitCount = deltaTime - timeInSeconds;
									birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
									birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
									layer.ParticlesCount++;
								}
							}

							// Reached only when the limit stopped the loop; the backlog is cut to
							// under one interval instead of being carried. For example 0.035 with
							// a rate of 0.01 leaves 0.005.
							if (deltaTime >= emitRate)
							{
								deltaTime %= emitRate;
							}

							emitterContext.EmitCount = deltaTime;
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the time and compares the age with the start time of the keyframe at KeyFrameIndex,
		/// which after NextKeyFrame is the one being moved toward.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return (particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			// Gravity and wind are multiplied by scale, so the physics follows the layer's scale.
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Moves color, size, rotation and frame along the rates that NextKeyFrame set, then
		/// integrates motion: velocity takes the acceleration first, and position then uses the new
		/// velocity.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7848008* particle, float timeInSeconds)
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

			var acceleration = Vector2D.Zero;

			// Radial and tangential acceleration need a direction away from the emit point; at
			// offset zero that direction is undefined, so they are skipped.
			if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
			{
				Vector2D vec1 = default;
				Vector2D.Normalize(in particle->Position, out vec1);
				// (y, -x) is the radial unit vector turned a quarter turn, which gives the
				// tangential direction.
				var vec2 = new Vector2D(vec1.Y, -vec1.X);

				vec1.X = vec1.X * particle->RadialAccel;
				vec1.Y = vec1.Y * particle->RadialAccel;

				vec2.X = vec2.X * particle->TangentialAccel;
				vec2.Y = vec2.Y * particle->TangentialAccel;

				acceleration.X = vec1.X + vec2.X;
				acceleration.Y = vec1.Y + vec2.Y;
			}

			acceleration.X = acceleration.X + context->Gravity.X;
			acceleration.Y = acceleration.Y + context->Gravity.Y;

			Vector2D vec;
			// The magnetic pull grows linearly with the distance from the particle's true position
			// to MagneticPoint.
			vec.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			vec.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

			Vector2D.Add(in acceleration, in vec, out acceleration);

			// Drag is proportional to velocity and points against it.
			vec.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			vec.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

			Vector2D.Add(in acceleration, in vec, out acceleration);

			particle->Direction.X += acceleration.X * timeInSeconds;
			particle->Direction.Y += acceleration.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// Wind moves position directly and does not build up in the velocity.
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// The Mix weight is the age fraction times BlendAlphaMultiplier; for example age 1 of
			// LifeTime 4 with a multiplier of 0.5 gives 0.125.
			var blend = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blend, out particle->RenderPosition);

			// The Bezier offset is sampled at the age fraction and added only to RenderPosition,
			// so later physics steps do not see it.
			var percent = particle->ElapsedTime / particle->LifeTime;
			Vector2D interpolation = default;
			Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, percent, out interpolation);
			Vector2D.Add(in particle->RenderPosition, in interpolation, out particle->RenderPosition);
		}

		/// <summary>
		/// Moves the particle to the next keyframe and sets per-second rates that reach that
		/// keyframe's randomized targets by its start time. Returns false only at the last keyframe
		/// when looping is not allowed.
		/// </summary>
		protected unsafe bool NextKeyFrame(Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
		{
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				// Looping needs Loopback, at least two keyframes and a positive LifeTime; it
				// restarts the particle's age at keyframe 0.
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
				{
					return false;
				}

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0f;
			}

			ref var localKeyFrame = ref keyframes[particle->KeyFrameIndex];
			var flags = localKeyFrame.UpdateFlags;

			particle->KeyFrameIndex++;

			var scalar = 0.0f;

			ref var localNextKeyFrame = ref keyframes[particle->KeyFrameIndex];

			// The inverse of the seconds left until the next keyframe starts; for example LifeTime
			// 2, StartTimePercent 0.5 and ElapsedTime 0.2 leave 0.8 s, which gives 1.25.
			var time = 1.0f / (localNextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			// Only flagged channels draw a random number, so changing UpdateFlags shifts every
			// later draw from the shared generator. Unflagged channels get a zero rate and hold
			// their value.
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				scalar = 1.0f - random.NextFloat() * 2.0f;
				var colorr = localNextKeyFrame.Color.R;
				// For example ColorR 0.2 with target 1.0 and time 1.25 gives 1.0 per second, which
				// reaches the target in 0.8 s.
				particle->DeltaColorR = (colorr + localNextKeyFrame.ColorVariance.R * scalar - particle->ColorR) * time;
			}
			else
			{
				particle->DeltaColorR = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				scalar = 1.0f - random.NextFloat() * 2.0f;
				var colorg = localNextKeyFrame.Color.G;
				particle->DeltaColorG = (colorg + localNextKeyFrame.ColorVariance.G * scalar - particle->ColorG) * time;
			}
			else
			{
				particle->DeltaColorG = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				scalar = 1.0f - random.NextFloat() * 2.0f;
				var colorb = localNextKeyFrame.Color.B;
				particle->DeltaColorB = (colorb + localNextKeyFrame.ColorVariance.B * scalar - particle->ColorB) * time;
			}
			else
			{
				particle->DeltaColorB = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				scalar = 1.0f - random.NextFloat() * 2.0f;
				var colora = localNextKeyFrame.Color.A;
				particle->DeltaColorA = (colora + localNextKeyFrame.ColorVariance.A * scalar - particle->ColorA) * time;
			}
			else
			{
				particle->DeltaColorA = 0.0f;
			}

			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				scalar = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = (localNextKeyFrame.Size.X + localNextKeyFrame.SizeVariance.X * scalar - particle->SizeX) * time;
			}
			else
			{
				particle->DeltaSizeX = 0.0f;
			}

			if ((flags & ParticlesFlags.SizeY) != 0)
			{
				scalar = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeY = (localNextKeyFrame.Size.Y + localNextKeyFrame.SizeVariance.Y * scalar - particle->SizeY) * time;
			}
			else
			{
				particle->DeltaSizeY = 0.0f;
			}

			if ((flags & ParticlesFlags.Rotate) != 0)
			{
				scalar = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaRotate = (localNextKeyFrame.Rotate + localNextKeyFrame.RotateVariance * scalar - particle->Rotate) * time;
			}
			else
			{
				particle->DeltaRotate = 0.0f;
			}

			// Drawn whether or not the Frame flag is set, so every call uses at least one random
			// value.
			scalar = 1.0f - random.NextFloat() * 2.0f;

			if ((flags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (localNextKeyFrame.Frame + localNextKeyFrame.FrameVariance * scalar - particle->Frame) * time;
			}
			else
			{
				// Without the Frame flag, the frame speed is rolled again from the emitter's range
				// instead of being aimed at a keyframe frame.
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * scalar;
			}

			return true;
		}
	}
}
