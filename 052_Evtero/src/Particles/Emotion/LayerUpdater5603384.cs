/*
 * Runs one frame of a particle layer whose particles move along a velocity and change their G and
 * B color, SizeX, Rotate and an animation Frame between keyframes. Update ages live particles,
 * advancing or dropping them, then spawns new ones per emitter context at a fixed interval.
 * InitParticle gives a newborn a direction scaled by speed, and StepParticle moves it by that
 * velocity each frame while applying the per-second deltas that NextKeyFrame sets. FrameSpeed is
 * shared by both: it starts as an emitter rate, and NextKeyFrame replaces it either with a rate
 * toward the next keyframe's Frame or with a fresh emitter rate.
 */
using Evtero.Utils;
using Evtero.Particles;
namespace Evtero.Particles.Emotion
{
	using Evtero.Components;
	
	public class LayerUpdater5603384 : LayerUpdater
	{

		public override unsafe int ParticleSize
		{
			get
			{
				return sizeof(Particle5603336);
			}
		}
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5603336* particle, float delta)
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
			particle->Position.X = transform.A * Temp1.X + transform.B * Temp1.Y;
			particle->Position.Y = transform.C * Temp1.X + transform.D * Temp1.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			Temp2 = 1f - random.NextFloat() * 2f;
			// The angle is the emitter Angle plus a signed variance, converted by ToRadians; the
			// pair CosSin returns then goes through the same transform as the position offset, so
			// whatever the transform does to offsets it also does to directions.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * Temp2), out float dirX, out float dirY);
			particle->Direction.X = transform.A * dirX + transform.B * dirY;
			particle->Direction.Y = transform.C * dirX + transform.D * dirY;
			Temp2 = 1f - random.NextFloat() * 2f;
			// Speed scales the direction into a per-second velocity: a direction of (0,1) and a
			// speed of 50 give (0,50).
			float speed = emitter.Speed + emitter.SpeedVariance * Temp2;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;
			Temp2 = 1f - random.NextFloat() * 2f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * Temp2;
			Temp2 = 1f - random.NextFloat() * 2f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * Temp2;
			Temp2 = 1f - random.NextFloat() * 2f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * Temp2;
			Temp2 = 1f - random.NextFloat() * 2f;
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * Temp2;

			Temp2 = 1f - random.NextFloat() * 2f;
			// Frame starts at keyframe 0's Frame plus a signed variance; the FrameSpeed set on the
			// next line is replaced when Update calls NextKeyFrame right after this.
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * Temp2;
			Temp2 = 1f - random.NextFloat() * 2f;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * Temp2;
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
			fixed (byte* PFirstByte = layer.ParticlesData)
			{
			 Particle5603336 *particles = (Particle5603336 *)PFirstByte;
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
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + n))
						{
							// Removal copies the last live particle into slot n; the n-- below
							// makes the loop update that copied particle in the same frame.
							layer.ParticlesCount--;
							particles[n] = particles[layer.ParticlesCount];
						}
						else
						{
							// Takes back this frame's time, so the revisit re-adds it and tests it
							// against the new keyframe instead of counting the time twice.
							particles[n].ElapsedTime -= timeInSeconds;
						}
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
							var emitCount = emitterContext.EmitCount + timeInSeconds;
							while (emitCount >= emissionRate && layer.ParticlesCount < emitterParticleLimit)
							{
								emitCount -= emissionRate;
								// The leftover emitCount times invTimeInSeconds places the newborn
								// between the emitter's current and previous position: 0.2 s left
								// in a 0.25 s frame gives 0.8 of the way back.
								InitParticle(random, layer, ref emitterContext, origin, transform,
									particles + layer.ParticlesCount, emitCount * invTimeInSeconds);
								NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
								// The new particle is aged by its leftover time. If that passes a
								// keyframe, it moves on to its next keyframe as a live particle
								// does, and it is not counted only when NextKeyFrame ends it.
								bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
								while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
									kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
								if (kept)
								{
									// Steps by the leftover seconds, so a particle born 0.2 s ago
									// has already moved 0.2 s along its velocity.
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
		unsafe protected bool ProcessLifeTime(Particle5603336* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}
		unsafe protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
		}
		unsafe protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5603336* particle, float timeInSeconds)
		{
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			// With a FrameSpeed of 10 and a 0.05 s step, Frame grows by 0.5, so Frame can hold
			// fractional values.
			particle->Frame += timeInSeconds * particle->FrameSpeed;
			Vector2D Acceleration = Vector2D.Zero;
			particle->Direction.X += Acceleration.X * timeInSeconds;
			particle->Direction.Y += Acceleration.Y * timeInSeconds;
			// Position integrates the velocity: a Direction of (0,50) over a 0.02 s step adds 1 to
			// Y, and RenderPosition then adds EmitPosition back.
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}
		/// <summary>
		/// Returns false only on the last keyframe without a usable loopback; otherwise it sets
		/// deltas that reach the next keyframe's values at its start time.
		/// </summary>
		unsafe protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5603336* particle)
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
			
			// The flags of the keyframe being left pick the properties that change until the next
			// keyframe; a cleared flag zeroes that delta.
			var flags = prevKeyFrame.UpdateFlags;
			particle->KeyFrameIndex++;
			float invDelta, rand, color;
			
			ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
			// With LifeTime 3, a next StartTimePercent of 0.5 and ElapsedTime 0.5, 1 second
			// remains and invDelta is 1.
			invDelta = 1f / (keyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime); // convert lifetime to seconds
			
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
				
			// update size
			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				rand = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeX = (keyFrame.Size.X + keyFrame.SizeVariance.X * rand - particle->SizeX) * invDelta;
			}
			else
				particle->DeltaSizeX = 0f;

			// update rotate
			if ((flags & ParticlesFlags.Rotate) != 0)
			{
				rand = 1f - random.NextFloat() * 2f;
				particle->DeltaRotate = (keyFrame.Rotate + keyFrame.RotateVariance * rand - particle->Rotate) * invDelta;
			}
			else
				particle->DeltaRotate = 0f;

			// This draw happens whether or not the Frame flag is set, so the random sequence after
			// this point does not depend on the flag.
			rand = 1f - random.NextFloat() * 2f;
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				// With the flag set, FrameSpeed becomes the rate that brings Frame to the
				// keyframe's target at its start: Frame 2 heading for 8 with invDelta 0.5 gives 3
				// per second.
				particle->FrameSpeed = (keyFrame.Frame + keyFrame.FrameVariance * rand - particle->Frame) * invDelta;
			}
			else
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
			return true;
		}
	}
}
