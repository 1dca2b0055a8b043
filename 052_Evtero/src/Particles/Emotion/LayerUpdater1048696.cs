/*
 * Advances one layer of particles by one frame, then emits new ones. Update ages each live
 * particle through ProcessLifeTime and moves those still inside their keyframe span with
 * StepParticle. It hands the rest to NextKeyFrame, which either sets per-second size rates toward
 * the next keyframe or ends the particle. Emission then walks the emitter contexts with a time
 * accumulator, builds each new particle with InitParticle in the slot just past the live ones, and
 * ages it by the part of the frame left after its spawn moment. Particles are raw structs in the
 * layer's byte buffer, and they move under radial and tangential acceleration about their emit
 * point, with no gravity.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1048696 : LayerUpdater
	{
		/// <summary>
		/// Byte stride of one particle in ParticlesData; Update casts that buffer to a particle
		/// pointer and indexes it in units of this size.
		/// </summary>
		public unsafe override int ParticleSize => sizeof(Particle1048648);

		/// <summary>
		/// Each value is a base plus its variance times r, where r = 1 - 2u turns a draw u in [0,
		/// 1] into a factor in [-1, 1]. With LifeTime 2 and LifeTimeVariance 0.5, u = 0.25 gives r
		/// = 0.5 and a lifetime of 2.25 s. The draws come from the shared random stream in a fixed
		/// order, so adding or reordering one shifts every later value.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1048648* particle, float delta)
		{
			Vector2D pv;
			ref Emitter emitter = ref layer.Emitter;
			float r = 1.0f - random.NextFloat() * 2.0f;
			(*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * r;
			(*particle).KeyFrameIndex = 0;
			(*particle).ElapsedTime = 0.0f;
			Vector2D diff;
			// EmitPosition lies between the emitter's current and previous positions according to
			// delta, the share of the frame left after the spawn moment. Delta 0 gives Position
			// and delta 1 gives PrevPosition, so particles spawned earlier in the frame sit nearer
			// to where the emitter was.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out diff);
			Vector2D.Multiply(in diff, delta, out diff);
			Vector2D.Add(in emitterContext.Position, in diff, out (*particle).EmitPosition);
			// p starts as the shape offset from the emitter function and is jittered by up to
			// PositionVariance on each axis. It is then shifted by EmitterPosition less origin,
			// and the 2x2 transform [A B; C D] turns it into Position relative to EmitPosition.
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
			// Direction is the unit vector at Angle plus or minus AngleVariance degrees, passed
			// through the same transform, so a scaling transform also scales the launch speed
			// applied next.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * r), out float x, out float y);
			(*particle).Direction.X = transform.A * x + transform.B * y;
			(*particle).Direction.Y = transform.C * x + transform.D * y;
			r = 1.0f - random.NextFloat() * 2.0f;
			float s = emitter.Speed + emitter.SpeedVariance * r;
			(*particle).Direction.X *= s;
			(*particle).Direction.Y *= s;
			r = 1.0f - random.NextFloat() * 2.0f;
			(*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * r;
			r = 1.0f - random.NextFloat() * 2.0f;
			(*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * r;
			// The starting size comes from keyframe 0; the NextKeyFrame call that Update makes
			// right after this sets the rate that carries it to keyframe 1.
			r = 1.0f - random.NextFloat() * 2.0f;
			(*particle).SizeX = layer.KeyFrames[0].Size.X;
			(*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * r;
		}

		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime is in milliseconds, and dt converts it to seconds, so 16 ms gives 0.016.
			float dt = frameTime * 0.001f;
			float dtInv = 1.0f / dt;
			layer.ElapsedTime += dt;
			// The byte buffer is pinned so the particle pointer stays valid for the whole update.
			fixed (byte* p = layer.ParticlesData)
			{
				var particles = (Particle1048648*)p;
				// One context is shared by every particle this frame; here only ElapsedTime is
				// set, and this StepParticle reads nothing from it.
				var environments = stackalloc PhysicsEnvironmentContext[1];
				(*environments).ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, environments);
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					if (ProcessLifeTime(&particles[i], layer.KeyFrames, dt))
					{
						StepParticle(in layer.PhysicsEnvironment, environments, &particles[i], dt);
						continue;
					}
					// Past the keyframe boundary, an ended particle is overwritten by the last
					// live one, so order is not kept. A continuing particle has dt taken back, so
					// that the repeat pass through ProcessLifeTime adds it only once, now measured
					// against the new keyframe.
					if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
					{
						layer.ParticlesCount--;
						particles[i] = particles[layer.ParticlesCount];
					}
					else
					{
						particles[i].ElapsedTime -= dt;
					}
					// Slot i is visited again because it now holds either a swapped-in particle
					// that has not yet been updated this frame or a particle that still has to be
					// checked against its new keyframe.
					i--;
				}
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				var emitterContexts = layer.EmitterContexts;
				// limit is ParticleLimit capped at Capacity; a negative ParticleLimit becomes a
				// large uint through the cast and so also ends up at Capacity.
				var limit = (uint)(layer.EmitterEnvironment.ParticleLimit);
				if (limit > layer.Capacity)
					limit = layer.Capacity;
				ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
				// rate is seconds per particle, since each spawn spends rate from the accumulator;
				// zero or less turns emission off.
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
						// Contexts skipped here or above keep their EmitCount, so no backlog
						// builds up while a context is outside its window.
						if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
						{
							float min = environment.StartEmitTimePercent * emitterContext.LifeTime;
							float max = environment.EndEmitTimePercent * emitterContext.LifeTime;
							if (emitterContext.ElapsedTime < min || emitterContext.ElapsedTime > max)
								continue;
						}
						// Example: EmitCount 0.005, dt 0.016 and rate 0.01 give emit 0.021. That
						// spawns particles at leftovers 0.011 and 0.001, with delta 0.6875 and
						// 0.0625, and carries 0.001 into the next frame.
						float emit = emitterContext.EmitCount + dt;
						while (emit >= rate && layer.ParticlesCount < limit)
						{
							emit -= rate;
							InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emit * dtInv);
							// Moves the fresh particle from keyframe 0 to 1 and sets its rates;
							// its clock has not run yet.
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
						// If the limit stopped the loop, the backlog is cut to under one interval,
						// so 0.035 with rate 0.01 keeps 0.005 and a full layer does not burst once
						// space frees up.
						if (emit >= rate)
							emit %= rate;
						emitterContext.EmitCount = emit;
					}
				}
			}
		}

		/// <summary>
		/// Adds the time to the particle's clock and reports whether the clock is still before the
		/// start of keyframe KeyFrameIndex, taken as StartTimePercent of the particle's own
		/// LifeTime.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle1048648* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			(*particle).ElapsedTime += timeInSeconds;
			return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
		}

		/// <summary>
		/// Size follows its keyframe rate, then velocity takes the acceleration before position
		/// moves with the new velocity.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1048648* particle, float timeInSeconds)
		{
			(*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
			(*particle).RenderSizeX = (*particle).SizeX;
			Vector2D accel = Vector2D.Zero;
			Vector2D hr;
			// Radial acceleration points along Position, which is relative to EmitPosition, and
			// tangential acceleration along its perpendicular (y, -x). A particle exactly at its
			// emit point gets neither, since a zero vector has no direction to normalize.
			if ((*particle).Position.X != 0.0f || (*particle).Position.Y != 0.0f)
			{
				Vector2D.Normalize(in (*particle).Position, out hr);
				Vector2D ht = new Vector2D(hr.Y, -hr.X);
				hr.X *= (*particle).RadialAccel;
				hr.Y *= (*particle).RadialAccel;
				ht.X *= (*particle).TangentialAccel;
				ht.Y *= (*particle).TangentialAccel;
				accel.X = hr.X + ht.X;
				accel.Y = hr.Y + ht.Y;
			}
			(*particle).Direction.X += accel.X * timeInSeconds;
			(*particle).Direction.Y += accel.Y * timeInSeconds;
			(*particle).Position.X += (*particle).Direction.X * timeInSeconds;
			(*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
			(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
		}

		/// <summary>
		/// Sets per-second rates that reach the next keyframe's value, with its variance, exactly
		/// at that keyframe's start. The flags are read from the keyframe being left, and an unset
		/// flag holds the value by giving a rate of 0.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1048648* particle)
		{
			// The last keyframe only marks an end, so a particle there either loops back to the
			// first keyframe with its clock reset, or finishes. A particle with no lifetime ends
			// even with Loopback.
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
			float invDeltaTime, r;
			ref var nextKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
			// Example: SizeX 10 and target 20, with the next keyframe starting at 0.5 of LifeTime
			// 2 (1 s) and ElapsedTime 0.2, give a 0.8 s span and DeltaSizeX 12.5 per second.
			invDeltaTime = 1.0f / (nextKeyFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);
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
