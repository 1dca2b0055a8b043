/*
 * Runs a particle layer frame by frame: records in the layer's byte buffer are aged against their
 * keyframe schedule, moved by their velocity, and removed when their keyframes run out. Emitter
 * contexts then add particles at a spacing of EmissionRate seconds, each placed at a point
 * interpolated along its context's motion and aged by the time left over. Alpha, size and rotation
 * change linearly between keyframes at rates that NextKeyFrame recomputes on each keyframe change
 * and StepParticle applies. Update drives everything; InitParticle and NextKeyFrame must both run
 * before a new record is first stepped.
 */
using System.Runtime.CompilerServices;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1441816 : LayerUpdater
	{
		/// <summary>
		/// The record stride used when ParticlesData is read through a Particle1441800 pointer.
		/// </summary>
		public override unsafe int ParticleSize
		{
			get { return sizeof(Particle1441800); }
		}

		/// <summary>
		/// Builds a new record; delta is the spawn's leftover time as a share of the frame, used to
		/// place it back along the context's path.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1441800* particle, float delta)
		{
			Vector2D random2;
			ref Emitter emitter = ref layer.Emitter;
			// 1 - 2·NextFloat centres each variance on the base value; a draw of 0.75 gives -0.5,
			// so a base of 1 with variance 0.2 becomes 0.9.
			float random1 = (1.0F - (random.NextFloat() * 2.0F));

			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random1;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;

			Vector2D temp = Vector2D.Zero;
			// A delta of 0 puts the particle at the current position and 1 at PrevPosition.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out temp);
			Vector2D.Multiply(in temp, delta, out temp); 
			Vector2D.Add(in emitterContext.Position, in temp, out particle->EmitPosition);

			// Emit supplies the shape offset; Update calls Prepare once per frame before these
			// calls.
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D position);

			random2.X = random.NextFloat();
			position.X += ((random2.X * 2.0F) - 1.0F) * emitter.PositionVariance.X;
			position.X += (emitter.EmitterPosition.X - origin.X);

			random2.Y = random.NextFloat();
			position.Y += ((random2.Y * 2.0F) - 1.0F) * emitter.PositionVariance.Y;
			position.Y += (emitter.EmitterPosition.Y - origin.Y);

			// The offset is mapped through transform's A, B, C, D terms and kept apart from
			// EmitPosition, so moving the emitter later does not drag live particles.
			particle->Position.X = transform.A * position.X + transform.B * position.Y;
			particle->Position.Y = transform.C * position.X + transform.D * position.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// Direction is the transformed unit vector of the angle; no speed is applied to it
			// here.
			random1 = (1.0F - (random.NextFloat() * 2.0F));
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * random1), out float cos, out float sin);

			particle->Direction.X = transform.A * cos + transform.B * sin;
			particle->Direction.Y = transform.C * cos + transform.D * sin;

			random1 = (1.0F - (random.NextFloat() * 2.0F));
			// Alpha, size and rotation all start from keyframe 0 with its variance.
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * random1;

			random1 = (1.0F - (random.NextFloat() * 2.0F));
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * random1;

			random1 = (1.0F - (random.NextFloat() * 2.0F));
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * random1;
		}

		/// <summary>
		/// Ages and moves existing particles first, then spawns, so a particle spawned this frame
		/// is not also given the full frame step.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			float delta = frameTime * 0.001F; // converting miliseconds to seconds
			float reciprocalDelta = 1.0F / delta;

			layer.ElapsedTime += delta;

			// Pinning keeps the byte buffer in place while particles are accessed through
			// pointers.
			fixed(byte* ptr = layer.ParticlesData)
			{
				Particle1441800* particles = (Particle1441800*)ptr;

				// The context lives on the stack for this call only.
				PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
				physicsContext->ElapsedTime = layer.ElapsedTime;

				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

				// The loop reruns slot i after each keyframe change or removal, so one particle
				// can pass several keyframes in a single frame.
				for(int i = 0; i < layer.ParticlesCount; i++)
				{
					if(ProcessLifeTime(&particles[i], layer.KeyFrames, delta))
					{
						StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[i], delta);
					}
					else
					{
						if(NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]) == false)
						{
							// Removal is unordered: the last record is moved into the hole.
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// Offsets the delta that the retry will add again.
							particles[i].ElapsedTime -= delta;
						}

						i--;
					}
				}

				// Runs before any InitParticle call, which uses the emitter function's Emit.
				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				// ParticleLimit is cast to uint and clamped to Capacity, the largest count the
				// buffer holds.
				if(particleLimit > layer.Capacity) particleLimit = layer.Capacity;

				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				float emissionRate = emitterEnvironment.EmissionRate;

				// Nothing spawns while EmissionRate is zero or less, but existing particles still
				// age above.
				if(emissionRate > 0.0F)
				{
					for(int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[i];

						// ElapsedTime keeps advancing even for contexts that are skipped below.
						float elapsedTime = emitterContext.ElapsedTime += delta;
						// A context that failed its probability roll never emits over time.
						if(elapsedTime < 0)
						{
							continue;
						}

						if(emitterEnvironment.Duration != -1 && elapsedTime > emitterEnvironment.Duration)
						{
							continue;
						}

						// The default window 0 to 1 skips this check; otherwise ElapsedTime must
						// fall inside the given share of the context's LifeTime.
						if(emitterEnvironment.StartEmitTimePercent != 0.0F || emitterEnvironment.EndEmitTimePercent != 1.0F)
						{
							float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
							float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

							if(emitterContext.ElapsedTime < startEmitTime ||
								emitterContext.ElapsedTime > endEmitTime)
							{
								continue;
							}
						}

						// Unspent seconds from earlier frames carry over here.
						float emitCount = emitterContext.EmitCount + delta;

						while(emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
						{
							emitCount -= emissionRate;

							// After the subtraction, emitCount is how long ago within the frame
							// this spawn happened, so earlier spawns are aged more.
							InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitCount * reciprocalDelta);

							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
							while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
								kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
							if(kept == true)
							{
								StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCount);

								layer.ParticlesCount++;
							}
						}

						// Example: with rate 0.01 and 0.035 left when the cap was hit, 0.035 mod
						// 0.01 keeps 0.005.
						if(emitCount >= emissionRate) emitCount %= emissionRate;

						emitterContext.EmitCount = emitCount;
					}
				}
			}
		}

		/// <summary>
		/// True while ElapsedTime is before StartTimePercent × LifeTime of the keyframe at
		/// KeyFrameIndex.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle1441800* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;

			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
		}

		/// <summary>
		/// Advances one particle by timeInSeconds; velocity is only read here, and position follows
		/// it linearly.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1441800* particle, float timeInSeconds)
		{
			// DeltaColorA and the other rates are per second and were set by NextKeyFrame.
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Rotate += particle->DeltaRotate * timeInSeconds;

			Vector2D resultAccel = Vector2D.Zero;

			particle->Direction.X += resultAccel.X * timeInSeconds;
			particle->Direction.Y += resultAccel.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}

		/// <summary>
		/// Returns false when the particle should be removed; otherwise it advances KeyFrameIndex
		/// and sets new rates.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1441800* particle)
		{
			// With Loopback, age and index reset to keyframe 0, so the lifetime begins again. A
			// particle with no lifetime ends even with Loopback.
			if(particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if(emitter.Loopback == false || keyframes.Length < 2 || particle->LifeTime <= 0) return false;

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}

			ref KeyFrame2 sourceFrame = ref keyframes[particle->KeyFrameIndex];
			// Flags come from the frame being left, so they govern the segment that leads into the
			// next frame.
			ParticlesFlags updateFlags = sourceFrame.UpdateFlags;
			particle->KeyFrameIndex++;
			
			float delta, random1;
			
			ref KeyFrame2 destinationFrame = ref keyframes[particle->KeyFrameIndex];

			// For a destination at 0.75 of a 2 s LifeTime with ElapsedTime 1, delta is 1 / 0.5,
			// which is 2.
			delta = 1.0F / (destinationFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			// ColorA rate: alpha 0.2 heading to 1 over 0.5 s gives 1.6 per second.
			if((updateFlags & ParticlesFlags.ColorA) != ParticlesFlags.None)
			{
				random1 = (1.0F - (random.NextFloat() * 2.0F));
				// Only the alpha channel of the target colour is used.
				float tempColorA = destinationFrame.Color.A;
				particle->DeltaColorA = (tempColorA + destinationFrame.ColorVariance.A * random1 - particle->ColorA) * delta;
			}
			else
			{
				// Without the flag, alpha stays fixed for this segment.
				particle->DeltaColorA = 0.0F;
			}

			if((updateFlags & ParticlesFlags.SizeX) != ParticlesFlags.None)
			{
				random1 = (1.0F - (random.NextFloat() * 2.0F));
				particle->DeltaSizeX = (destinationFrame.Size.X + destinationFrame.SizeVariance.X * random1 - particle->SizeX) * delta;
			}
			else
			{
				particle->DeltaSizeX = 0.0F;
			}

			if((updateFlags & ParticlesFlags.Rotate) != ParticlesFlags.None)
			{
				random1 = (1.0F - (random.NextFloat() * 2.0F));
				particle->DeltaRotate = (destinationFrame.Rotate + destinationFrame.RotateVariance * random1 - particle->Rotate) * delta;
			}
			else
			{
				particle->DeltaRotate = 0.0F;
			}

			return true;
		}
	}
}
