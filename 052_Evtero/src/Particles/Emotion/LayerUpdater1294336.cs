/*
 * Runs one frame of a particle layer whose particles change their RGBA color and SizeX between
 * keyframes. Update first ages every live particle in the layer's byte buffer, moving it on to its
 * next keyframe or dropping it. It then spawns new particles from each emitter context at a fixed
 * interval. InitParticle fills a newborn from keyframe 0, NextKeyFrame turns the gap to the next
 * keyframe into per-second deltas, and StepParticle adds those deltas each frame. All jitter comes
 * from the shared XorshiftRandom, so reordering the draws changes the output for a given seed.
 */
using Evtero.Utils;
using Evtero.Particles;
namespace Evtero.Particles.Emotion
{
	using Evtero.Components;
	
	public class LayerUpdater1294336 : LayerUpdater
	{

		/// <summary>
		/// Byte stride of one particle in ParticlesData; it must match the struct that Update casts
		/// the buffer to.
		/// </summary>
		public override unsafe int ParticleSize
		{
			get
			{
				return sizeof(Particle1294336);
			}
		}
		/// <summary>
		/// delta is the fraction of the way back from the emitter's current position toward its
		/// previous one: with Position (10,0), PrevPosition (0,0) and delta 0.8, EmitPosition is
		/// (2,0), so particles born earlier in the frame start nearer the old spot.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1294336* particle, float delta)
		{
			Vector2D Temp0, Temp1;
			ref Emitter emitter = ref layer.Emitter;
			float Temp2 = 1f - random.NextFloat() * 2f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * Temp2;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0f;
			Vector2D Temp3 = new Vector2D();
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out Temp3);
			Vector2D.Multiply(in Temp3, delta, out Temp3);
			Vector2D.Add(in emitterContext.Position, in Temp3, out particle->EmitPosition);
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Temp1);
			Temp0.X = random.NextFloat();
			Temp1.X += (Temp0.X * 2f - 1f) * emitter.PositionVariance.X;
			Temp1.X += emitter.EmitterPosition.X - origin.X;
			Temp0.Y = random.NextFloat();
			Temp1.Y += (Temp0.Y * 2f - 1f) * emitter.PositionVariance.Y;
			Temp1.Y += emitter.EmitterPosition.Y - origin.Y;
			// The shape offset, jitter and emitter position relative to origin go through the 2x2
			// transform: with A=0, B=-1, C=1, D=0 an offset of (1,0) becomes (0,1). Position stays
			// separate from EmitPosition, and the two are summed for rendering.
			particle->Position.X = transform.A * Temp1.X + transform.B * Temp1.Y;
			particle->Position.Y = transform.C * Temp1.X + transform.D * Temp1.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			Temp2 = 1f - random.NextFloat() * 2f;
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * Temp2;
			Temp2 = 1f - random.NextFloat() * 2f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * Temp2;
			Temp2 = 1f - random.NextFloat() * 2f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * Temp2;
			Temp2 = 1f - random.NextFloat() * 2f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * Temp2;
			Temp2 = 1f - random.NextFloat() * 2f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * Temp2;
		}
		public override unsafe void Update(
			Layer layer,
			XorshiftRandom random,
			in Vector2D origin,
			in Matrix2D transform,
			in Vector2D scale,
			float frameTime)
		{
			float timeInSeconds = frameTime * .001f;
			float invTimeInSeconds = 1f / timeInSeconds;
			layer.ElapsedTime += timeInSeconds;
			// The byte buffer is pinned and read as particles; it must hold Capacity of them,
			// since spawning writes up to index Capacity - 1.
			fixed (byte* PFirstByte = layer.ParticlesData)
			{
			 Particle1294336 *particles = (Particle1294336 *)PFirstByte;
				PhysicsEnvironmentContext* Context = stackalloc PhysicsEnvironmentContext[1];
				Context->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, Context);
				// update particles
				for (int n = 0; n < layer.ParticlesCount; n++)
				{
					if (ProcessLifeTime(particles + n, layer.KeyFrames, timeInSeconds))
						StepParticle(layer.PhysicsEnvironment, Context, particles + n, timeInSeconds);
					else
					{
						// When NextKeyFrame cannot go on, the particle is dropped by copying the
						// last live particle into its slot, so buffer order is not kept.
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + n))
						{
							layer.ParticlesCount--;
							particles[n] = particles[layer.ParticlesCount];
						}
						else
						{
							// The keyframe moved on, so this frame's time is taken back; the n--
							// below revisits the slot, where ProcessLifeTime adds the time again
							// and tests it against the new keyframe. After a loopback this nets
							// ElapsedTime to 0.
							particles[n].ElapsedTime -= timeInSeconds;
						}
							// Also needed after a drop, so the particle just copied into slot n is
							// updated this frame.
							n--;
					}
				}
				// prepare emitter
				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
				var emitterContexts = layer.EmitterContexts;
				uint emitterParticleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (emitterParticleLimit > layer.Capacity)
					emitterParticleLimit = layer.Capacity;
				ref EmitterEnvironment emitterEnv = ref layer.EmitterEnvironment;
				float emissionRate = emitterEnv.EmissionRate;
				if (emissionRate > 0f)
				{
					// emit new particles
					for (int n = 0; n < layer.EmittersCount; n++)
					{
						 ref EmitterContext emitterContext = ref emitterContexts[n];
						 float elapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
						 // A context that failed its probability roll never emits over time.
						 if (elapsedTime < 0) continue;
						if (emitterEnv.Duration == -1f || elapsedTime <= emitterEnv.Duration)
						{
							// check emit time percent
							if (emitterEnv.StartEmitTimePercent != 0f || emitterEnv.EndEmitTimePercent != 1f)
							{
								float start = emitterEnv.StartEmitTimePercent * emitterContext.LifeTime;
								float end = emitterEnv.EndEmitTimePercent * emitterContext.LifeTime;
								if (emitterContext.ElapsedTime < start || emitterContext.ElapsedTime > end)
									continue;
							}
							// EmitCount carries unspent seconds across frames, and EmissionRate is
							// the number of seconds between spawns: with 0.05 carried, a 0.25 s
							// frame and a rate of 0.1, three particles spawn with about 0.2, 0.1
							// and 0 seconds left over.
							var emitCount = emitterContext.EmitCount + timeInSeconds;
							while (emitCount >= emissionRate && layer.ParticlesCount < emitterParticleLimit)
							{
								emitCount -= emissionRate;
								InitParticle(random, layer, ref emitterContext, origin, transform,
									particles + layer.ParticlesCount, emitCount * invTimeInSeconds);
								NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
								bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
								while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
									kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
								if (kept)
								{
									StepParticle(layer.PhysicsEnvironment, Context, particles + layer.ParticlesCount, emitCount);
									layer.ParticlesCount++;
								}
							}
							if (emitCount >= emissionRate)
								emitCount %= emissionRate;
							emitterContext.EmitCount = emitCount;
						}
					}
				}
			}
		}
		unsafe protected bool ProcessLifeTime(Particle1294336* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}
		unsafe protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
		}
		/// <summary>
		/// Each property moves linearly by its per-second delta. Position is not changed here, so
		/// the render position stays at the emit point plus the initial offset.
		/// </summary>
		unsafe protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1294336* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}
		unsafe protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1294336* particle)
		{
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				// check if we can loop back
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
					return false;
				else
				{
					// restart lifecycle
					particle->KeyFrameIndex = 0;
					particle->ElapsedTime = 0f;
				}
			}
			ref KeyFrame2 prevKeyFrame = ref keyframes[particle->KeyFrameIndex];
			
			// Flags come from the keyframe being left, so that keyframe decides which properties
			// change in the coming interval; a cleared flag zeroes the delta and holds the value.
			var flags = prevKeyFrame.UpdateFlags;
			particle->KeyFrameIndex++;
			float invDelta, rand, color;
			
			ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
			// With LifeTime 2, a next StartTimePercent of 0.5 and ElapsedTime 0, there is 1 second
			// to go, so invDelta is 1, and a ColorA of 1 heading for 0 with no variance gets a
			// delta of -1 per second.
			invDelta = 1f / (keyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime); // convert lifetime to seconds
			
			// update color.R
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				rand = 1f - random.NextFloat() * 2f;
				color = keyFrame.Color.R;
				particle->DeltaColorR = (color + keyFrame.ColorVariance.R * rand - particle->ColorR) * invDelta;
			}
			else
				particle->DeltaColorR = 0f;

			// update color.G
			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				rand = 1f - random.NextFloat() * 2f;
				color = keyFrame.Color.G;
				particle->DeltaColorG = (color + keyFrame.ColorVariance.G * rand - particle->ColorG) * invDelta;
			}
			else
				particle->DeltaColorG = 0f;

			// update color.B
			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				rand = 1f - random.NextFloat() * 2f;
				color = keyFrame.Color.B;
				particle->DeltaColorB = (color + keyFrame.ColorVariance.B * rand - particle->ColorB) * invDelta;
			}
			else
				particle->DeltaColorB = 0f;

			// update color.A
			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				rand = 1f - random.NextFloat() * 2f;
				color = keyFrame.Color.A;
				particle->DeltaColorA = (color + keyFrame.ColorVariance.A * rand - particle->ColorA) * invDelta;
			}
			else
				particle->DeltaColorA = 0f;

			// update size
			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				rand = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeX = (keyFrame.Size.X + keyFrame.SizeVariance.X * rand - particle->SizeX) * invDelta;
			}
			else
				particle->DeltaSizeX = 0f;
			return true;
		}
	}
}
