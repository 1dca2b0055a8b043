/*
 * Simulates one layer of a 2D particle system whose particles are raw structs in a byte buffer.
 * Each Update ages every particle and moves it through keyframes, which set linear rates for
 * color, size and frame. It then integrates the particle's physics, or swap-removes it when its
 * keyframes run out and opens an emitter in the layer's DeathLayer at its final state. Next, each
 * emitter context of this layer emits its pending burst and then emits at a fixed time interval.
 * InitParticle sets up each new particle and NextKeyFrame gives it its first rates, all drawing on
 * the one XorshiftRandom passed in.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1054066158 : LayerUpdater
	{
		/// <summary>
		/// Byte size of one particle record; Update reinterprets layer.ParticlesData as an array of
		/// Particle13877320 of this size.
		/// </summary>
		public override unsafe int ParticleSize { get { return sizeof(Particle13877320); } }

		/// <summary>
		/// Fills a fresh particle from the emitter, keyframe 0 and the emitting context. delta is
		/// the fraction of the frame since the spawn instant, used to place the emit point between
		/// the context's current and previous positions.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
		{
			float randomness;
			Vector2D position, random2;
			ref var emitter = ref layer.Emitter;
			// Each randomness value runs from 1 down to -1 as NextFloat runs from 0 to 1, so each
			// variance spreads symmetrically around its base value.
			randomness = 1.0f - random.NextFloat() * 2;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomness;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;
			Vector2D velocity = default(Vector2D);
			// EmitPosition = Position + (PrevPosition - Position) * delta. With delta 0 the
			// particle starts at the context's current position, and with 0.6 it starts 60% of the
			// way back toward the previous one.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out velocity);
			Vector2D.Multiply(in velocity, delta, out velocity);
			Vector2D.Add(in emitterContext.Position, in velocity, out particle->EmitPosition);
			// The emitter-function offset, the position jitter and the emitter position relative
			// to origin are summed, then rotated and scaled by the 2x2 matrix (A B; C D). Position
			// stays relative to EmitPosition.
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
			random2.X = random.NextFloat();
			position.X += (random2.X * 2 - 1) * emitter.PositionVariance.X;
			position.X += emitter.EmitterPosition.X - origin.X;
			random2.Y = random.NextFloat();
			position.Y += (random2.Y * 2 - 1) * emitter.PositionVariance.Y;
			position.Y += emitter.EmitterPosition.Y - origin.Y;
			particle->Position.X = (transform.A * position.X + transform.B * position.Y);
			particle->Position.Y = (transform.C * position.X + transform.D * position.Y);
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			// The launch direction points from DirectionOrigin's negation through the spawn
			// offset, using the untransformed offset and then the same matrix.
			position.X += emitter.DirectionOrigin.X;
			position.Y += emitter.DirectionOrigin.Y;
			// A zero vector is left as zero rather than normalized, so such a particle gets no
			// speed from the emitter and moves only by inherited speed and forces.
			if (position.X != 0 || position.Y != 0)
				Vector2D.Normalize(in position, out position);
			particle->Direction.X = (transform.A * position.X + transform.B * position.Y);
			particle->Direction.Y = (transform.C * position.X + transform.D * position.Y);
			randomness = 1.0f - random.NextFloat() * 2;
			float mag = emitter.Speed + emitter.SpeedVariance * randomness;
			particle->Direction.X *= mag;
			particle->Direction.Y *= mag;
			randomness = 1.0f - random.NextFloat() * 2;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomness;
			randomness = 1.0f - random.NextFloat() * 2;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomness;
			// Adds a share of the emitting context's own motion; with SpeedInheritance 0 the
			// particle ignores it.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
			// The same two random numbers used for position jitter pick the color-mask pixel, so
			// the sampled pixel follows where the particle lands inside its jitter box. Scaling by
			// Width - 1 and Height - 1 keeps the indices inside the image for values in 0 to 1.
			int rx = (int)(random2.X * (emitter.ColorMaskImageSize.Width - 1));
			int ry = (int)(random2.Y * (emitter.ColorMaskImageSize.Height - 1));
			uint* pixel = (uint*)(emitter.ColorMaskImage);
			pixel += rx + ry * (emitter.ColorMaskImageSize.Width);
			Color color;
			color.Argb = *pixel;
			ColorF mask;
			// Converts the 8-bit channels to 0 to 1 factors, which are stored so NextKeyFrame can
			// mask later keyframe colors the same way.
			mask.R = color.R * (1 / 255.0f);
			mask.G = color.G * (1 / 255.0f);
			mask.B = color.B * (1 / 255.0f);
			mask.A = color.A * (1 / 255.0f);
			randomness = 1.0f - random.NextFloat() * 2;
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorMaskR = mask.R;
			particle->ColorR *= mask.R;
			// Blends the masked keyframe color with the context color by ColorInheritance. For
			// base 1, mask 0.5, inheritance 0.25 and context 0.8, this gives 0.5 * 0.75 + 0.8 *
			// 0.25 = 0.575 before variance. Variance is added after masking and so is not masked.
			particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomness;
			randomness = 1.0f - random.NextFloat() * 2;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorMaskG = mask.G;
			particle->ColorG *= mask.G;
			particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomness;
			randomness = 1.0f - random.NextFloat() * 2;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorMaskB = mask.B;
			particle->ColorB *= mask.B;
			particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomness;
			randomness = 1.0f - random.NextFloat() * 2;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorMaskA = mask.A;
			particle->ColorA *= mask.A;
			particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomness;
			randomness = 1.0f - random.NextFloat() * 2;
			// Size uses the same inheritance blend as color but no mask; RenderSizeX starts equal
			// to SizeX.
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomness;
			particle->RenderSizeX = particle->SizeX;
			randomness = 1.0f - random.NextFloat() * 2;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomness;
			randomness = 1.0f - random.NextFloat() * 2;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomness;
		}

		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime is in milliseconds; every stored time is in seconds.
			float deltaTime = frameTime * 0.001f;
			float invDeltaTime = 1.0f / deltaTime;
			layer.ElapsedTime += deltaTime;
			fixed (byte* particlesPointer = layer.ParticlesData)
			{
				var particles = (Particle13877320*)particlesPointer;
				var emotion = layer.DeathLayer;
				PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
				context->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);

				// Dead particles are replaced by the last one. i is stepped back so that slot is
				// processed again, which also replays a particle that crossed a keyframe.
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// True while the particle has not reached the start of the keyframe it is
					// heading toward, and only then does it move this frame.
					if (ProcessLifeTime(&particles[i], layer.KeyFrames, deltaTime))
						StepParticle(in layer.PhysicsEnvironment, context, &particles[i], deltaTime);
					else
					{
						// A false return means no keyframe is left. The particle's final render
						// state seeds a new emitter in the death layer, then it is swap-removed
						// without preserving order.
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
						{
							ref var emitterContext = ref emotion.AddEmitter();
							emitterContext.Position = particles[i].RenderPosition;
							// Equal previous and current positions make every rate-based spawn in
							// the death layer start at this exact spot.
							emitterContext.PrevPosition = emitterContext.Position;
							emitterContext.Direction = particles[i].Direction;
							emitterContext.Color.R = particles[i].ColorR;
							emitterContext.Color.G = particles[i].ColorG;
							emitterContext.Color.B = particles[i].ColorB;
							emitterContext.Color.A = particles[i].ColorA;
							emitterContext.Size.X = particles[i].RenderSizeX;
							// The burst is set regardless of the probability roll below; the roll
							// only decides whether rate-based emission can ever run.
							emitterContext.EmitParticleCount = emotion.EmitterEnvironment.InitialParticleCount;
							emitterContext.EmitCount = 0;
							emitterContext.LifeTime = particles[i].LifeTime;
							emitterContext.ElapsedTime = random.NextFloat() <= emotion.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// Undoes this frame's aging, because the retry through i-- adds
							// deltaTime again against the new keyframe's start time.
							particles[i].ElapsedTime -= deltaTime;
						}
						i--;
						continue;
					}
				}

				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				var emitterContexts = layer.EmitterContexts;
				// The particle count is capped by the smaller of the environment limit and the
				// buffer capacity.
				uint capacity = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (capacity > layer.Capacity)
					capacity = layer.Capacity;
				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref var emitterContext = ref emitterContexts[i];
					// Burst particles are counted even if NextKeyFrame reports they have no
					// keyframe left, and they are spawned with delta 0 and are not aged this
					// frame.
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < capacity)
					{
						InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0);
						NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}

				ref var envrionment = ref layer.EmitterEnvironment;
				float emitRate = envrionment.EmissionRate;
				if (emitRate > 0)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref var emitterContext = ref emitterContexts[i];
						float elapse = emitterContext.ElapsedTime += deltaTime;
						// A context that failed its probability roll never emits over time.
						if (elapse < 0)
							continue;
						// Duration -1 means the context keeps emitting for as long as the other
						// checks allow.
						if (envrionment.Duration != -1 && elapse > envrionment.Duration)
							continue;
						// With the default window of 0 to 1, the window check is skipped.
						// Otherwise emission happens only between those fractions of the context's
						// LifeTime; for LifeTime 4 and 0.25 to 0.5, that is from 1 s to 2 s.
						if (envrionment.StartEmitTimePercent != 0 || envrionment.EndEmitTimePercent != 1.0f)
						{
							float emitStartTime = envrionment.StartEmitTimePercent * emitterContext.LifeTime;
							float emitEndTime = envrionment.EndEmitTimePercent * emitterContext.LifeTime;
							if (emitterContext.ElapsedTime < emitStartTime || emitterContext.ElapsedTime > emitEndTime)
								continue;
						}
						// EmitCount carries leftover seconds between frames and emitRate is
						// seconds per particle. For rate 0.01, step 0.025 and carry 0, particles
						// spawn with 0.015 and 0.005 s left and 0.005 is carried over.
						float emitCount = emitterContext.EmitCount + deltaTime;
						while (emitCount >= emitRate && layer.ParticlesCount < capacity)
						{
							emitCount -= emitRate;
							// emitCount * invDeltaTime is the leftover as a fraction of the frame,
							// so earlier spawns start nearer PrevPosition.
							InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitCount * invDeltaTime);
							NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
							while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
								kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
							if (kept)
							{
								StepParticle(in layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], emitCount);
								layer.ParticlesCount++;
							}
						}
						// Reached only when capacity stopped the loop; whole intervals are dropped
						// so a backlog is not emitted later.
						if (emitCount >= emitRate)
							emitCount %= emitRate;
						emitterContext.EmitCount = emitCount;
					}
				}
			}
		}

		/// <summary>
		/// Ages the particle and reports whether it is still before the start of its current target
		/// keyframe. For LifeTime 2 and StartTimePercent 0.5, it returns true while ElapsedTime is
		/// below 1.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Gravity and wind are scaled by the layer scale once per Update into the shared context
		/// that StepParticle reads.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Advances one particle by timeInSeconds: the keyframe rates move color, size and frame,
		/// then forces change the velocity before the velocity moves the position.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle13877320* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Frame += timeInSeconds * particle->FrameSpeed;
			Vector2D acceleration = Vector2D.Zero;
			// Radial acceleration points along the offset from the emit point and tangential
			// acceleration along (-y, x), its perpendicular. At the emit point neither is defined,
			// so both are skipped.
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				Vector2D.Normalize(in particle->Position, out var position);
				var normalTangentialAccel = new Vector2D(-position.Y, position.X);
				position.X *= particle->RadialAccel;
				position.Y *= particle->RadialAccel;
				normalTangentialAccel.X *= particle->TangentialAccel;
				normalTangentialAccel.Y *= particle->TangentialAccel;
				acceleration.X = position.X + normalTangentialAccel.X;
				acceleration.Y = position.Y + normalTangentialAccel.Y;
			}
			acceleration.X += context->Gravity.X;
			acceleration.Y += context->Gravity.Y;
			// The pull is proportional to the vector from the particle's unblended absolute
			// position (EmitPosition + Position) to MagneticPoint.
			Vector2D.Subtract(physicsEnvironment.MagneticPoint, particle->EmitPosition, out var magnetic);
			Vector2D.Subtract(magnetic, particle->Position, out magnetic);
			Vector2D.Multiply(magnetic, physicsEnvironment.MagneticForce, out magnetic);
			Vector2D.Add(acceleration, magnetic, out acceleration);
			// Drag opposes the current velocity in proportion to it.
			Vector2D.Multiply(particle->Direction, -physicsEnvironment.AirResistance, out var airResistance);
			Vector2D.Add(acceleration, airResistance, out acceleration);

			particle->Direction.X += acceleration.X * timeInSeconds;
			particle->Direction.Y += acceleration.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			// Wind moves the position directly without entering the velocity, so drag does not act
			// on it.
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			// RenderPosition is rebuilt from EmitPosition + Position each step before mixing, so
			// the pull toward BlendPosition grows with age and does not compound across frames.
			float percent = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, percent, out particle->RenderPosition);
		}

		/// <summary>
		/// Moves the particle to its next keyframe and sets per-second rates so each flagged value
		/// reaches that keyframe's target by its start time. Returns false when the particle has no
		/// keyframe left.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle)
		{
			// On the last keyframe, a non-looping particle, or one with no lifetime, reports
			// death; a looping one restarts its clock from keyframe 0 before interpolating toward
			// keyframe 1.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
					return false;
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}
			ref var previousKeyframe = ref keyframes[particle->KeyFrameIndex];
			var flags = previousKeyframe.UpdateFlags;
			particle->KeyFrameIndex++;
			ref var nextKeyframe = ref keyframes[particle->KeyFrameIndex];
			// step is 1 divided by the seconds left until the next keyframe starts. Moving from
			// 0.2 to 0.8 with 0.5 s left gives step 2 and a rate of 1.2 per second.
			float step = 1.0f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			float randomness;

			// The flags of the keyframe being left decide which channels animate toward the next
			// one; unflagged channels hold steady.
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				randomness = 1.0f - random.NextFloat() * 2;
				// Target colors are multiplied by the particle's stored mask, as at spawn, while
				// their variance is not.
				float color = nextKeyframe.Color.R * particle->ColorMaskR;
				particle->DeltaColorR = (color + nextKeyframe.ColorVariance.R * randomness - particle->ColorR) * step;
			}
			else
				particle->DeltaColorR = 0;
			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				randomness = 1.0f - random.NextFloat() * 2;
				float color = nextKeyframe.Color.G * particle->ColorMaskG;
				particle->DeltaColorG = (color + nextKeyframe.ColorVariance.G * randomness - particle->ColorG) * step;
			}
			else
				particle->DeltaColorG = 0;
			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				randomness = 1.0f - random.NextFloat() * 2;
				float color = nextKeyframe.Color.B * particle->ColorMaskB;
				particle->DeltaColorB = (color + nextKeyframe.ColorVariance.B * randomness - particle->ColorB) * step;
			}
			else
				particle->DeltaColorB = 0;
			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				randomness = 1.0f - random.NextFloat() * 2;
				float color = nextKeyframe.Color.A * particle->ColorMaskA;
				particle->DeltaColorA = (color + nextKeyframe.ColorVariance.A * randomness - particle->ColorA) * step;
			}
			else
				particle->DeltaColorA = 0;
			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				randomness = 1.0f - random.NextFloat() * 2;
				particle->DeltaSizeX = (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * randomness - particle->SizeX) * step;
			}
			else
				particle->DeltaSizeX = 0;
			// One random value is drawn here whether or not the frame flag is set.
			randomness = 1.0f - random.NextFloat() * 2;
			if ((flags & ParticlesFlags.Frame) != 0)
				particle->FrameSpeed = (nextKeyframe.Frame + nextKeyframe.FrameVariance * randomness - particle->Frame) * step;
			else
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomness;
			return true;
		}
	}
}
