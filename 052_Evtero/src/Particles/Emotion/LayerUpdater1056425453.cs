/*
 * Advances one particle layer per frame over a raw byte buffer of Particle16236616 records, and
 * mirrors every live particle as an emitter context in the layer's birth layer so that particle
 * can itself emit there. Update ages and moves live particles, advances or retires them at
 * keyframe boundaries, then spawns new particles from the layer's own emitter contexts: first
 * their pending burst counts, then at a fixed time interval. InitParticle builds a particle's
 * starting state. NextKeyFrame sets per-second rates so each animated property reaches the next
 * keyframe's value on time, ProcessLifeTime reports when that time is reached, and StepParticle
 * applies the rates and the physics. Update treats particle i and birth-layer context i as a pair.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1056425453 : LayerUpdater
	{
		/// <summary>
		/// Byte size of one particle record; Update reinterprets ParticlesData as an array of this
		/// struct.
		/// </summary>
		public unsafe override Int32 ParticleSize => sizeof(Particle16236616);

		/// <summary>
		/// Fills a fresh particle from the layer's emitter, its first keyframe and the spawning
		/// context. delta in [0,1] places it between the context's current position (0) and
		/// previous position (1), so particles spawned earlier in a frame start further back along
		/// the emitter's path. KeyFrameIndex is left at 0, so NextKeyFrame must follow to set
		/// rates.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
		{
			Vector2D vector;
			ref Emitter pemitter = ref layer.Emitter;
			// f is a uniform factor in [-1,1], so each varied value lands in base ± variance; a
			// fresh f is drawn for every property below.
			float f = 1.0f - random.NextFloat() * 2.0f;

			particle->LifeTime = pemitter.LifeTime + pemitter.LifeTimeVariance * f;

			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;

			Vector2D deltaPosition;
			// EmitPosition = Position + (PrevPosition - Position) * delta; e.g. Position (10,0),
			// PrevPosition (0,0), delta 0.25 gives (7.5,0).
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPosition);
			Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);
			Vector2D.Add(in emitterContext.Position, in deltaPosition, out particle->EmitPosition);

			// Shape offset from the emitter function, later jittered and used both as the local
			// position and as the source of the direction.
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out vector);

			Vector2D vector2;
			vector2.X = random.NextFloat();
			
			// vector2 components stay in [0,1) and are reused below to pick the color-mask pixel,
			// so the jitter and the mask sample are linked.
			vector.X += (vector2.X * 2.0f - 1.0f) * pemitter.PositionVariance.X;
			// Offsets are taken relative to origin, so a particle sits at EmitterPosition - origin
			// plus its shape offset before the transform.
			vector.X += pemitter.EmitterPosition.X - origin.X;

			vector2.Y = random.NextFloat();
			
			vector.Y += (vector2.Y * 2.0f - 1.0f) * pemitter.PositionVariance.Y;
			vector.Y += pemitter.EmitterPosition.Y - origin.Y;

			// The 2×2 matrix (A B; C D) rotates and scales the local offset; Position stays
			// relative to EmitPosition for the particle's whole life.
			particle->Position.X = transform.A * vector.X + transform.B * vector.Y;
			particle->Position.Y = transform.C * vector.X + transform.D * vector.Y;

			// Only the render position is absolute; StepParticle rebuilds it the same way every
			// step.
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// Direction points from -DirectionOrigin through the spawn offset, so DirectionOrigin
			// shifts the centre particles fly away from.
			vector.X += pemitter.DirectionOrigin.X;
			vector.Y += pemitter.DirectionOrigin.Y;

			// A zero vector is left as is, giving no directed speed; only inherited speed can then
			// move the particle.
			if (vector.X != 0.0f || vector.Y != 0.0f)
			{
				Vector2D.Normalize(in vector, out vector);
			}

			// The transformed direction is not renormalized, so any scale in the matrix also
			// scales the speed.
			particle->Direction.X = transform.A * vector.X + transform.B * vector.Y;
			particle->Direction.Y = transform.C * vector.X + transform.D * vector.Y;

			f = 1.0f - random.NextFloat() * 2.0f;
			// Multiplying the unit direction by speed turns Direction into a velocity in units per
			// second.
			float speed = pemitter.Speed + pemitter.SpeedVariance * f;

			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			f = 1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel = pemitter.RadialAccel + pemitter.RadialAccelVariance * f;

			f = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = pemitter.TangentialAccel + pemitter.TangentialAccelVariance * f;

			// Part of the spawning context's velocity is added after the transform, untransformed;
			// SpeedInheritance 0 ignores it and 1 adds it in full.
			particle->Direction.X += emitterContext.Direction.X * pemitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * pemitter.SpeedInheritance;

			// Maps the [0,1) sample onto a pixel; e.g. Width 64 and vector2.X 0.5 give column
			// (int)(0.5*63) = 31.
			Int32 colorMaskImageX = (Int32)(vector2.X * (pemitter.ColorMaskImageSize.Width - 1));
			Int32 colorMaskImageY = (Int32)(vector2.Y * (pemitter.ColorMaskImageSize.Height - 1));

			// ColorMaskImage is read as row-major 32-bit ARGB pixels, advanced to x + y * Width.
			uint* pcolorMaskImage = (uint*)(IntPtr)pemitter.ColorMaskImage;

			pcolorMaskImage += colorMaskImageX + colorMaskImageY * pemitter.ColorMaskImageSize.Width;

			Color maskColor = new Color() { Argb = *pcolorMaskImage };
			// The mask channels are stored on the particle so NextKeyFrame can scale every later
			// keyframe target by the same pixel.
			ColorF maskColorF = new ColorF(maskColor.R, maskColor.G, maskColor.B, maskColor.A);

			f = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorMaskR = maskColorF.R;
			particle->ColorR *= maskColorF.R;
			// Blends the masked keyframe color with the spawning context's color: ColorInheritance
			// 0 keeps the keyframe color and 1 takes the parent's; variance is added after the
			// blend.
			particle->ColorR = particle->ColorR * (1.0f - pemitter.ColorInheritance) +
				emitterContext.Color.R * pemitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * f;

			f = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorMaskG = maskColorF.G;
			particle->ColorG *= maskColorF.G;
			particle->ColorG = particle->ColorG * (1.0f - pemitter.ColorInheritance) +
				emitterContext.Color.G * pemitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * f;

			f = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorMaskB = maskColorF.B;
			particle->ColorB *= maskColorF.B;
			particle->ColorB = particle->ColorB * (1.0f - pemitter.ColorInheritance) +
				emitterContext.Color.B * pemitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * f;

			f = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorMaskA = maskColorF.A;
			particle->ColorA *= maskColorF.A;
			particle->ColorA = particle->ColorA * (1.0f - pemitter.ColorInheritance) +
				emitterContext.Color.A * pemitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * f;

			f = 1.0f - random.NextFloat() * 2.0f;
			// Size uses the same inheritance blend as color but with no mask; RenderSize starts
			// equal to Size.
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1.0f - pemitter.SizeInheritance) +
				emitterContext.Size.X * pemitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * f;
			particle->RenderSizeX = particle->SizeX;

			f = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeY = layer.KeyFrames[0].Size.Y;
			particle->SizeY = particle->SizeY * (1.0f - pemitter.SizeInheritance) +
				emitterContext.Size.Y * pemitter.SizeInheritance;
			particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * f;
			particle->RenderSizeY = particle->SizeY;

			f = 1.0f - random.NextFloat() * 2.0f;
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * f;

			f = 1.0f - random.NextFloat() * 2.0f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * f;

			f = 1.0f - random.NextFloat() * 2.0f;
			particle->FrameSpeed = pemitter.FrameSpeed + pemitter.FrameSpeedVariance * f;
		}


		/// <summary>
		/// frameTime is in milliseconds. Live particles are processed first, so particles spawned
		/// this frame are not stepped twice.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// E.g. frameTime 16 gives deltaTime 0.016 s and deltaTimeReverse 62.5.
			float deltaTime = frameTime * 0.001f;
			float deltaTimeReverse = 1.0f / deltaTime;

			layer.ElapsedTime += deltaTime;

			// The buffer is pinned for the whole update because every helper works through raw
			// particle pointers.
			fixed (byte* pParticles = layer.ParticlesData)
			{
				Particle16236616* particles = (Particle16236616*)pParticles;

				Layer birthLayer = layer.BirthLayer;

				PhysicsEnvironmentContext physicsContext;
				physicsContext.ElapsedTime = layer.ElapsedTime;

				// Gravity and wind are scaled once per frame and shared by all StepParticle calls.
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, &physicsContext);

				// Removal swaps the last particle into slot i and the loop revisits i, so the
				// count may shrink during iteration.
				for (int i = 0; i < layer.ParticlesCount; ++i)
				{
					// true means the particle has not reached its target keyframe's time yet and
					// only needs the usual step.
					if (ProcessLifeTime(&particles[i], layer.KeyFrames, deltaTime))
					{
						StepParticle(layer.PhysicsEnvironment, &physicsContext, &particles[i], deltaTime);
					}
					else
					{
						// false means the particle finished its last keyframe and does not loop.
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
						{
							birthLayer.RemoveEmitter(i);

							layer.ParticlesCount--;
							// Swap-remove: the last particle fills the hole and is processed next,
							// since --i below retries this index.
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// ProcessLifeTime adds deltaTime again when i is revisited, so it is
							// taken back here first. After a loop reset this gives -deltaTime,
							// which returns to 0.
							particles[i].ElapsedTime -= deltaTime;
						}

						// Revisiting the index lets a particle cross several keyframes in one
						// frame before it is stepped.
						--i;
						continue;
					}

					ref var emitter = ref birthLayer.EmitterContexts[i];
					// Keeping the last position lets the birth layer spread its spawns along the
					// path the particle moved this frame.
					emitter.PrevPosition = emitter.Position;
					emitter.Position = particles[i].RenderPosition;

					emitter.Direction = particles[i].Direction;

					emitter.Color.R = particles[i].ColorR;
					emitter.Color.G = particles[i].ColorG;
					emitter.Color.B = particles[i].ColorB;
					emitter.Color.A = particles[i].ColorA;

					emitter.Size.X = particles[i].RenderSizeX;
					emitter.Size.Y = particles[i].RenderSizeY;
				}

				// Prepared once per frame, before any InitParticle call uses the emitter function.
				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				var emitterContexts = layer.EmitterContexts;

				// The limit is clamped to Capacity so writes at particles[ParticlesCount] stay
				// inside the buffer.
				UInt32 particleLimit = (UInt32)layer.EmitterEnvironment.ParticleLimit;
				if (particleLimit > layer.Capacity)
				{
					particleLimit = (UInt32)layer.Capacity;
				}

				// Burst pass: each context's pending EmitParticleCount is spawned at once at its
				// current position (delta 0) without aging.
				for (int i = 0; i < layer.EmittersCount; ++i)
				{
					ref var emitter = ref emitterContexts[i];

					while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						InitParticle(random, layer, ref emitter, origin, transform, &particles[layer.ParticlesCount], 0.0f);

						// Sets the rates toward keyframe 1; the return value is not checked here.
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

						{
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
							// Each new particle becomes a birth-layer emitter with that layer's
							// initial burst still pending.
							birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
							birthEmitterContext.EmitCount = 0.0f;
							birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
							// A failed EmitProbability roll sets ElapsedTime to Single.MinValue,
							// which keeps it negative, so the context is skipped by timed
							// emission.
							birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : Single.MinValue;
						}

						++layer.ParticlesCount;
						--emitter.EmitParticleCount;
					}
				}

				ref var environment = ref layer.EmitterEnvironment;
				// EmissionRate works as an interval in seconds per particle: the loop below
				// subtracts it from accumulated time.
				float emitRate = environment.EmissionRate;

				if (emitRate > 0.0f)
				{
					for (int i = 0; i < layer.EmittersCount; ++i)
					{
						ref var emitter = ref emitterContexts[i];

						ref float emitElapsedTime = ref emitter.ElapsedTime;
						float elapsed = emitElapsedTime += deltaTime;
						// A context that failed its probability roll never emits over time.
						if (elapsed < 0)
						{
							continue;
						}

						// Duration -1 means no time limit; otherwise timed emission stops once the
						// context's age passes Duration.
						if (environment.Duration != -1.0f && elapsed > environment.Duration)
						{
							continue;
						}

						// The window is a share of the context's LifeTime; the defaults 0 and 1
						// skip the check. E.g. 0.2–0.8 of LifeTime 5 emits only from 1 s to 4 s.
						if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
						{
							float startTime = environment.StartEmitTimePercent * emitter.LifeTime;
							float endTime = environment.EndEmitTimePercent * emitter.LifeTime;

							if (emitter.ElapsedTime < startTime || emitter.ElapsedTime > endTime)
							{
								continue;
							}
						}

						// EmitCount carries unused time between frames. E.g. EmitCount 0.001 and
						// deltaTime 0.016 give 0.017, enough for three particles at rate 0.005.
						float remained = emitter.EmitCount + deltaTime;

						// remained after subtracting is how long ago in this frame the particle
						// was born; it sets the spawn point and the initial aging.
						while (remained >= emitRate && layer.ParticlesCount < particleLimit)
						{
							remained -= emitRate;

							// delta = remained / deltaTime; with deltaTime 0.016 and remained
							// 0.011 the particle starts 68.75% of the way back toward
							// PrevPosition.
							InitParticle(random, layer, ref emitter, origin, transform,
								&particles[layer.ParticlesCount], remained * deltaTimeReverse);

							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, remained);
							while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
								kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
							if (kept)
							{
								ref var birthEmitterContext = ref birthLayer.AddEmitter();
								// PrevPosition is the spawn point and Position is set after
								// stepping, so the birth layer sees this particle's movement over
								// its remained seconds.
								birthEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

								// Moves the particle forward by the time it has already existed
								// this frame.
								StepParticle(layer.PhysicsEnvironment, &physicsContext, &particles[layer.ParticlesCount], remained);

								birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
								birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
								birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
								birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
								birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
								birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
								birthEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
								birthEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
								birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
								// The negative offset means the child's accumulator reaches
								// remained once deltaTime is added again, as this method does with
								// its own EmitCount.
								birthEmitterContext.EmitCount = remained - deltaTime;
								birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
								birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : Single.MinValue;

								++layer.ParticlesCount;
							}
						}

						// Only true when the loop stopped at the particle limit; the backlog is
						// cut to less than one interval so no burst follows once space frees up.
						if (remained >= emitRate)
						{
							remained %= emitRate;
						}

						emitter.EmitCount = remained;
					}
				}
			}
		}


		/// <summary>
		/// Adds the time and returns false once the particle reaches the start time of its target
		/// keyframe. E.g. LifeTime 2 and StartTimePercent 0.5 switch at 1.0 s.
		/// </summary>
		protected unsafe Boolean ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;

			if (particle->ElapsedTime >= keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime)
			{
				return false;
			}

			return true;
		}


		/// <summary>
		/// Multiplies gravity and wind by scale into the per-frame context.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
			Vector2D.Multiply(scale, environment.Wind, out context->Wind);
		}


		/// <summary>
		/// Advances one particle by timeInSeconds: the keyframe rates first, then forces on
		/// velocity, then position.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, 
			PhysicsEnvironmentContext* context, Particle16236616* particle, float timeInSeconds)
		{
			Vector2D vector;

			// Rates come from NextKeyFrame and are constant within a keyframe segment, so
			// properties change linearly.
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->SizeY += particle->DeltaSizeY * timeInSeconds;
			particle->RenderSizeY = particle->SizeY;

			particle->Rotate += particle->DeltaRotate * timeInSeconds;

			// FrameSpeed is either the rate toward the keyframe's frame or a randomly drawn free
			// speed; see NextKeyFrame.
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			vector = Vector2D.Zero;

			// Radial and tangential acceleration need a direction from the emit point, so both are
			// skipped while the particle sits on it.
			if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
			{
				Vector2D radialVector;
				Vector2D.Normalize(particle->Position, out radialVector);

				// (y, -x) is perpendicular to the radial direction; a positive TangentialAccel
				// turns the particle one way around the emit point.
				Vector2D tangentialVectior = new Vector2D(radialVector.Y, -radialVector.X);

				radialVector.X *= particle->RadialAccel;
				radialVector.Y *= particle->RadialAccel;

				tangentialVectior.X *= particle->TangentialAccel;
				tangentialVectior.Y *= particle->TangentialAccel;

				vector.X = radialVector.X + tangentialVectior.X;
				vector.Y = radialVector.Y + tangentialVectior.Y;
			}

			vector.X += context->Gravity.X;
			vector.Y += context->Gravity.Y;

			Vector2D magneticVector;
			// The magnetic pull grows with distance from the particle's absolute position
			// (EmitPosition + Position) to MagneticPoint.
			magneticVector.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			magneticVector.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(vector, magneticVector, out vector);

			Vector2D airVector;
			// Air resistance is a drag proportional to the current velocity, opposing it.
			airVector.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			airVector.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(vector, airVector, out vector);

			// Velocity is updated before position, so this step's position change already uses the
			// new velocity.
			particle->Direction.X += vector.X * timeInSeconds;
			particle->Direction.Y += vector.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// Wind shifts the position directly and does not change the velocity.
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// Blend factor grows with age; e.g. ElapsedTime 1, LifeTime 2 and BlendAlphaMultiplier
			// 0.5 give 0.25.
			float positionLerpFactor = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

			Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, positionLerpFactor, out particle->RenderPosition);
		}


		/// <summary>
		/// Moves the particle from the keyframe it has reached to the next one and sets per-second
		/// rates so each flagged property hits that keyframe's value on time. Returns false only
		/// when the particle should end.
		/// </summary>
		protected unsafe Boolean NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
		{
			// At the last keyframe a non-looping particle, or one with no lifetime, ends here; a
			// looping one restarts from keyframe 0 with its age reset.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
				{
					return false;
				}

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0f;
			}


			ref var prevKeyFrame = ref keyframes[particle->KeyFrameIndex];
			// Flags of the keyframe just reached choose which properties animate over the coming
			// segment; unflagged ones hold their value.
			ParticlesFlags flags = prevKeyFrame.UpdateFlags;

			particle->KeyFrameIndex++;

			float deltaTime;
			float targetValue;

			float f;

			ref var keyframe = ref keyframes[particle->KeyFrameIndex];
			// Reciprocal of the time left until the next keyframe; e.g. ColorA 1 going to 0 with
			// 0.5 s left gives DeltaColorA -2 per second.
			deltaTime = 1.0f / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);


			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				f = 1.0f - random.NextFloat() * 2.0f;
				// The target color is scaled by the particle's mask pixel, as the first keyframe
				// was in InitParticle.
				targetValue = keyframe.Color.R * particle->ColorMaskR;
				particle->DeltaColorR = ((targetValue) + keyframe.ColorVariance.R * f - particle->ColorR) * deltaTime;
			}
			else
			{
				particle->DeltaColorR = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				f = 1.0f - random.NextFloat() * 2.0f;
				targetValue = keyframe.Color.G * particle->ColorMaskG;
				particle->DeltaColorG = ((targetValue) + keyframe.ColorVariance.G * f - particle->ColorG) * deltaTime;
			}
			else
			{
				particle->DeltaColorG = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				f = 1.0f - random.NextFloat() * 2.0f;
				targetValue = keyframe.Color.B * particle->ColorMaskB;
				particle->DeltaColorB = ((targetValue) + keyframe.ColorVariance.B * f - particle->ColorB) * deltaTime;
			}
			else
			{
				particle->DeltaColorB = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				f = 1.0f - random.NextFloat() * 2.0f;
				targetValue = keyframe.Color.A * particle->ColorMaskA;
				particle->DeltaColorA = ((targetValue) + keyframe.ColorVariance.A * f - particle->ColorA) * deltaTime;
			}
			else
			{
				particle->DeltaColorA = 0.0f;
			}

			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				f = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = (keyframe.Size.X + keyframe.SizeVariance.X * f - particle->SizeX) * deltaTime;
			}
			else
			{
				particle->DeltaSizeX = 0.0f;
			}

			if ((flags & ParticlesFlags.SizeY) != 0)
			{
				f = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeY = (keyframe.Size.Y + keyframe.SizeVariance.Y * f - particle->SizeY) * deltaTime;
			}
			else
			{
				particle->DeltaSizeY = 0.0f;
			}

			if ((flags & ParticlesFlags.Rotate) != 0)
			{
				f = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaRotate = (keyframe.Rotate + keyframe.RotateVariance * f - particle->Rotate) * deltaTime;
			}
			else
			{
				particle->DeltaRotate = 0.0f;
			}

			{
				// One random value is drawn whether or not the Frame flag is set.
				f = 1.0f - random.NextFloat() * 2.0f;

				if ((flags & ParticlesFlags.Frame) != 0)
				{
					particle->FrameSpeed = ((keyframe.Frame + keyframe.FrameVariance * f - particle->Frame) * deltaTime);
				}
				else
				{
					// Without the Frame flag the frame keeps advancing at a speed re-drawn from
					// the emitter's range.
					particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * f;
				}
			}

			return true;
		}
	}
}
