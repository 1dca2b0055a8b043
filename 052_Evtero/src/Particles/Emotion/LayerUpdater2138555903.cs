/*
 * Runs one frame of a particle layer whose particles are Particle7848008 structs packed in the
 * layer's ParticlesData buffer. Update first ages every live particle and either moves it with
 * StepParticle or advances it through key frames with NextKeyFrame. A particle with no key frame
 * left is turned into a context in DeathLayer. Update then spawns particles from each emitter
 * context, first as a one-off burst and then at a steady rate. The code reads
 * BirthLayer.EmitterContexts at each particle's own index, so birth contexts must stay
 * index-aligned with particles. All random values come from one XorshiftRandom, so the order of
 * NextFloat calls fixes the result for a given seed.
 */
using System;
using Evtero.Particles;
using Evtero.Particles.Emotion;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater2138555903: LayerUpdater
	{
		/// <summary>
		/// Equals the stride that Update's pointer indexing uses when it treats ParticlesData as an
		/// array of Particle7848008.
		/// </summary>
		public override unsafe int ParticleSize
		{
			get
			{
				return sizeof(Particle7848008);
			}
		}

		/// <summary>
		/// Fills a new particle from the layer's Emitter and its first key frame, blended with the
		/// spawning context's state. delta places it along the context's last move: 0 puts
		/// EmitPosition at Position and 1 at PrevPosition.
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
			Vector2D v2, pos;
			float r;

			ref Emitter emitter = ref layer.Emitter;

			// r = 1 - 2u maps u = 0 to 1 and u = 1 to -1, so each Variance applies with either
			// sign around its base value. Every attribute below draws its own r.
			r = 1.0f - random.NextFloat() * 2.000000f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * r;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;

			// Set the position of the particle
			Vector2D vector;
			// EmitPosition = Position + (PrevPosition - Position) * delta. With frameTime 16 ms, a
			// particle born 0.004 s before the frame's end gets delta 0.25, a quarter of the way
			// back along the move. This spreads rate-emitted particles along a moving emitter.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out vector);
			Vector2D.Multiply(in vector, delta, out vector);
			Vector2D.Add(in emitterContext.Position, in vector, out particle->EmitPosition);

			// Position is an offset from EmitPosition. It sums the emitter function's sample, a
			// uniform ±PositionVariance jitter and EmitterPosition relative to origin.
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out pos);

			v2.X = random.NextFloat();
			pos.X += (v2.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			pos.X += emitter.EmitterPosition.X - origin.X;

			v2.Y = random.NextFloat();
			pos.Y += (v2.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			pos.Y += emitter.EmitterPosition.Y - origin.Y;

			// Only the 2x2 part of transform is applied; there is no translation term.
			particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
			particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			r = 1.0f - random.NextFloat() * 2.0f;
			// Angle is in degrees. The unit direction is turned by the same transform and then
			// scaled by the rolled speed.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * r), out float cs, out float sn);
			particle->Direction.X = transform.A * cs + transform.B * sn;
			particle->Direction.Y = transform.C * cs + transform.D * sn;

			r = 1.0f - random.NextFloat() * 2.0f;
			float speed = emitter.Speed + emitter.SpeedVariance * r;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			r = 1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * r;

			r = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * r;

			// The inherited context velocity is added after the speed scaling, so SpeedInheritance
			// alone sets how much of it carries over.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			r = 1.0f - random.NextFloat() * 2.0f;
			// Each channel is key frame value * (1 - inheritance) + context value * inheritance,
			// plus variance. With ColorInheritance 0.25, key frame R 1.0 and context R 0.2, R
			// starts at 0.8 before variance.
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) +
								emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * r;

			r = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) +
								emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * r;

			r = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) +
								emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * r;

			r = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) +
								emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * r;

			r = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) +
							emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * r;
			// The render copy starts equal to SizeX; StepParticle adds turbulence only to the
			// render copy.
			particle->RenderSizeX = particle->SizeX;

			r = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeY = layer.KeyFrames[0].Size.Y;
			particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) +
							emitterContext.Size.Y * emitter.SizeInheritance;
			particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * r;
			particle->RenderSizeY = particle->SizeY;

			r = 1.0f - random.NextFloat() * 2.0f;
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * r;

			r = 1.0f - random.NextFloat() * 2.0f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * r;

			r = 1.0f - random.NextFloat() * 2.0f;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r;
		}

		/// <summary>
		/// frameTime is in milliseconds. Existing particles are stepped before new ones are
		/// spawned, so particles added this frame are not aged again by the first loop.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			float deltaTime, deltaBirthTime;
			EmitterContext[] emitterContexts;
			uint maxParticles;
			float emissionRate;
			PhysicsEnvironmentContext physicsEnvironmentContext;

			// deltaTime is the frame in seconds and deltaBirthTime is its reciprocal, so
			// unusedTime * deltaBirthTime is a fraction of the frame. For 16 ms these are 0.016 s
			// and 62.5.
			deltaTime = frameTime * 0.001f;
			deltaBirthTime = 1000.0f / frameTime;

			layer.ElapsedTime += deltaTime;

			// Pins the particle buffer so it can be indexed through a pointer for the whole
			// update.
			fixed (void* pParticlesData = layer.ParticlesData)
			{
				Particle7848008* particles = (Particle7848008*)pParticlesData;
				Layer birthLayer = layer.BirthLayer;
				Layer deathLayer = layer.DeathLayer;

				physicsEnvironmentContext.ElapsedTime = layer.ElapsedTime;
				// Gravity and wind are scaled once per frame and shared by every StepParticle call
				// below.
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, &physicsEnvironmentContext);

				// ParticlesCount shrinks inside this loop when particles die, so the bound is
				// re-read on each pass.
				for (int particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++)
				{
					// True means the particle has not yet reached the start of the key frame it is
					// heading to, so it is only stepped.
					if (ProcessLifeTime(&particles[particleIndex], layer.KeyFrames, deltaTime))
					{
						StepParticle(layer.PhysicsEnvironment, &physicsEnvironmentContext, &particles[particleIndex], deltaTime);
					}
					else
					{
						// A false result means the particle is finished. Its birth context goes, a
						// death context starts from its final render state, and the last particle
						// moves into this slot.
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[particleIndex]))
						{
							birthLayer.RemoveEmitter(particleIndex);
							ref EmitterContext context = ref deathLayer.AddEmitter();
							context.Position = particles[particleIndex].RenderPosition;
							context.PrevPosition = context.Position;
							context.Direction = particles[particleIndex].Direction;
							context.Color.R = particles[particleIndex].ColorR;
							context.Color.G = particles[particleIndex].ColorG;
							context.Color.B = particles[particleIndex].ColorB;
							context.Color.A = particles[particleIndex].ColorA;
							context.Size.X = particles[particleIndex].RenderSizeX;
							context.Size.Y = particles[particleIndex].RenderSizeY;
							context.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
							context.EmitCount = 0.0f;
							context.LifeTime = particles[particleIndex].LifeTime;
							// Adding a frame's deltaTime such as 0.016 to float.MinValue leaves it
							// unchanged at float precision, so the value stays negative. The roll
							// only gates rate emission, because the burst loop does not check
							// ElapsedTime.
							context.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
							layer.ParticlesCount--;
							// Swap-with-last keeps the array dense. The moved particle came from a
							// higher index, so it has not been processed yet this frame.
							particles[particleIndex] = particles[layer.ParticlesCount];
						}
						else
						{
							// Undoes this frame's aging, because the retry calls ProcessLifeTime
							// again and would otherwise add deltaTime twice. The retry checks the
							// new target key frame, so one frame can pass several key frames.
							// After a loopback reset this gives -deltaTime, and the retry brings
							// the age back to 0.
							particles[particleIndex].ElapsedTime -= deltaTime;
						}
						// Revisits this index, holding either the moved-in particle or the same
						// particle checked against its new key frame.
						particleIndex--;
						continue;
					}
					// Keeps the birth context trailing the particle. The old Position becomes
					// PrevPosition, which InitParticle interpolates along to spread emissions over
					// this frame's move.
					ref EmitterContext emitter = ref birthLayer.EmitterContexts[particleIndex];
					emitter.PrevPosition = emitter.Position;
					emitter.Position = particles[particleIndex].RenderPosition;
					emitter.Direction = particles[particleIndex].Direction;
					emitter.Color.R = particles[particleIndex].ColorR;
					emitter.Color.G = particles[particleIndex].ColorG;
					emitter.Color.B = particles[particleIndex].ColorB;
					emitter.Color.A = particles[particleIndex].ColorA;
					emitter.Size.X = particles[particleIndex].RenderSizeX;
					emitter.Size.Y = particles[particleIndex].RenderSizeY;
				}
				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
				emitterContexts = layer.EmitterContexts;
				// The cap is the smaller of ParticleLimit and Capacity, so
				// particles[ParticlesCount] is written only while the count is below Capacity.
				maxParticles = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (maxParticles > layer.Capacity)
				{
					maxParticles = layer.Capacity;
				}
				// In the burst, each context emits its pending EmitParticleCount at once, with
				// delta 0, at its current Position. The count drops per particle, so if the cap
				// stops the burst, the rest comes out in a later frame. Burst particles are not
				// stepped this frame.
				for (int initIndex = 0; initIndex < layer.EmittersCount; initIndex++)
				{
					ref EmitterContext emitterContext = ref emitterContexts[initIndex];
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < maxParticles)
					{
						InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0.0f);
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

						ref EmitterContext context = ref birthLayer.AddEmitter();
						context.Position = particles[layer.ParticlesCount].RenderPosition;
						context.PrevPosition = context.Position;
						context.Direction = particles[layer.ParticlesCount].Direction;
						context.Color.R = particles[layer.ParticlesCount].ColorR;
						context.Color.G = particles[layer.ParticlesCount].ColorG;
						context.Color.B = particles[layer.ParticlesCount].ColorB;
						context.Color.A = particles[layer.ParticlesCount].ColorA;
						context.Size.X = particles[layer.ParticlesCount].RenderSizeX;
						context.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
						context.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
						context.EmitCount = 0.0f;
						context.LifeTime = particles[layer.ParticlesCount].LifeTime;
						context.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
						layer.ParticlesCount++;

						emitterContext.EmitParticleCount--;
					}
				}
				// EmissionRate acts as seconds between particles. Each context accumulates time in
				// EmitCount and spends one rate per particle.
				emissionRate = layer.EmitterEnvironment.EmissionRate;
				if (emissionRate > 0.0f)
				{
					ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;

					for (int emitIndex = 0; emitIndex < layer.EmittersCount; emitIndex++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[emitIndex];
						float emitterElapsedTime = (emitterContext.ElapsedTime += deltaTime);
						// A context that failed its probability roll never emits over time.
						if (emitterElapsedTime < 0) continue;
						// Duration -1 means no time limit; otherwise emission stops once the
						// context's age passes Duration. Contexts skipped here keep their
						// EmitCount unchanged.
						if (emitterEnvironment.Duration == -1.0f || emitterElapsedTime <= emitterEnvironment.Duration)
						{
							// The full 0..1 range skips this check. Otherwise emission is limited
							// to that span of the context's LifeTime; for example, 0.2 and 0.5 of
							// 2 s allow 0.4 s to 1 s.
							if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
							{
								float startTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
								float stopTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
								if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > stopTime)
								{
									continue;
								}
							}

							// After each subtraction, unusedTime is the new particle's age at the
							// frame's end. With leftover 0.01, deltaTime 0.016 and rate 0.01, the
							// first particle gets age 0.016 (delta 1, at PrevPosition). The second
							// gets age 0.006 (delta 0.375).
							float unusedTime = emitterContext.EmitCount + deltaTime;

							while (unusedTime >= emissionRate && layer.ParticlesCount < maxParticles)
							{
								unusedTime -= emissionRate;
								InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], unusedTime * deltaBirthTime);
								NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
								// The new particle is aged by the time remaining in the frame. If
								// that reaches a key frame, it moves on to its next key frame as
								// a live particle does. It becomes live, with its birth context
								// added and the count advanced, unless NextKeyFrame ends it.
								bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, unusedTime);
								while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
									kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
								if (kept)
								{
									ref EmitterContext context = ref birthLayer.AddEmitter();
									// PrevPosition is taken before the catch-up step and Position
									// after it, so the child context's first move covers the
									// particle's motion since birth.
									context.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
									StepParticle(
										layer.PhysicsEnvironment,
										&physicsEnvironmentContext,
										&particles[layer.ParticlesCount],
										unusedTime);
									context.Position = particles[layer.ParticlesCount].RenderPosition;
									context.Direction = particles[layer.ParticlesCount].Direction;
									context.Color.R = particles[layer.ParticlesCount].ColorR;
									context.Color.G = particles[layer.ParticlesCount].ColorG;
									context.Color.B = particles[layer.ParticlesCount].ColorB;
									context.Color.A = particles[layer.ParticlesCount].ColorA;
									context.Size.X = particles[layer.ParticlesCount].RenderSizeX;
									context.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
									context.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
									// Sets the child accumulator back by one frame. If the birth
									// layer is updated after this one with the same deltaTime, it
									// starts at the particle's age: age 0.006 gives -0.010, and
									// adding 0.016 gives 0.006.
									context.EmitCount = unusedTime - deltaTime;
									context.LifeTime = particles[layer.ParticlesCount].LifeTime;
									context.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
									layer.ParticlesCount++;
								}
							}
							// Reached only when the cap stopped emission. Whole intervals are
							// dropped so the backlog does not burst out later: 0.035 with rate
							// 0.01 keeps 0.005.
							if (unusedTime >= emissionRate)
							{
								unusedTime %= emissionRate;
							}
							emitterContext.EmitCount = unusedTime;
						}
					}
				}
			}
		}

		/// <summary>
		/// Ages the particle and reports whether it is still before the start of
		/// keyFrames[KeyFrameIndex], the key frame it is heading to. LifeTime 2 with
		/// StartTimePercent 0.5 puts the boundary at 1 s. A LifeTime of 0 puts the boundary at 0,
		/// so the check fails at once.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{

			particle->ElapsedTime += timeInSeconds;

			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// StepParticle reads only these scaled copies, not the environment's own Gravity and Wind.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
			Vector2D.Multiply(scale, environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Advances one particle by timeInSeconds: key-frame deltas first, then velocity and
		/// position, then render-only offsets. Blend, curve and turbulence offsets are rebuilt from
		/// Position and SizeX on every call and never feed back into the physics.
		/// </summary>
		protected unsafe void StepParticle(
			in PhysicsEnvironment physicsEnvironment,
			PhysicsEnvironmentContext* context,
			Particle7848008* particle,
			float timeInSeconds)
		{
			// Color
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			// SizeX
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;

			// SizeY
			particle->SizeY += particle->DeltaSizeY * timeInSeconds;
			particle->RenderSizeY = particle->SizeY;

			// Rotate
			particle->Rotate += particle->DeltaRotate * timeInSeconds;

			// Frames
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D accel = Vector2D.Zero;

			// Radial and tangential acceleration need the unit vector from EmitPosition to the
			// particle, which a zero offset lacks. A particle exactly at its emit point therefore
			// gets neither.
			if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
			{
				Vector2D radial, tangential;
				Vector2D.Normalize(particle->Position, out radial);
				// (y, -x) is the radial unit vector turned a quarter turn, giving the tangential
				// direction.
				Vector2D.Create(radial.Y, -radial.X, out tangential);
				radial.X *= particle->RadialAccel;
				radial.Y *= particle->RadialAccel;
				tangential.X *= particle->TangentialAccel;
				tangential.Y *= particle->TangentialAccel;
				accel.X = radial.X + tangential.X;
				accel.Y = radial.Y + tangential.Y;
			}

			accel.X += context->Gravity.X;
			accel.Y += context->Gravity.Y;

			Vector2D magneticDirection;
			// Acts like a spring toward MagneticPoint. The pull grows with the distance from the
			// physical position (EmitPosition + Position), not from the render position.
			magneticDirection.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			magneticDirection.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(accel, magneticDirection, out accel);

			Vector2D airResistanceForce;
			// Linear drag that opposes the current velocity.
			airResistanceForce.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			airResistanceForce.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(accel, airResistanceForce, out accel);

			// Velocity is updated first and the new velocity moves the position. Wind shifts
			// position directly, so drag never slows it.
			particle->Direction.X += accel.X * timeInSeconds;
			particle->Direction.Y += accel.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// Pulls the render position toward BlendPosition with weight age / LifeTime *
			// BlendAlphaMultiplier. Halfway through life with multiplier 1, the weight is 0.5.
			float alpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, alpha, out particle->RenderPosition);

			float t = particle->ElapsedTime / particle->LifeTime;
			Vector2D nPos;
			// Adds an offset sampled on a cubic Bezier from StartPoint to EndPoint at the fraction
			// of life lived.
			Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, t, out nPos);
			Vector2D.Add(particle->RenderPosition, nPos, out particle->RenderPosition);

			// The render position, drifted over layer time by TurbulenceEvolution, is truncated to
			// a pixel of the turbulence map.
			int x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
			int y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

			x = x < 0 ? -x : x;
			y = y < 0 ? -y : y;

			// Mirror tiling folds x to x mod Width and reflects it on odd tiles, so neighbouring
			// tiles meet without a seam. With Width 64, x 70 is tile 1 with remainder 6, reflected
			// to 57; x 130 is tile 2 and stays 2.
			int mirrorXCount = x / physicsEnvironment.TurbulenceMapImageSize.Width;
			int mirrorYCount = y / physicsEnvironment.TurbulenceMapImageSize.Height;

			int boundedX = x - mirrorXCount * physicsEnvironment.TurbulenceMapImageSize.Width;
			int boundedY = y - mirrorYCount * physicsEnvironment.TurbulenceMapImageSize.Height;

			boundedX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (boundedX << 1)) * (mirrorXCount & 1);
			boundedY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (boundedY << 1)) * (mirrorYCount & 1);

			// Turbulence fades in linearly over TurbulenceFadeInTime seconds of particle age, then
			// holds at full strength.
			float t2 = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
			if (t2 > 1.0f)
			{
				t2 = 1.0f;
			}
			IntPtr turbulenceMapImage = physicsEnvironment.TurbulenceMapImage;
			Vector2D newPos;

			// The map is read as one byte per pixel, Width bytes per row. X uses row boundedY and
			// Y uses the vertically flipped row.
			byte* image = (byte*)turbulenceMapImage;

			newPos.X = image[boundedX + boundedY * physicsEnvironment.TurbulenceMapImageSize.Width];
			newPos.Y = image[boundedX + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - boundedY) * physicsEnvironment.TurbulenceMapImageSize.Width];

			// Maps a byte from 0..255 to -1..1: 0 gives -1 and 255 gives 1.
			Vector2D.Multiply(newPos, 2.0f / 255.0f, out newPos);
			Vector2D.Subtract(newPos, 1.0f, out newPos);
			Vector2D.Multiply(newPos, physicsEnvironment.TurbulenceAffectPosition*t2, out Vector2D newPos2);
			Vector2D.Add(particle->RenderPosition, newPos2, out particle->RenderPosition);
			float newSizeMul = physicsEnvironment.TurbulenceAffectSize * t2;
			// The same signed sample also changes render size, which is clamped at 0.
			particle->RenderSizeX += newPos.X * newSizeMul;
			if (particle->RenderSizeX < 0.0f)
			{
				particle->RenderSizeX = 0.0f;
			}
			particle->RenderSizeY += newPos.Y * newSizeMul;
			if (particle->RenderSizeY < 0.0f)
			{
				particle->RenderSizeY = 0.0f;
			}
		}

		/// <summary>
		/// Moves the particle's target to the next key frame and sets per-second deltas, so linear
		/// stepping reaches each target, including its variance roll, when the age hits that key
		/// frame's start. It returns false only when no further key frame exists.
		/// </summary>
		protected unsafe bool NextKeyFrame(
			XorshiftRandom random,
			in Emitter emitter,
			KeyFrame2[] keyframes,
			Particle7848008* particle)
		{
			float ri, r;

			// On the last key frame, a non-looping particle, or one with no lifetime, reports
			// expiry. A looping one restarts at key frame 0 with its age reset.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
				{
					return false;
				}
				// Loopback does not reset color, size or the other values to key frame 0. The new
				// deltas run from the current values toward key frame 1.
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0f;
			}

			ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
			// The flags of the key frame being left decide which properties move toward the next
			// one. A cleared flag holds that property with a zero delta.
			ParticlesFlags updateFlags = currentKeyFrame.UpdateFlags;

			particle->KeyFrameIndex++;

			ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];

			// ri is 1 / seconds left until the next key frame starts. LifeTime 2, StartTimePercent
			// 0.5 and age 0.2 leave 0.8 s, so ColorR 0.2 heading to 1.0 with no variance gets
			// DeltaColorR 1.0 per second.
			ri = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			if ((updateFlags & ParticlesFlags.ColorR) != 0)
			{
				r = 1.0f - random.NextFloat() * 2.0f;
				float color = nextKeyFrame.Color.R;
				particle->DeltaColorR = (color + nextKeyFrame.ColorVariance.R * r - particle->ColorR) * ri;
			}
			else
			{
				particle->DeltaColorR = 0.0f;
			}

			if ((updateFlags & ParticlesFlags.ColorG) != 0)
			{
				r = 1.0f - random.NextFloat() * 2.0f;
				float color = nextKeyFrame.Color.G;
				particle->DeltaColorG = (color + nextKeyFrame.ColorVariance.G * r - particle->ColorG) * ri;
			}
			else
			{
				particle->DeltaColorG = 0.0f;
			}

			if ((updateFlags & ParticlesFlags.ColorB) != 0)
			{
				r = 1.0f - random.NextFloat() * 2.0f;
				float color = nextKeyFrame.Color.B;
				particle->DeltaColorB = (color + nextKeyFrame.ColorVariance.B * r - particle->ColorB) * ri;
			}
			else
			{
				particle->DeltaColorB = 0.0f;
			}

			if ((updateFlags & ParticlesFlags.ColorA) != 0)
			{
				r = 1.0f - random.NextFloat() * 2.0f;
				float color = nextKeyFrame.Color.A;
				particle->DeltaColorA = (color + nextKeyFrame.ColorVariance.A * r - particle->ColorA) * ri;
			}
			else
			{
				particle->DeltaColorA = 0.0f;
			}

			if ((updateFlags & ParticlesFlags.SizeX) != 0)
			{
				r = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * r - particle->SizeX) * ri;
			}
			else
			{
				particle->DeltaSizeX = 0.0f;
			}

			if ((updateFlags & ParticlesFlags.SizeY) != 0)
			{
				r = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * r - particle->SizeY) * ri;
			}
			else
			{
				particle->DeltaSizeY = 0.0f;
			}

			if ((updateFlags & ParticlesFlags.Rotate) != 0)
			{
				r = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * r - particle->Rotate) * ri;
			}
			else
			{
				particle->DeltaRotate = 0.0f;
			}

			// This roll is drawn whether or not the Frame flag is set, so the random sequence does
			// not depend on that flag. Without the flag, FrameSpeed is re-rolled from the emitter
			// instead of interpolated.
			r = 1.0f - random.NextFloat() * 2.0f;
			if ((updateFlags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * r - particle->Frame) * ri;
			}
			else
			{
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r;
			}

			return true;
		}
	}
}
