/*
 * Advances one layer of particles by a frame and then emits new ones. Particles fall under scaled
 * gravity while their alpha and size are interpolated between keyframes. Update first ages each
 * live particle with ProcessLifeTime and integrates it with StepParticle, or hands it to
 * NextKeyFrame to be retargeted or removed. Emission spends an accumulated time per emitter
 * context, fills the slot just past the live particles through InitParticle, and catches that
 * particle up to the end of the frame. TransformPhysicsParameters fills one per-frame context with
 * the gravity that every StepParticle call reads.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1179832 : LayerUpdater
	{
		/// <summary>
		/// Byte size of one particle; ParticlesData is read as an array of these structs.
		/// </summary>
		public unsafe override int ParticleSize => sizeof(Particle1179656);

		/// <summary>
		/// Each random term uses r = 1 - 2u, a factor in [-1, 1] for u in [0, 1]. For example Speed
		/// 100 with SpeedVariance 20 and u = 0.75 gives r = -0.5 and 90. All draws come from one
		/// shared stream in a fixed order, so moving one changes every later value.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1179656* particle, float delta)
		{
			Vector2D pv;
			ref Emitter emitter = ref layer.Emitter;
			float r = 1.0f - random.NextFloat() * 2.0f;
			(*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * r;
			(*particle).KeyFrameIndex = 0;
			(*particle).ElapsedTime = 0.0f;
			Vector2D diff;
			// The spawn point is interpolated back along the emitter's path by delta, where 0 is
			// the current position and 1 is the previous one. Particles spawned earlier in the
			// frame therefore start nearer the old position.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out diff);
			Vector2D.Multiply(in diff, delta, out diff);
			Vector2D.Add(in emitterContext.Position, in diff, out (*particle).EmitPosition);
			// The emitter function's offset gets per-axis jitter of up to PositionVariance and the
			// EmitterPosition less origin shift, and is then mapped by [A B; C D] into Position
			// relative to EmitPosition.
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out Vector2D p);
			pv.X = random.NextFloat();
			p.X += (pv.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			p.X += emitter.EmitterPosition.X - origin.X;
			pv.Y = random.NextFloat();
			p.Y += (pv.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			p.Y += emitter.EmitterPosition.Y - origin.Y;
			(*particle).Position.X = transform.A * p.X + transform.B * p.Y;
			(*particle).Position.Y = transform.C * p.X + transform.D * p.Y;
			(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
			r = 1.0f - random.NextFloat() * 2.0f;
			// The angle is in degrees; the direction is transformed before being scaled by speed,
			// so a scaling transform also changes the speed.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * r), out float x, out float y);
			(*particle).Direction.X = transform.A * x + transform.B * y;
			(*particle).Direction.Y = transform.C * x + transform.D * y;
			r = 1.0f - random.NextFloat() * 2.0f;
			float s = emitter.Speed + emitter.SpeedVariance * r;
			(*particle).Direction.X *= s;
			(*particle).Direction.Y *= s;
			// Alpha and size both start at keyframe 0 plus variance; the NextKeyFrame call that
			// follows in Update aims them at keyframe 1.
			r = 1.0f - random.NextFloat() * 2.0f;
			(*particle).ColorA = layer.KeyFrames[0].Color.A;
			(*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * r;
			r = 1.0f - random.NextFloat() * 2.0f;
			(*particle).SizeX = layer.KeyFrames[0].Size.X;
			(*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * r;
		}

		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// Milliseconds become seconds, so a frame of 20 ms gives dt 0.02.
			float dt = frameTime * 0.001f;
			float dtInv = 1.0f / dt;
			layer.ElapsedTime += dt;
			// Pinning keeps the pointer into the managed byte buffer valid for the whole update.
			fixed (byte* p = layer.ParticlesData)
			{
				var particles = (Particle1179656*)p;
				// A single per-frame context carries the scaled gravity shared by all particles.
				var environments = stackalloc PhysicsEnvironmentContext[1];
				(*environments).ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, environments);
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// A particle still short of its next keyframe moves on with the whole dt.
					if (ProcessLifeTime(&particles[i], layer.KeyFrames, dt))
					{
						StepParticle(in layer.PhysicsEnvironment, environments, &particles[i], dt);
						continue;
					}
					// An ended particle is replaced by the last live one and the count shrinks,
					// which does not keep order. A retargeted particle has dt subtracted so the
					// repeat pass adds it only once against the new keyframe.
					if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
					{
						layer.ParticlesCount--;
						particles[i] = particles[layer.ParticlesCount];
					}
					else
					{
						particles[i].ElapsedTime -= dt;
					}
					// The slot is revisited because it holds either an unprocessed swapped-in
					// particle or a particle to check against its new keyframe.
					i--;
				}
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				var emitterContexts = layer.EmitterContexts;
				// The cast to uint turns a negative ParticleLimit into a large value, so the cap
				// then gives Capacity.
				var limit = (uint)(layer.EmitterEnvironment.ParticleLimit);
				if (limit > layer.Capacity)
					limit = layer.Capacity;
				ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
				// The accumulator spends rate seconds per particle; rate 0.05 with a dt of 0.02
				// spawns about every third frame.
				float rate = environment.EmissionRate;
				if (rate > 0.0f)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref var emitterContext = ref emitterContexts[i];
						ref float tempDt = ref emitterContext.ElapsedTime;
						float totalDt = tempDt += dt;
						// A context that failed its probability roll never emits over time.
						if (totalDt < 0) continue;
						if (environment.Duration != -1.0f && totalDt > environment.Duration)
							continue;
						// The window is tested only when it differs from the full 0 to 1 span.
						// Skipped contexts leave EmitCount untouched, so no backlog builds up
						// while they wait.
						if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
						{
							float min = environment.StartEmitTimePercent * emitterContext.LifeTime;
							float max = environment.EndEmitTimePercent * emitterContext.LifeTime;
							if (emitterContext.ElapsedTime < min || emitterContext.ElapsedTime > max)
								continue;
						}
						// Example: EmitCount 0.04, dt 0.02 and rate 0.05 give emit 0.06, so one
						// spawn with leftover 0.01, delta 0.5, and 0.01 carried forward.
						float emit = emitterContext.EmitCount + dt;
						while (emit >= rate && layer.ParticlesCount < limit)
						{
							emit -= rate;
							InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emit * dtInv);
							// Starts the new particle's first segment from keyframe 0 to 1 before
							// any time is applied.
							NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emit);
							while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
								kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
							if (kept)
							{
								StepParticle(in layer.PhysicsEnvironment, environments, &particles[layer.ParticlesCount], emit);
								layer.ParticlesCount++;
							}
						}
						// A spawn loop stopped by the limit can leave several intervals in emit;
						// the modulo keeps only the fraction, so 0.17 with rate 0.05 keeps 0.02.
						if (emit >= rate)
							emit %= rate;
						emitterContext.EmitCount = emit;
					}
				}
			}
		}

		/// <summary>
		/// Adds the time to the particle clock and reports whether it is still before the start of
		/// the current target keyframe, at StartTimePercent times the particle's LifeTime.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle1179656* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			(*particle).ElapsedTime += timeInSeconds;
			return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
		}

		/// <summary>
		/// Gravity is combined with the layer's scale once per frame, not once per particle.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(in scale, in environment.Gravity, out (*context).Gravity);
		}

		/// <summary>
		/// The property rates are applied first; velocity then gains gravity before position moves
		/// with the updated velocity.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1179656* particle, float timeInSeconds)
		{
			(*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
			(*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
			(*particle).RenderSizeX = (*particle).SizeX;
			Vector2D accel = Vector2D.Zero;
			accel.X += (*context).Gravity.X;
			accel.Y += (*context).Gravity.Y;
			(*particle).Direction.X += accel.X * timeInSeconds;
			(*particle).Direction.Y += accel.Y * timeInSeconds;
			(*particle).Position.X += (*particle).Direction.X * timeInSeconds;
			(*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
			(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
		}

		/// <summary>
		/// Computes per-second rates that land alpha and size on the next keyframe's value, plus
		/// variance, exactly at its start time. The flags come from the keyframe being left, and an
		/// unset flag gives a rate of 0.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1179656* particle)
		{
			// Reaching the last keyframe either wraps to the first with the clock reset, when
			// loopback is set, or ends the particle. A particle with no lifetime ends even with
			// Loopback.
			if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0.0f)
					return false;
				(*particle).KeyFrameIndex = 0;
				(*particle).ElapsedTime = 0.0f;
			}
			ref var keyframe = ref keyframes[(*particle).KeyFrameIndex];
			ParticlesFlags structureFlags = keyframe.UpdateFlags;
			(*particle).KeyFrameIndex++;
			float invDeltaTime, r, t;
			ref var nextKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
			// Example: next start 0.8 of LifeTime 1.5 (1.2 s) with ElapsedTime 0.7 leaves 0.5 s,
			// so going from alpha 1 to 0 gives DeltaColorA -2 per second.
			invDeltaTime = 1.0f / (nextKeyFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);
			if ((structureFlags & ParticlesFlags.ColorA) != 0)
			{
				r = 1.0f - random.NextFloat() * 2.0f;
				t = nextKeyFrame.Color.A;
				(*particle).DeltaColorA = (t + nextKeyFrame.ColorVariance.A * r - (*particle).ColorA) * invDeltaTime;
			}
			else
			{
				(*particle).DeltaColorA = 0.0f;
			}
			if ((structureFlags & ParticlesFlags.SizeX) != 0)
			{
				r = 1.0f - random.NextFloat() * 2.0f;
				(*particle).DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * r - (*particle).SizeX) * invDeltaTime;
			}
			else
			{
				(*particle).DeltaSizeX = 0.0f;
			}
			return true;
		}
	}
}
