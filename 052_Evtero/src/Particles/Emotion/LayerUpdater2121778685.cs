/*
 * Advances one particle layer by one frame. Update ages each live particle, steps it with
 * StepParticle while it is still inside its keyframe segment, and otherwise lets NextKeyFrame
 * start the next segment or ends the particle. It then spawns new particles from this layer's
 * emitter contexts, first each context's pending burst and then a steady timed rate. InitParticle
 * seeds a particle from the emitter, random variance and the context that spawned it, and
 * NextKeyFrame turns the next keyframe into per-second rates of change. Each particle also gets a
 * context in the birth layer, which Update refreshes from the particle every frame so that the
 * layer spawned from these particles can follow them.
 */
using Evtero.Utils;
using System;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
	#region LayerUpdater2121778685

	public class LayerUpdater2121778685 : LayerUpdater
	{
		/// <summary>
		/// Byte size of one particle record; Update reads ParticlesData as a packed array of
		/// records of this size.
		/// </summary>
		public override int ParticleSize => Unsafe.SizeOf<Particle7848008>();

		/// <summary>
		/// The delta argument is a fraction of the emitter's last move, so a particle can be placed
		/// part way between the context's previous and current positions; Update passes 0 for burst
		/// particles.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer,
			ref EmitterContext emitterContext,
			in Vector2D origin, in Matrix2D transform,
			Particle7848008* particle,
			float delta)
		{
			/* Particle Position */
			Vector2D localPosition, position;

			ref readonly Emitter emitter = ref layer.Emitter;

			// Maps a value v from NextFloat to 1 - 2v, so v in [0,1) gives a factor in (-1,1] that
			// spreads each property around its base value; for example LifeTime 2,
			// LifeTimeVariance 0.5 and a factor of -0.4 give 1.8 seconds.
			var rand = 1 - random.NextFloat() * 2;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rand;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;

			/* Emitter Interpolation */
			var emitterPosDiff = new Vector2D();
			// EmitPosition = Position + (PrevPosition - Position) * delta; for example Position
			// (10,0), PrevPosition (6,0) and delta 0.25 give (9,0), so a larger delta puts the
			// particle further back along the emitter's path.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterPosDiff);
			Vector2D.Multiply(in emitterPosDiff, delta, out emitterPosDiff);
			Vector2D.Add(in emitterContext.Position, in emitterPosDiff, out particle->EmitPosition);

			// The emitter function supplies a shape offset, to which the position jitter and the
			// emitter's offset from origin are added.
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
			var randf = random.NextFloat();
			position.X += (randf * 2 - 1) * emitter.PositionVariance.X;
			position.X += emitter.EmitterPosition.X - origin.X;
			randf = random.NextFloat();
			position.Y += (randf * 2 - 1) * emitter.PositionVariance.Y;
			position.Y += emitter.EmitterPosition.Y - origin.Y;

			// Only the 2x2 linear part of the transform is applied here, because the translation
			// is already held in EmitPosition, which is added to form RenderPosition.
			particle->Position.X = transform.A * position.X + transform.B * position.Y;
			particle->Position.Y = transform.C * position.X + transform.D * position.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			/* Particle Direction */
			rand = 1 - random.NextFloat() * 2;
			// Emitter.Angle is in degrees; CosSin gives a unit vector, which is transformed like
			// the position and then scaled by speed to become the velocity.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rand),
				out localPosition.X, out localPosition.Y);
			particle->Direction.X = transform.A * localPosition.X + transform.B * localPosition.Y;
			particle->Direction.Y = transform.C * localPosition.X + transform.D * localPosition.Y;

			/* Particle Speed */
			rand = 1 - random.NextFloat() * 2;
			var speed = emitter.Speed + emitter.SpeedVariance * rand;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			rand = 1 - random.NextFloat() * 2;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rand;

			rand = 1 - random.NextFloat() * 2;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rand;

			// Adds the parent context's velocity, scaled by SpeedInheritance, after the particle's
			// own speed has been applied.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			rand = 1 - random.NextFloat() * 2;
			// Each color channel blends keyframe 0 with the parent's color by ColorInheritance and
			// then adds variance; for example a keyframe value of 1.0, a parent value of 0.2 and
			// an inheritance of 0.25 give 0.8 before variance. KeyFrames must contain at least one
			// entry.
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + (emitterContext.Color.R * emitter.ColorInheritance);
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rand;

			rand = 1 - random.NextFloat() * 2;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + (emitterContext.Color.G * emitter.ColorInheritance);
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rand;

			rand = 1 - random.NextFloat() * 2;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + (emitterContext.Color.B * emitter.ColorInheritance);
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rand;

			rand = 1 - random.NextFloat() * 2;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + (emitterContext.Color.A * emitter.ColorInheritance);
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rand;

			rand = 1 - random.NextFloat() * 2;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + (emitterContext.Size.X * emitter.SizeInheritance);
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rand;
			// RenderSize mirrors Size, because the child contexts read their size from RenderSizeX
			// and RenderSizeY.
			particle->RenderSizeX = particle->SizeX;

			rand = 1 - random.NextFloat() * 2;
			particle->SizeY = layer.KeyFrames[0].Size.Y;
			particle->SizeY = particle->SizeY * (1 - emitter.SizeInheritance) + (emitterContext.Size.Y * emitter.SizeInheritance);
			particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * rand;
			particle->RenderSizeY = particle->SizeY;

			rand = 1 - random.NextFloat() * 2;
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * rand;

			rand = 1 - random.NextFloat() * 2;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rand;

			rand = 1 - random.NextFloat() * 2;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
		}

		/// <summary>
		/// frameTime is in milliseconds and becomes seconds in delta. Live particles are updated
		/// before any are emitted, so a particle born this frame is not stepped a second time in
		/// the update loop.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random,
			in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			/*
			 Explicit Euler Method
			 d(v)/dt = F / m
			 d(r)/dt = v
			*/

			/* Delta Time */
			var delta = frameTime * 0.001f;
			// Turns leftover seconds into a fraction of the frame for InitParticle; for example a
			// leftover of 0.004 with a delta of 0.016 gives 0.25.
			var cDelta = 1 / delta;
			layer.ElapsedTime += delta;

			// Pins the byte array so the particle pointers stay valid for the whole update.
			fixed (byte* particlesBytes = layer.ParticlesData)
			{
				var particles = (Particle7848008*)particlesBytes;

				var birthLayer = layer.BirthLayer;
				// One stack-allocated context holds this frame's scaled gravity and wind and the
				// layer's elapsed time, and is shared by every StepParticle call.
				var physicsContext = stackalloc PhysicsEnvironmentContext[1];
				physicsContext->ElapsedTime = layer.ElapsedTime;
				/* Physics Environment */
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);
				/* Update Particles */
				for (int i = 0; i < layer.ParticlesCount; i++)
				{

					// ProcessLifeTime adds delta and is true while the current segment is still
					// running. Otherwise the slot is reprocessed through i-- after either a
					// keyframe advance or a removal.
					if (ProcessLifeTime(particles + i, layer.KeyFrames, delta))
					{
						StepParticle(in layer.PhysicsEnvironment, physicsContext,
							particles + i,
							delta);
					}
					else
					{
						if (!NextKeyFrame(random, in layer.Emitter,
							layer.KeyFrames, particles + i))
						{
							// Removal swaps the last particle into slot i. That particle has not
							// been updated yet this frame, so reprocessing slot i handles it.
							birthLayer.RemoveEmitter(i);
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// Takes back the delta that ProcessLifeTime already added, because the
							// reprocessing pass adds it again; without this the frame's time would
							// be counted twice.
							particles[i].ElapsedTime -= delta;
						}
						i--;
						continue;
					}
					/* Emitters Context */
					ref var updateEmitterContext = ref birthLayer.EmitterContexts[i];
					// Keeping last frame's position in PrevPosition lets InitParticle in the birth
					// layer interpolate along the particle's path.
					updateEmitterContext.PrevPosition = updateEmitterContext.Position;
					updateEmitterContext.Position = particles[i].RenderPosition;
					updateEmitterContext.Direction = particles[i].Direction;
					updateEmitterContext.Color.R = particles[i].ColorR;
					updateEmitterContext.Color.G = particles[i].ColorG;
					updateEmitterContext.Color.B = particles[i].ColorB;
					updateEmitterContext.Color.A = particles[i].ColorA;
					updateEmitterContext.Size.X = particles[i].RenderSizeX;
					updateEmitterContext.Size.Y = particles[i].RenderSizeY;
				}
				/* Emit Particle */
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				// These are this layer's own spawning contexts, which are separate from the birth
				// layer's contexts that describe this layer's particles.
				var emitterContext = layer.EmitterContexts;
				// The limit is the smaller of ParticleLimit and Capacity. A negative ParticleLimit
				// wraps to a large uint in the cast and so ends up at Capacity.
				var maxParticles = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (maxParticles > layer.Capacity) maxParticles = layer.Capacity;
				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref var currentContext = ref emitterContext[i];
					// The burst drains EmitParticleCount one particle at a time. Whatever the
					// particle limit blocks stays in the count and is emitted in a later frame
					// when slots are free.
					while (currentContext.EmitParticleCount > 0
						&& layer.ParticlesCount < maxParticles)
					{
						InitParticle(random, layer,
							ref currentContext,
							in origin, in transform,
							particles + layer.ParticlesCount,
							0);
						// Sets the rates toward keyframe 1. The result is ignored here, so a new
						// particle always joins the layer.
						NextKeyFrame(random, in layer.Emitter,
							layer.KeyFrames, particles + layer.ParticlesCount);
						// PrevPosition equals Position at first, so the child's first
						// interpolation has no offset.
						ref var emitterContext2 = ref birthLayer.AddEmitter();
						emitterContext2.Position = particles[layer.ParticlesCount].RenderPosition;
						emitterContext2.PrevPosition = emitterContext2.Position;
						emitterContext2.Direction = particles[layer.ParticlesCount].Direction;
						emitterContext2.Color.R = particles[layer.ParticlesCount].ColorR;
						emitterContext2.Color.G = particles[layer.ParticlesCount].ColorG;
						emitterContext2.Color.B = particles[layer.ParticlesCount].ColorB;
						emitterContext2.Color.A = particles[layer.ParticlesCount].ColorA;
						emitterContext2.Size.X = particles[layer.ParticlesCount].RenderSizeX;
						emitterContext2.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
						// Burst particles start with an empty carried time, so their timed
						// emission begins from zero.
						emitterContext2.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
						emitterContext2.EmitCount = 0;
						emitterContext2.LifeTime = particles[layer.ParticlesCount].LifeTime;
						// An emitter that fails the probability roll gets an elapsed time of
						// float.MinValue. That keeps it below zero, where the rate loop skips it,
						// and because adding delta to it does not change it, it stays there.
						emitterContext2.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability)
							? 0
							: float.MinValue;
						// The count is raised only after the slot is filled, so particles +
						// ParticlesCount keeps pointing at the slot being built.
						layer.ParticlesCount++;
						currentContext.EmitParticleCount--;
					}
				}
				/* Emit Step */
				ref readonly var emitterEnvironment = ref layer.EmitterEnvironment;
				// EmissionRate is the time in seconds between emissions; zero or a negative value
				// turns off timed emission.
				var emissionRate = emitterEnvironment.EmissionRate;
				if (emissionRate > 0)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{

						ref var currentContext = ref emitterContext[i];
						var elapsedTime = currentContext.ElapsedTime += delta;
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0) continue;
						// A Duration of -1 means the context emits with no time limit.
						if (emitterEnvironment.Duration != -1
							&& elapsedTime > emitterEnvironment.Duration)
						{ continue; }

						// The emit window is a fraction of the context's lifetime; for example
						// LifeTime 4, Start 0.25 and End 0.5 allow emission only between 1 and 2
						// seconds.
						if (emitterEnvironment.StartEmitTimePercent != 0
							|| emitterEnvironment.EndEmitTimePercent != 1)
						{
							var start = emitterEnvironment.StartEmitTimePercent * currentContext.LifeTime;
							var end = emitterEnvironment.EndEmitTimePercent * currentContext.LifeTime;
							if (currentContext.ElapsedTime < start || currentContext.ElapsedTime > end)
							{
								continue;
							}
						}

						// EmitCount carries time that is left over between frames; for example
						// with a rate of 0.01, a carry of 0.003 and a delta of 0.016, dt is 0.019,
						// so one particle is emitted and 0.009 is carried forward.
						var dt = currentContext.EmitCount + delta;
						while (dt >= emissionRate && layer.ParticlesCount < maxParticles)
						{
							// After the subtraction, dt is how long ago in this frame the particle
							// was born, and it is used both for interpolation and for the catch-up
							// step.
							dt -= emissionRate;
							InitParticle(random, layer,
								ref currentContext,
								in origin, in transform,
								particles + layer.ParticlesCount,
								dt * cDelta);
							NextKeyFrame(random, in layer.Emitter,
								layer.KeyFrames, particles + layer.ParticlesCount);
							// The new particle is advanced by the leftover dt so that particles
							// from one frame do not bunch up. If that time passes a keyframe, the
							// particle moves on to its next keyframe as a live particle does, and
							// it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, dt);
							while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
								kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
							if (kept)
							{
								// The child's PrevPosition is taken before the catch-up step and
								// its Position after it, so the child layer sees the particle's
								// movement over dt.
								ref var emitterContext2 = ref birthLayer.AddEmitter();
								emitterContext2.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
								StepParticle(in layer.PhysicsEnvironment, physicsContext,
									particles + layer.ParticlesCount, dt);
								emitterContext2.Position = particles[layer.ParticlesCount].RenderPosition;
								emitterContext2.Direction = particles[layer.ParticlesCount].Direction;
								emitterContext2.Color.R = particles[layer.ParticlesCount].ColorR;
								emitterContext2.Color.G = particles[layer.ParticlesCount].ColorG;
								emitterContext2.Color.B = particles[layer.ParticlesCount].ColorB;
								emitterContext2.Color.A = particles[layer.ParticlesCount].ColorA;
								emitterContext2.Size.X = particles[layer.ParticlesCount].RenderSizeX;
								emitterContext2.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
								emitterContext2.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
								// Sets the child's carried time to dt - delta; for example a dt of
								// 0.009 with a delta of 0.016 gives -0.007.
								emitterContext2.EmitCount = dt - delta;
								emitterContext2.LifeTime = particles[layer.ParticlesCount].LifeTime;
								emitterContext2.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability)
									? 0
									: float.MinValue;
								layer.ParticlesCount++;
							}
						}
						// When the particle limit stops the loop, whole intervals are dropped so
						// the backlog cannot burst out later; for example a rate of 0.01 and a dt
						// of 0.035 leave 0.005.
						if (dt >= emissionRate)
						{
							dt %= emissionRate;
						}
						currentContext.EmitCount = dt;
					}
				}
			}
		}

		/// <summary>
		/// The index points at the keyframe being approached, so this stays true until that
		/// keyframe's start time; for example a LifeTime of 2 and a StartTimePercent of 0.5 give
		/// true until 1.0 seconds.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle7848008* particle,
			KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}
		/// <summary>
		/// Scales gravity and wind once per frame instead of once per particle.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment,
			in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}
		/// <summary>
		/// Applies the keyframe rates and then forces. Velocity is updated before position, so the
		/// move uses the new velocity, and wind moves the position directly instead of the
		/// velocity.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
			PhysicsEnvironmentContext* context,
			Particle7848008* particle, float timeInSeconds)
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
			// Radial and tangential acceleration depend on the direction from the emit point,
			// which does not exist at a zero offset, so both are skipped there.
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				Vector2D.Normalize(in particle->Position, out Vector2D normalized);
				// A vector perpendicular to the radial one; for example a normalized (1,0) gives
				// (0,-1).
				Vector2D tang = new Vector2D(normalized.Y, -normalized.X);
				normalized.X *= particle->RadialAccel;
				normalized.Y *= particle->RadialAccel;
				tang.X *= particle->TangentialAccel;
				tang.Y *= particle->TangentialAccel;
				acceleration.X = normalized.X + tang.X;
				acceleration.Y = normalized.Y + tang.Y;
			}
			/* Gravity */
			acceleration.X += context->Gravity.X;
			acceleration.Y += context->Gravity.Y;

			/* Magnetic Force */
			Vector2D magnetic;
			// The pull grows linearly with the distance from the particle's full position,
			// EmitPosition plus Position, to MagneticPoint.
			magnetic.X = (physicsEnvironment.MagneticPoint.X
				- particle->EmitPosition.X
				- particle->Position.X)
				* physicsEnvironment.MagneticForce;
			magnetic.Y = (physicsEnvironment.MagneticPoint.Y
				- particle->EmitPosition.Y
				- particle->Position.Y)
				* physicsEnvironment.MagneticForce;
			Vector2D.Add(in acceleration, in magnetic, out acceleration);

			/* Air Resistance */
			Vector2D airResistance;
			airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

			Vector2D.Add(in acceleration, in airResistance, out acceleration);

			/* Add Acceleration To Current Direction  */
			particle->Direction.X += acceleration.X * timeInSeconds;
			particle->Direction.Y += acceleration.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			/* Wind */
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			// Blending and the Bezier offset change only RenderPosition. RenderPosition is rebuilt
			// from Position at each step, so these effects do not build up over frames.
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			/* Linear Interpolation */
			var linearPercent = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition,
				linearPercent, out particle->RenderPosition);

			/* Bezier Interpolation */
			var bezierPercent = particle->ElapsedTime / particle->LifeTime;
			Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1,
				in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, bezierPercent, out var sumPosition);
			Vector2D.Add(in particle->RenderPosition, in sumPosition, out particle->RenderPosition);
		}
		/// <summary>
		/// The flags on the keyframe being left decide which properties animate, and the others get
		/// a zero rate. Each rate is (target plus variance minus current) divided by the time left
		/// to the next keyframe. Returns false when the particle should end.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random,
			in Emitter emitter,
			KeyFrame2[] keyframes,
			Particle7848008* particle)
		{
			// At the last keyframe the particle ends unless the emitter loops and it has a
			// lifetime; looping restarts the particle's keyframe time at zero.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0) return false;

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}

			ref var currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
			var keyFrameFlags = currentKeyFrame.UpdateFlags;

			particle->KeyFrameIndex++;
			ref var nextKeyFrame = ref keyframes[particle->KeyFrameIndex];

			// For example a LifeTime of 2, a next StartTimePercent of 0.5 and an ElapsedTime of
			// 0.2 give 1/0.8 = 1.25, so a color moving from 0.4 to 0.9 changes by 0.625 per
			// second.
			var invDuration = 1 / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			float rand, color, delta;

			if ((keyFrameFlags & ParticlesFlags.ColorR) != 0)
			{
				rand = 1 - random.NextFloat() * 2;
				color = nextKeyFrame.Color.R;
				delta = (color + nextKeyFrame.ColorVariance.R * rand - particle->ColorR) * invDuration;
				particle->DeltaColorR = delta;
			}
			else particle->DeltaColorR = 0;

			if ((keyFrameFlags & ParticlesFlags.ColorG) != 0)
			{
				rand = 1 - random.NextFloat() * 2;
				color = nextKeyFrame.Color.G;
				delta = (color + nextKeyFrame.ColorVariance.G * rand - particle->ColorG) * invDuration;
				particle->DeltaColorG = delta;
			}
			else particle->DeltaColorG = 0;

			if ((keyFrameFlags & ParticlesFlags.ColorB) != 0)
			{
				rand = 1 - random.NextFloat() * 2;
				color = nextKeyFrame.Color.B;
				delta = (color + nextKeyFrame.ColorVariance.B * rand - particle->ColorB) * invDuration;
				particle->DeltaColorB = delta;
			}
			else particle->DeltaColorB = 0;

			if ((keyFrameFlags & ParticlesFlags.ColorA) != 0)
			{
				rand = 1 - random.NextFloat() * 2;
				color = nextKeyFrame.Color.A;
				delta = (color + nextKeyFrame.ColorVariance.A * rand - particle->ColorA) * invDuration;
				particle->DeltaColorA = delta;
			}
			else particle->DeltaColorA = 0;

			if ((keyFrameFlags & ParticlesFlags.SizeX) != 0)
			{
				rand = 1 - random.NextFloat() * 2;
				delta = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * rand - particle->SizeX) * invDuration;
				particle->DeltaSizeX = delta;
			}
			else particle->DeltaSizeX = 0;

			if ((keyFrameFlags & ParticlesFlags.SizeY) != 0)
			{
				rand = 1 - random.NextFloat() * 2;
				delta = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * rand - particle->SizeY) * invDuration;
				particle->DeltaSizeY = delta;
			}
			else particle->DeltaSizeY = 0;

			if ((keyFrameFlags & ParticlesFlags.Rotate) != 0)
			{
				rand = 1 - random.NextFloat() * 2;
				delta = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * rand - particle->Rotate) * invDuration;
				particle->DeltaRotate = delta;
			}
			else particle->DeltaRotate = 0;

			// The random value is drawn before the flag test and used by both branches. If the
			// flag is not set, FrameSpeed goes back to a value drawn from the emitter's speed and
			// variance.
			rand = 1 - random.NextFloat() * 2;
			if ((keyFrameFlags & ParticlesFlags.Frame) != 0)
			{
				delta = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * rand - particle->Frame) * invDuration;
				particle->FrameSpeed = delta;
			}
			else particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;

			return true;
		}
	}

	#endregion
}
