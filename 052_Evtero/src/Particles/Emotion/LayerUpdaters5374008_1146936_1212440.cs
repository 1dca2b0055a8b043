/*
 * Three particle updaters share one frame loop and differ only in which per-particle channels they
 * carry. LayerUpdater5374008 carries alpha, SizeX and sprite frame, LayerUpdater1146936 carries
 * green, blue and SizeX, and LayerUpdater1212440 carries green, alpha and SizeX. Update first ages
 * the live particles in the layer's pinned byte buffer and removes dead ones. It then lets each
 * emitter context spawn new particles from the time it has accumulated. NextKeyFrame turns the gap
 * to the next keyframe into per-second rates, and StepParticle applies those rates linearly.
 * Random draws happen in a fixed order, so reordering any draw changes the results for the same
 * seed.
 */
namespace Evtero.Particles.Emotion
{
	using Evtero.Utils;

	/// <summary>
	/// Updater for particles whose animated channels are alpha, SizeX and a sprite frame index with
	/// its own speed.
	/// </summary>
	public class LayerUpdater5374008 : LayerUpdater
	{
		/// <inheritdoc/>
		public override unsafe int ParticleSize => sizeof(Particle5373960);

		/// <summary>
		/// Fills a fresh particle in place: lifetime, emit point, local position, velocity and the
		/// keyframe 0 channel values. Delta is the fraction of this frame that has passed since the
		/// particle's emit moment; it places the particle between the emitter's previous and
		/// current positions.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5373960* particle, float delta)
		{
			Vector2D position;
			float random0;
			ref Emitter emitter = ref layer.Emitter;
			// With NextFloat giving v, the factor is 1 - 2v, so v = 0.25 gives 0.5 and LifeTime 2
			// with variance 1 gives 2.5.
			random0 = 1.0f - random.NextFloat() * 2.0f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random0;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;
			Vector2D deltaPosition = default;
			// EmitPosition is Position plus (PrevPosition - Position) * delta, so delta 0 gives
			// the current emitter position and delta 0.5 gives the midpoint of the emitter's last
			// move.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPosition);
			Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);
			Vector2D.Add(in emitterContext.Position, in deltaPosition, out particle->EmitPosition);
			// The emitter function supplies a shape offset, which is then jittered by
			// PositionVariance and shifted by the emitter's position relative to origin.
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
			random0 = random.NextFloat();
			position.X += (random0 * 2.0f - 1.0f) * emitter.PositionVariance.X;
			position.X += emitter.EmitterPosition.X - origin.X;
			random0 = random.NextFloat();
			position.Y += (random0 * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			position.Y += emitter.EmitterPosition.Y - origin.Y;
			// The local offset goes through the 2x2 transform as (A·x + B·y, C·x + D·y);
			// RenderPosition is always EmitPosition plus this local offset.
			particle->Position.X = transform.A * position.X + transform.B * position.Y;
			particle->Position.Y = transform.C * position.X + transform.D * position.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			random0 = 1.0f - random.NextFloat() * 2.0f;
			// Angle is in degrees; the unit direction is transformed by the same matrix as the
			// position, so it rotates and scales with the layer.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * random0), out float cos, out float sin);
			particle->Direction.X = transform.A * cos + transform.B * sin;
			particle->Direction.Y = transform.C * cos + transform.D * sin;
			random0 = 1.0f - random.NextFloat() * 2.0f;
			// The factor is reused as the sampled speed, which scales the transformed direction
			// into a velocity.
			random0 = emitter.Speed + emitter.SpeedVariance * random0;
			particle->Direction.X *= random0;
			particle->Direction.Y *= random0;
			random0 = 1.0f - random.NextFloat() * 2.0f;
			// Start values come from keyframe 0 plus its variance; NextKeyFrame later sets the
			// rates that carry them toward keyframe 1.
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * random0;
			random0 = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * random0;
			random0 = 1.0f - random.NextFloat() * 2.0f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * random0;
			random0 = 1.0f - random.NextFloat() * 2.0f;
			// This FrameSpeed is provisional, because the NextKeyFrame call that follows every
			// InitParticle overwrites it.
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random0;
		}

		/// <summary>
		/// Advances every live particle by frameTime milliseconds, then emits new ones; aging runs
		/// before emission so that new particles are not aged twice.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime is in milliseconds, so 16 becomes 0.016 s and invTimeInSeconds becomes
			// 62.5.
			float timeInSeconds = frameTime * 0.001f;
			float invTimeInSeconds = 1.0f / timeInSeconds;
			layer.ElapsedTime += timeInSeconds;
			// The buffer is pinned for the whole pass because particles are read and written
			// through raw pointers.
			fixed (byte* particleBytes = layer.ParticlesData)
			{
				var particles = (Particle5373960*)particleBytes;
				PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
				context->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);
				for (int i = 0; i < layer.ParticlesCount; i++)
                {
					// KeyFrameIndex names the keyframe the particle is heading toward; true means
					// its age is still before that keyframe's start, so it just moves.
					if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
					{
						StepParticle(in layer.PhysicsEnvironment, context, & particles[i], timeInSeconds);
					}
					else
					{
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, & particles[i]))
						{
							// Swap-remove: the last live particle is copied into this slot and the
							// count shrinks, so order is not kept.
							--layer.ParticlesCount;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// This frame's time is already counted in the age, so it is taken
							// back before the slot is processed again.
							particles[i].ElapsedTime -= timeInSeconds;
						}
						// Stepping back makes the loop visit this slot again, either to process
						// the particle moved in or to recheck the one that advanced keyframes.
						// With 3 particles and slot 1 dying, slot 1 then holds the former slot 2
						// and the loop ends after it.
						--i;
					}
				}
				// Prepare runs once per frame, after aging and before any Emit call in this frame.
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				EmitterContext[] contexts = layer.EmitterContexts;
				// A negative ParticleLimit becomes a huge unsigned value through the cast, so
				// Capacity then becomes the limit.
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (particleLimit > layer.Capacity)
				{
					particleLimit = layer.Capacity;
				}
				ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
				float emissionRate = environment.EmissionRate;
				// EmissionRate acts as seconds between spawns, not spawns per second; zero or a
				// negative value turns emission off.
				if (emissionRate > 0.0f)
				{
					for (int j = 0; j < layer.EmittersCount; j++)
                    {
						ref EmitterContext emitterContext = ref contexts[j];
						float newElapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
						// A context that failed its probability roll never emits over time.
						if (newElapsedTime < 0)
						{
							continue;
						}
						// A Duration of -1 means the context emits without a time limit.
						if (environment.Duration != -1.0f && newElapsedTime > environment.Duration)
						{
							continue;
						}
						// The emit window is a fraction of the context's LifeTime: LifeTime 2 with
						// 0.25 and 0.5 emits only between 0.5 s and 1 s.
						if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
						{
							float startAt = environment.StartEmitTimePercent * emitterContext.LifeTime;
							float endAt = environment.EndEmitTimePercent * emitterContext.LifeTime;
							if (emitterContext.ElapsedTime < startAt || emitterContext.ElapsedTime > endAt)
							{
								continue;
							}
						}
						// EmitCount holds time not yet spent on spawns. Rate 0.02 with 0.005
						// carried and a 0.016 s frame gives 0.021, so one particle spawns and
						// 0.001 s carries over.
						float newEmitCount = emitterContext.EmitCount + timeInSeconds;
						while (newEmitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
							newEmitCount -= emissionRate;
							// newEmitCount is now the time since this spawn, so 0.001 / 0.016
							// gives delta 0.0625, close to the current emitter position.
							InitParticle(random, layer, ref emitterContext, in origin, in transform, & particles[layer.ParticlesCount], newEmitCount * invTimeInSeconds);
							// Sets rates toward keyframe 1. Its result is not checked here,
							// because the kept test below catches a particle with nowhere to go.
							NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, & particles[layer.ParticlesCount]);
							// The particle is aged by the leftover time only, as if it had been
							// emitted that long ago. If that time passes a keyframe, the particle
							// moves on to its next keyframe as a live particle does, and it is not
							// counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, newEmitCount);
							while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, & particles[layer.ParticlesCount]))
								kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
							if (kept)
							{
								// The particle is built in the first free slot and only counted if
								// kept, so a rejected one is overwritten by the next spawn.
								StepParticle(in layer.PhysicsEnvironment, context, & particles[layer.ParticlesCount], newEmitCount);
								++layer.ParticlesCount;
							}
						}
						// Reached only when the limit stopped spawning. The leftover backlog is
						// cut to under one interval, so rate 0.01 with 0.035 left keeps 0.005
						// instead of bursting later.
						if (newEmitCount >= emissionRate)
                        {
							newEmitCount %= emissionRate;
						}
						emitterContext.EmitCount = newEmitCount;
					}
				}
			}
		}

		/// <summary>
		/// Adds time to the particle's age and reports whether the age is still below
		/// StartTimePercent × LifeTime of keyframe KeyFrameIndex. With LifeTime 2 and start 0.5,
		/// ages up to 1 s return true.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle5373960* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
		}

		/// <summary>
		/// Explicit Euler step: each channel moves by its per-second rate times the elapsed time,
		/// the frame index by FrameSpeed, and the position by the velocity. RenderSizeX and
		/// RenderPosition are then refreshed from the updated values.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5373960* particle, float timeInSeconds)
		{
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Frame += timeInSeconds * particle->FrameSpeed;
			Vector2D gravity = Vector2D.Zero;
			particle->Direction.X += gravity.X * timeInSeconds;
			particle->Direction.Y += gravity.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}

		/// <summary>
		/// Moves the particle to its next keyframe and sets per-second rates that reach that
		/// keyframe's sampled values exactly at its start time. False means the particle has ended.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5373960* particle)
		{
			// On the last keyframe the particle dies unless Loopback is set and it has a lifetime.
			// With Loopback it restarts at keyframe 0 with its age reset, and LifeTime and
			// position are kept.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
				{
					return false;
				}
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0f;
			}
			ref KeyFrame2 currentFrame = ref keyframes[particle->KeyFrameIndex];
			// Flags come from the keyframe being left, so that keyframe decides which channels
			// move on the way to the next one.
			ParticlesFlags flags = currentFrame.UpdateFlags;
			++particle->KeyFrameIndex;
			ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
			// The remaining time to the next keyframe's start divides the change: LifeTime 2, next
			// start 1.0 and age 1 give inv 1, so alpha going from 1 to 0 gets DeltaColorA -1 per
			// second.
			float inv = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			float random0;
			float target;
			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				random0 = 1.0f - random.NextFloat() * 2.0f;
				target = nextKeyFrame.Color.A;
				particle->DeltaColorA = (target + nextKeyFrame.ColorVariance.A * random0 - particle->ColorA) * inv;
			}
			else
			{
				// A channel whose flag is clear gets rate 0 and holds its value until a later
				// keyframe sets it.
				particle->DeltaColorA = 0f;
			}
			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				random0 = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * random0 - particle->SizeX) * inv;
			}
			else
			{
				particle->DeltaSizeX = 0f;
			}
			// This draw happens whether or not the Frame flag is set, so the number of random
			// draws per call stays the same.
			random0 = 1.0f - random.NextFloat() * 2.0f;
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * random0 - particle->Frame) * inv;
			}
			else
			{
				// Without the Frame flag, the frame keeps running at a newly sampled emitter speed
				// instead of easing to a target.
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random0;
			}
			return true;
		}
	}

	/// <summary>
	/// Same update flow as LayerUpdater5374008, but the channels are green, blue and SizeX, and
	/// there is no frame animation.
	/// </summary>
	public class LayerUpdater1146936 : LayerUpdater
	{
		/// <inheritdoc/>
		public override unsafe int ParticleSize => sizeof(Particle1146888);

		/// <summary>
		/// Same sampling as the other updaters up to the velocity; then keyframe 0 gives green,
		/// blue and SizeX, each with its own random draw in that order.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1146888* particle, float delta)
		{
			Vector2D position;
			float random0;
			ref Emitter emitter = ref layer.Emitter;
			random0 = 1.0f - random.NextFloat() * 2.0f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random0;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;
			Vector2D deltaPosition = default;
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPosition);
			Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);
			Vector2D.Add(in emitterContext.Position, in deltaPosition, out particle->EmitPosition);
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
			random0 = random.NextFloat();
			position.X += (random0 * 2.0f - 1.0f) * emitter.PositionVariance.X;
			position.X += emitter.EmitterPosition.X - origin.X;
			random0 = random.NextFloat();
			position.Y += (random0 * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			position.Y += emitter.EmitterPosition.Y - origin.Y;
			particle->Position.X = transform.A * position.X + transform.B * position.Y;
			particle->Position.Y = transform.C * position.X + transform.D * position.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			random0 = 1.0f - random.NextFloat() * 2.0f;
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * random0), out float cos, out float sin);
			particle->Direction.X = transform.A * cos + transform.B * sin;
			particle->Direction.Y = transform.C * cos + transform.D * sin;
			random0 = 1.0f - random.NextFloat() * 2.0f;
			random0 = emitter.Speed + emitter.SpeedVariance * random0;
			particle->Direction.X *= random0;
			particle->Direction.Y *= random0;
			random0 = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * random0;
			random0 = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * random0;
			random0 = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * random0;
		}

		/// <summary>
		/// Same two-phase pass: age and cull the live particles, then spawn from each emitter
		/// context that is inside its time window.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			float timeInSeconds = frameTime * 0.001f;
			float invTimeInSeconds = 1.0f / timeInSeconds;
			layer.ElapsedTime += timeInSeconds;
			fixed (byte* particleBytes = layer.ParticlesData)
			{
				var particles = (Particle1146888*)particleBytes;
				PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
				context->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);
				for (int i = 0; i < layer.ParticlesCount; i++)
                {
					if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
					{
						StepParticle(in layer.PhysicsEnvironment, context, & particles[i], timeInSeconds);
					}
					else
					{
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, & particles[i]))
						{
							--layer.ParticlesCount;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// After a loopback the age was reset to 0, so this makes it -t, and
							// the recheck adds t back to exactly 0.
							particles[i].ElapsedTime -= timeInSeconds;
						}
						--i;
					}
				}
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				EmitterContext[] contexts = layer.EmitterContexts;
				// The live count never exceeds min(ParticleLimit, Capacity), which keeps every
				// spawn inside the pinned buffer's Capacity records.
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (particleLimit > layer.Capacity)
				{
					particleLimit = layer.Capacity;
				}
				ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
				float emissionRate = environment.EmissionRate;
				if (emissionRate > 0.0f)
				{
					for (int j = 0; j < layer.EmittersCount; j++)
                    {
						ref EmitterContext emitterContext = ref contexts[j];
						float newElapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
						// A context that failed its probability roll never emits over time.
						if (newElapsedTime < 0)
						{
							continue;
						}
						if (environment.Duration != -1.0f && newElapsedTime > environment.Duration)
						{
							continue;
						}
						if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
						{
							float startAt = environment.StartEmitTimePercent * emitterContext.LifeTime;
							float endAt = environment.EndEmitTimePercent * emitterContext.LifeTime;
							if (emitterContext.ElapsedTime < startAt || emitterContext.ElapsedTime > endAt)
							{
								continue;
							}
						}
						float newEmitCount = emitterContext.EmitCount + timeInSeconds;
						while (newEmitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
							newEmitCount -= emissionRate;
							InitParticle(random, layer, ref emitterContext, in origin, in transform, & particles[layer.ParticlesCount], newEmitCount * invTimeInSeconds);
							NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, & particles[layer.ParticlesCount]);
							// Ages the new particle by the part of the frame since its spawn;
							// ProcessLifeTime with 0 below only rechecks against the next
							// keyframe.
							bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, newEmitCount);
							while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, & particles[layer.ParticlesCount]))
								kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
							if (kept)
							{
								StepParticle(in layer.PhysicsEnvironment, context, & particles[layer.ParticlesCount], newEmitCount);
								++layer.ParticlesCount;
							}
						}
						if (newEmitCount >= emissionRate)
                        {
							newEmitCount %= emissionRate;
						}
						emitterContext.EmitCount = newEmitCount;
					}
				}
			}
		}

		/// <summary>
		/// Same age test as the other updaters; callers pass 0 to recheck after a keyframe change
		/// without adding time.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle1146888* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
		}

		/// <summary>
		/// Moves green, blue and SizeX at their keyframe rates and advances the position by the
		/// velocity.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1146888* particle, float timeInSeconds)
		{
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			Vector2D gravity = Vector2D.Zero;
			particle->Direction.X += gravity.X * timeInSeconds;
			particle->Direction.Y += gravity.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}

		/// <summary>
		/// Same keyframe advance and loopback rules as in LayerUpdater5374008, applied to green,
		/// blue and SizeX. There is no frame branch, so it makes fewer random draws.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1146888* particle)
		{
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
				{
					return false;
				}
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0f;
			}
			ref KeyFrame2 currentFrame = ref keyframes[particle->KeyFrameIndex];
			ParticlesFlags flags = currentFrame.UpdateFlags;
			++particle->KeyFrameIndex;
			ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
			// If the particle has already passed the next start (a large frame), the remaining
			// time is negative and the rates point the other way.
			float inv = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			float random0;
			float target;
			float randomkeyframeVariance;
			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				random0 = 1.0f - random.NextFloat() * 2.0f;
				target = nextKeyFrame.Color.G;
				particle->DeltaColorG = (target + nextKeyFrame.ColorVariance.G * random0 - particle->ColorG) * inv;
			}
			else
			{
				particle->DeltaColorG = 0f;
			}
			// Each channel with its flag set draws its own variance sample, so the draw count
			// depends on the flags of the keyframe being left.
			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				random0 = 1.0f - random.NextFloat() * 2.0f;
				randomkeyframeVariance = nextKeyFrame.Color.B;
				particle->DeltaColorB = (randomkeyframeVariance + nextKeyFrame.ColorVariance.B * random0 - particle->ColorB) * inv;
			}
			else
			{
				particle->DeltaColorB = 0f;
			}
			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				random0 = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * random0 - particle->SizeX) * inv;
			}
			else
			{
				particle->DeltaSizeX = 0f;
			}
			return true;
		}
	}

	/// <summary>
	/// Same update flow again, with green, alpha and SizeX as the keyframed channels.
	/// </summary>
	public class LayerUpdater1212440 : LayerUpdater
	{
		/// <inheritdoc/>
		public override unsafe int ParticleSize => sizeof(Particle1212424);

		/// <summary>
		/// Same emit position and transformed local offset; the angle draw sets the direction, and
		/// keyframe 0 gives green, alpha and SizeX in that draw order.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1212424* particle, float delta)
		{
			Vector2D position;
			float random0;
			ref Emitter emitter = ref layer.Emitter;
			random0 = 1.0f - random.NextFloat() * 2.0f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random0;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;
			Vector2D deltaPosition = default;
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPosition);
			Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);
			Vector2D.Add(in emitterContext.Position, in deltaPosition, out particle->EmitPosition);
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
			random0 = random.NextFloat();
			position.X += (random0 * 2.0f - 1.0f) * emitter.PositionVariance.X;
			position.X += emitter.EmitterPosition.X - origin.X;
			random0 = random.NextFloat();
			position.Y += (random0 * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			position.Y += emitter.EmitterPosition.Y - origin.Y;
			particle->Position.X = transform.A * position.X + transform.B * position.Y;
			particle->Position.Y = transform.C * position.X + transform.D * position.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			random0 = 1.0f - random.NextFloat() * 2.0f;
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * random0), out float cos, out float sin);
			particle->Direction.X = transform.A * cos + transform.B * sin;
			particle->Direction.Y = transform.C * cos + transform.D * sin;
			// No speed sample is drawn here, so Direction stays the transformed unit vector from
			// the angle.
			random0 = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * random0;
			random0 = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * random0;
			random0 = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * random0;
		}

		/// <summary>
		/// Same aging, culling and time-windowed emission as the other two updaters.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			float timeInSeconds = frameTime * 0.001f;
			float invTimeInSeconds = 1.0f / timeInSeconds;
			layer.ElapsedTime += timeInSeconds;
			fixed (byte* particleBytes = layer.ParticlesData)
			{
				var particles = (Particle1212424*)particleBytes;
				PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
				context->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);
				for (int i = 0; i < layer.ParticlesCount; i++)
                {
					if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
					{
						StepParticle(in layer.PhysicsEnvironment, context, & particles[i], timeInSeconds);
					}
					else
					{
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, & particles[i]))
						{
							--layer.ParticlesCount;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							particles[i].ElapsedTime -= timeInSeconds;
						}
						--i;
					}
				}
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				EmitterContext[] contexts = layer.EmitterContexts;
				// The particle limit is capped at Capacity, since the pinned buffer holds Capacity
				// records.
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (particleLimit > layer.Capacity)
				{
					particleLimit = layer.Capacity;
				}
				ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
				float emissionRate = environment.EmissionRate;
				if (emissionRate > 0.0f)
				{
					for (int j = 0; j < layer.EmittersCount; j++)
                    {
						ref EmitterContext emitterContext = ref contexts[j];
						float newElapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
						// A context that failed its probability roll never emits over time.
						if (newElapsedTime < 0)
						{
							continue;
						}
						if (environment.Duration != -1.0f && newElapsedTime > environment.Duration)
						{
							continue;
						}
						if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
						{
							float startAt = environment.StartEmitTimePercent * emitterContext.LifeTime;
							float endAt = environment.EndEmitTimePercent * emitterContext.LifeTime;
							if (emitterContext.ElapsedTime < startAt || emitterContext.ElapsedTime > endAt)
							{
								continue;
							}
						}
						float newEmitCount = emitterContext.EmitCount + timeInSeconds;
						while (newEmitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
							newEmitCount -= emissionRate;
							// The spawn fraction places the particle along the emitter's last
							// move, in proportion to how long ago within the frame it spawned.
							InitParticle(random, layer, ref emitterContext, in origin, in transform, & particles[layer.ParticlesCount], newEmitCount * invTimeInSeconds);
							NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, & particles[layer.ParticlesCount]);
							bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, newEmitCount);
							// Keeps advancing keyframes for as long as the leftover time has
							// already passed the targeted keyframe's start; it stops when the
							// particle is ahead of its target or NextKeyFrame ends it.
							while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, & particles[layer.ParticlesCount]))
								kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
							if (kept)
							{
								StepParticle(in layer.PhysicsEnvironment, context, & particles[layer.ParticlesCount], newEmitCount);
								++layer.ParticlesCount;
							}
						}
						if (newEmitCount >= emissionRate)
                        {
							newEmitCount %= emissionRate;
						}
						emitterContext.EmitCount = newEmitCount;
					}
				}
			}
		}

		/// <summary>
		/// Age accumulator and keyframe boundary test shared by aging, spawning and rechecks.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle1212424* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
		}

		/// <summary>
		/// Linear step for green, alpha and SizeX, then the position and render position.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1212424* particle, float timeInSeconds)
		{
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			Vector2D gravity = Vector2D.Zero;
			particle->Direction.X += gravity.X * timeInSeconds;
			particle->Direction.Y += gravity.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}

		/// <summary>
		/// Keyframe advance for green, alpha and SizeX; it returns false on the last keyframe
		/// unless Loopback applies.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1212424* particle)
		{
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
				{
					return false;
				}
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0f;
			}
			ref KeyFrame2 currentFrame = ref keyframes[particle->KeyFrameIndex];
			ParticlesFlags flags = currentFrame.UpdateFlags;
			++particle->KeyFrameIndex;
			ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
			// inv is the reciprocal of the seconds left until the next keyframe's start, with that
			// start measured as a fraction of this particle's own LifeTime.
			float inv = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			float random0;
			float target;
			float randomkeyframeVariance;
			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				random0 = 1.0f - random.NextFloat() * 2.0f;
				target = nextKeyFrame.Color.G;
				particle->DeltaColorG = (target + nextKeyFrame.ColorVariance.G * random0 - particle->ColorG) * inv;
			}
			else
			{
				particle->DeltaColorG = 0f;
			}
			// The alpha target is the next keyframe's alpha plus its variance times a new draw,
			// reached linearly at that keyframe's start.
			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				random0 = 1.0f - random.NextFloat() * 2.0f;
				randomkeyframeVariance = nextKeyFrame.Color.A;
				particle->DeltaColorA = (randomkeyframeVariance + nextKeyFrame.ColorVariance.A * random0 - particle->ColorA) * inv;
			}
			else
			{
				particle->DeltaColorA = 0f;
			}
			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				random0 = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * random0 - particle->SizeX) * inv;
			}
			else
			{
				particle->DeltaSizeX = 0f;
			}
			return true;
		}
	}
}
