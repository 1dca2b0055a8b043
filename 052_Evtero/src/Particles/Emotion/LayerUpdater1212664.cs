/*
 * Runs one particle layer per frame. The Update method ages and integrates live particles,
 * retargets or removes them at keyframe boundaries, and then spawns new particles from each
 * emitter context's accumulated time. Particles animate ColorG, ColorA and SizeX and move under
 * radial, tangential and gravity forces. TransformPhysicsParameters writes scaled gravity into a
 * stack context that every StepParticle call of the frame reads, so it must run before the
 * particle loop. InitParticle seeds a particle from the Emitter and keyframe 0, and NextKeyFrame
 * must follow it to compute the deltas.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1212664 : LayerUpdater
	{
		/// <summary>
		/// Byte size of one particle record; ParticlesData is walked as an array of this struct.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle1212488);

		/// <summary>
		/// Sets up a newly spawned particle. delta, the leftover time as a fraction of the frame,
		/// picks a point between the emitter's previous and current positions. The animation deltas
		/// are set afterwards by NextKeyFrame.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1212488* particle, float delta)
		{
			Vector2D tmp, offset;
			ref Emitter emitter = ref layer.Emitter;

			// Each vr is 1 - 2x for a NextFloat sample x, giving a signed factor that lets a
			// variance push a value either way.
			float vr = (1f - (random.NextFloat() * 2f));

			// lifetime
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * vr;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;

			// position
			Vector2D lerpPosition;
			// Interpolates from Position toward PrevPosition by delta: 0.5 lands halfway, 0 on the
			// current position.
			Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out lerpPosition);
			Vector2D.Multiply(lerpPosition, delta, out lerpPosition);
			Vector2D.Add(emitterContext.Position, lerpPosition, out particle->EmitPosition);

			// The shape offset, plus jitter in ±PositionVariance and the emitter position minus
			// origin, forms the local offset.
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out offset);

			tmp.X = random.NextFloat();
			offset.X += ((tmp.X * 2) - 1) * emitter.PositionVariance.X;
			offset.X += emitter.EmitterPosition.X - origin.X;

			tmp.Y = random.NextFloat();
			offset.Y += ((tmp.Y * 2) - 1) * emitter.PositionVariance.Y;
			offset.Y += emitter.EmitterPosition.Y - origin.Y;

			// Only A, B, C and D of transform are used, so Position stays relative to
			// EmitPosition.
			particle->Position.X = transform.A * offset.X + transform.B * offset.Y;
			particle->Position.Y = transform.C * offset.X + transform.D * offset.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// direction
			vr = (1f - (random.NextFloat() * 2f));
			float sin, cos;
			// The angle is in degrees; the transformed unit direction is multiplied by the sampled
			// speed, making Direction a velocity per second.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * vr), out cos, out sin);
			particle->Direction.X = transform.A * cos + transform.B * sin;
			particle->Direction.Y = transform.C * cos + transform.D * sin;
			vr = (1f - (random.NextFloat() * 2f));
			float speed = emitter.Speed + emitter.SpeedVariance * vr;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			// radial acceleration
			vr = (1f - (random.NextFloat() * 2f));
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * vr;

			// tangential acceleration
			vr = (1f - (random.NextFloat() * 2f));
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * vr;
			
			// setup update flag fields
			vr = (1f - (random.NextFloat() * 2f));
			// ColorG, ColorA and SizeX start at keyframe 0's values plus variance.
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * vr;

			vr = (1f - (random.NextFloat() * 2f));
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * vr;

			vr = (1f - (random.NextFloat() * 2f));
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * vr;
		}

		/// <summary>
		/// Particles already alive are processed before emission, so new particles are aged only by
		/// their leftover time, not by the whole frame.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// Milliseconds to seconds; a 20 ms frame gives 0.02 s and inverseDelta 50.
			float timeInSeconds = frameTime * 0.001f;
			float inverseDelta = 1f / timeInSeconds;
			layer.ElapsedTime += timeInSeconds;

			fixed (byte* ptr = layer.ParticlesData)
			{
				Particle1212488* currentParticle = (Particle1212488*)ptr;
				// Per-frame physics values shared by all StepParticle calls, filled before the
				// loop.
				PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
				physicsContext->ElapsedTime = layer.ElapsedTime;

				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

				// update particles

				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// Still before the target keyframe's start, so the particle is only stepped.
					if (ProcessLifeTime(currentParticle + i, layer.KeyFrames, timeInSeconds))
					{
						StepParticle(in layer.PhysicsEnvironment, physicsContext, currentParticle + i, timeInSeconds);
					}
					else
					{
						// When NextKeyFrame ends the particle, the last particle is copied into
						// its slot, so the array stays dense but unordered.
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, currentParticle + i))
						{
							layer.ParticlesCount--;
							*(currentParticle + i) = *(currentParticle + layer.ParticlesCount);
						}
						else
						{
							// Cancels the time just added, because the retry adds it again; this
							// way the same age is checked against the new target, and several
							// keyframes can pass in one frame.
							currentParticle[i].ElapsedTime -= timeInSeconds;
						}

						// Repeats slot i for the particle moved in from the end or for the
						// retargeted one; when i was the final slot, the loop stops.
						i--;
					}
				}

				// emitter

				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// Limit is the lower of ParticleLimit and Capacity.
				uint particleCount = (uint)layer.EmitterEnvironment.ParticleLimit;

				if (particleCount > layer.Capacity)
					particleCount = (uint)layer.Capacity;

				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				// Used as a time interval: each particle consumes emissionRate seconds of
				// accumulated time.
				float emissionRate = emitterEnvironment.EmissionRate;

				// Zero or negative disables emission and also guards the spawn loop from never
				// ending.
				if (emissionRate > 0f)
				{
					for (int e = 0; e < layer.EmittersCount; e++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[e];
						float currentDuration = (emitterContext.ElapsedTime += timeInSeconds);
						// A context that failed its probability roll never emits over time.
						if (currentDuration < 0)
							continue;
						// Duration -1 lets the context emit without a time limit.
						if (emitterEnvironment.Duration != -1f && currentDuration > emitterEnvironment.Duration)
							continue;

						// Percents of the context's LifeTime; the default window 0 to 1 skips the
						// test, while LifeTime 10 with 0.1 and 0.3 emits only from 1 s to 3 s.
						if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
						{
							float x1 = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
							float x2 = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

							if (emitterContext.ElapsedTime < x1 || emitterContext.ElapsedTime > x2)
								continue;
						}

						// Carried time plus this frame; EmitCount 0.001, a 0.02 frame and a rate
						// of 0.005 give 0.021, four particles, and 0.001 left.
						float blend = emitterContext.EmitCount + timeInSeconds;
						while (blend >= emissionRate && layer.ParticlesCount < particleCount)
						{
							blend -= emissionRate;
							// blend is how long before the frame's end this particle was emitted,
							// so earlier ones lie nearer PrevPosition and get more aging.
							InitParticle(random, layer, ref emitterContext, origin, transform, currentParticle + layer.ParticlesCount, blend * inverseDelta);

							// Sets keyframe 1 as the target and computes the deltas; with a single
							// keyframe it returns false and the index stays 0.
							NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, currentParticle + layer.ParticlesCount);

							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(currentParticle + layer.ParticlesCount, layer.KeyFrames, blend);
							while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, currentParticle + layer.ParticlesCount))
								kept = ProcessLifeTime(currentParticle + layer.ParticlesCount, layer.KeyFrames, 0);
							// An unkept particle never takes the slot, so the next spawn
							// overwrites it.
							if (kept)
							{
								StepParticle(in layer.PhysicsEnvironment, physicsContext, currentParticle + layer.ParticlesCount, blend);

								layer.ParticlesCount++;
							}
						}

						// Only when the cap cut emission short: the backlog is trimmed below one
						// interval so the emitter does not burst when space frees up.
						if (blend >= emissionRate)
							blend %= emissionRate;

						emitterContext.EmitCount = blend;
					}
				}
			}
		}

		/// <summary>
		/// Ages the particle and returns true while the age is below its target keyframe's
		/// StartTimePercent times LifeTime.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle1212488* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;

			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Writes the gravity for this frame, combined with scale, into the shared context.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
		}

		/// <summary>
		/// Linear animation by the deltas first, then a velocity update from the summed force, then
		/// a position update from the new velocity.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1212488* particle, float timeInSeconds)
		{
			particle->ColorG += particle->DeltaColorG * timeInSeconds;

			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			particle->SizeX += particle->DeltaSizeX * timeInSeconds;

			particle->RenderSizeX = particle->SizeX;

			Vector2D force = Vector2D.Zero;

			// A zero Position has no direction, so radial and tangential force are skipped at the
			// emit point.
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				Vector2D radial, tangential;
				// The unit vector from EmitPosition toward the particle; RadialAccel scales it,
				// and TangentialAccel scales its orthogonal.
				Vector2D.Normalize(particle->Position, out radial);
				tangential = Vector2D.Orthogonal(radial);

				radial.X *= particle->RadialAccel;
				radial.Y *= particle->RadialAccel;

				tangential.X *= particle->TangentialAccel;
				tangential.Y *= particle->TangentialAccel;

				force.X = radial.X + tangential.X;
				force.Y = radial.Y + tangential.Y;
			}

			// Gravity applies every step, including at the emit point, unlike the radial and
			// tangential forces.
			force.X += context->Gravity.X;
			force.Y += context->Gravity.Y;

			particle->Direction.X += force.X * timeInSeconds;
			particle->Direction.Y += force.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}

		/// <summary>
		/// Moves the particle to its next keyframe and sets per-second deltas so each flagged value
		/// reaches the target value, with variance, just as the age reaches the target's start.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1212488* particle)
		{
			// On the last keyframe: the particle dies unless Loopback is set and it has a
			// lifetime, in which case index and age reset.
			if (particle->KeyFrameIndex + 1 > keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
					return false;
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}

			// Current values carry over after a loop reset, so each segment starts from the
			// particle's present values.
			ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
			// The keyframe being left owns the flags for the segment toward keyframe2.
			ParticlesFlags updateFlags = keyframe.UpdateFlags;

			particle->KeyFrameIndex++;
			float invDelta, vr;
			ref KeyFrame2 keyframe2 = ref keyframes[particle->KeyFrameIndex];

			// Inverse of the seconds left until the target starts: LifeTime 3, StartTimePercent 1
			// and age 1 leave 2 s, so SizeX going from 4 to 10 changes by 3 per second.
			invDelta = 1f / ((keyframe2.StartTimePercent * particle->LifeTime) - particle->ElapsedTime);

			if ((updateFlags & ParticlesFlags.ColorG) != 0)
			{
				vr = (1f - (random.NextFloat() * 2f));
				float endColorG;

				endColorG = keyframe2.Color.G;
				particle->DeltaColorG = (endColorG + keyframe2.ColorVariance.G * vr - particle->ColorG) * invDelta;
			}
			else
			{
				// Unflagged values stay constant across this segment.
				particle->DeltaColorG = 0;
			}

			if ((updateFlags & ParticlesFlags.ColorA) != 0)
			{
				vr = (1f - (random.NextFloat() * 2f));
				float endColorA;

				endColorA = keyframe2.Color.A;
				particle->DeltaColorA = (endColorA + keyframe2.ColorVariance.A * vr - particle->ColorA) * invDelta;
			}
			else
			{
				particle->DeltaColorA = 0;
			}

			if ((updateFlags & ParticlesFlags.SizeX) != 0)
			{
				vr = (1f - (random.NextFloat() * 2f));

				particle->DeltaSizeX = (keyframe2.Size.X + keyframe2.SizeVariance.X * vr - particle->SizeX) * invDelta;
			}
			else
			{
				particle->DeltaSizeX = 0;
			}

			return true;
		}
	}
}
