/*
 * Advances one particle layer by a frame and spawns new particles, working on raw particle structs
 * stored in the layer's byte buffer. Update ages each live particle. It either steps its physics
 * or moves it to its next keyframe, and removes finished ones by moving the last particle into
 * their slot. After each step it copies the particle's state into the birth layer's emitter
 * context at the same index, so child emitters follow their particle. It then emits burst counts
 * and time-based emission from each emitter context, using InitParticle to place a particle and
 * NextKeyFrame to set its per-second deltas. Every counted particle gets a matching AddEmitter
 * entry on the birth layer.
 */
using Evtero.Graphics;
using Evtero.Utils;
using System;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1045939709:LayerUpdater
	{
		/// <summary>
		/// Byte size of one particle struct, which is the stride used when ParticlesData is read as
		/// an array of Particle5750856 in Update.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle5750856);

		/// <summary>
		/// Fills every starting field of a new particle from the emitter settings, the emitter
		/// context it came from and keyframe 0. delta runs from 0 (spawn at the context's current
		/// position) toward 1 (spawn at its previous position).
		/// </summary>
		unsafe protected void InitParticle(XorshiftRandom random,Layer layer,ref EmitterContext emitterContext,in Vector2D origin, in Matrix2D transform,Particle5750856* particle,float delta)
		{
			ref Emitter emitter = ref layer.Emitter;
			// When NextFloat is in [0,1), this gives a value in (-1,1], so each field varies by up
			// to its Variance either way; for example LifeTime 2, variance 0.5 and rnd1 -0.4 give
			// 1.8.
			float rnd1 = 1.0f - random.NextFloat() * 2.0f;
			Vector2D rnd2;
			Vector2D pos;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance*rnd1;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;

			Vector2D vtmp=Vector2D.Zero;
			// EmitPosition = Position + (PrevPosition - Position) * delta places particles emitted
			// earlier in the frame back along the emitter's path, so a moving emitter leaves an
			// even trail instead of a clump.
			Vector2D.Subtract(in emitterContext.PrevPosition,in emitterContext.Position,out vtmp);
			Vector2D.Multiply(in vtmp,delta,out vtmp);
			Vector2D.Add(in emitterContext.Position,in vtmp,out particle->EmitPosition);
			
			// The emitter function's shape point is jittered by PositionVariance and shifted by
			// the emitter's offset from origin, giving a position relative to EmitPosition.
			layer.EmitterFunction.Emit(random,layer.EmitterFunctionParameters,out pos);
			rnd2.X = random.NextFloat();
			pos.X += (rnd2.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			pos.X += emitter.EmitterPosition.X - origin.X;
			rnd2.Y = random.NextFloat();
			pos.Y += (rnd2.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			pos.Y += emitter.EmitterPosition.Y - origin.Y;

			// Only the 2x2 part of the transform is applied (A B / C D), so the offset is rotated
			// and scaled but not translated; the translation comes from EmitPosition.
			particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
			particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;

			particle->RenderPosition.X = particle->EmitPosition.X+particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			rnd1 = 1.0f - random.NextFloat() * 2.0f;
			// Angle is in degrees; the unit direction is transformed like the position, then
			// scaled by the randomized speed.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance*rnd1),out var cos,out var sin);
			particle->Direction.X = transform.A*cos + transform.B*sin;
			particle->Direction.Y = transform.C*cos + transform.D*sin;
			rnd1 = 1.0f - random.NextFloat() * 2.0f;
			float speed = emitter.Speed + emitter.SpeedVariance*rnd1;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;
			rnd1 = 1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance*rnd1;
			rnd1 = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance*rnd1;

			// Part of the parent context's velocity is added after scaling, so inherited speed is
			// not multiplied by this particle's speed.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			rnd1 = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorR = layer.KeyFrames[0].Color.R;
			// Linear blend between the keyframe color and the parent context color; key 1.0,
			// context 0.2 and inheritance 0.25 give 0.75 + 0.05 = 0.8 before variance is added.
			particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rnd1;
			rnd1 = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rnd1;
			rnd1 = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rnd1;
			rnd1 = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rnd1;

			rnd1 = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rnd1;
			particle->RenderSizeX = particle->SizeX;

			rnd1 = 1.0f - random.NextFloat() * 2.0f;
			particle->Rotate = layer.KeyFrames[0].Rotate+ layer.KeyFrames[0].RotateVariance * rnd1;

			rnd1 = 1.0f - random.NextFloat() * 2.0f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rnd1;

			rnd1 = 1.0f - random.NextFloat() * 2.0f;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd1;
		}

		public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime arrives in milliseconds; all particle times are in seconds.
			float frameTimeSeconds = frameTime * 0.001f;
			float invFrameTimeSeconds = 1.0f / frameTimeSeconds;
			layer.ElapsedTime += frameTimeSeconds;

			unsafe 
			{
				// Pins the byte buffer so it can be addressed as particle structs for the whole
				// update.
				fixed (byte* particlesPtr = layer.ParticlesData)
				{
					var particles = (Particle5750856*)particlesPtr;
					var BirthLayer = layer.BirthLayer;
					// One context holds gravity and wind scaled by scale, computed once and shared
					// by every StepParticle call this frame.
					var context = stackalloc PhysicsEnvironmentContext[1];
					context->ElapsedTime = layer.ElapsedTime;
					TransformPhysicsParameters(in layer.PhysicsEnvironment,in scale,context);
					#region Update or destroy particles
					// Particle i and BirthLayer.EmitterContexts[i] are treated as a pair
					// throughout, so every removal and addition touches both.
					for (int particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++)
					{
						//Update particles
						if (ProcessLifeTime(particles + particleIndex, layer.KeyFrames, frameTimeSeconds))
						{
							// The particle is still before its next keyframe's start time, so it
							// gets a full frame of interpolation and physics.
							StepParticle(layer.PhysicsEnvironment, context, particles + particleIndex, frameTimeSeconds);
						}
						else
						{
							//Process next keyframe
							if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + particleIndex))
							{
								// Removal is done on the birth layer and the particle array at the
								// same index, with the last particle moved into the freed slot.
								BirthLayer.RemoveEmitter(particleIndex);
								layer.ParticlesCount--;
								particles[particleIndex] = particles[layer.ParticlesCount];
							}
							else
							{
								// The slot is revisited and ProcessLifeTime will add
								// frameTimeSeconds again, so it is subtracted here to keep a
								// particle that only changed keyframe from aging twice.
								particles[particleIndex].ElapsedTime -= frameTimeSeconds;
							}
							// Reprocesses this index, which now holds either the moved-in last
							// particle or the same particle with its next keyframe; a removed last
							// particle ends the loop because ParticlesCount shrank.
							--particleIndex;
							continue;
						}
						{
							ref EmitterContext emitterContext = ref BirthLayer.EmitterContexts[particleIndex];
							// PrevPosition is kept so child particles spawned this frame can be
							// interpolated between the old and new positions.
							emitterContext.PrevPosition = emitterContext.Position;
							emitterContext.Position = particles[particleIndex].RenderPosition;
							emitterContext.Direction = particles[particleIndex].Direction;
							emitterContext.Color.R = particles[particleIndex].ColorR;
							emitterContext.Color.G = particles[particleIndex].ColorG;
							emitterContext.Color.B = particles[particleIndex].ColorB;
							emitterContext.Color.A = particles[particleIndex].ColorA;
							emitterContext.Size.X = particles[particleIndex].RenderSizeX;
						}
					}

					#endregion
					#region Update emitters and generate new particles
					// Prepares the emitter function once, before the Emit calls inside
					// InitParticle.
					layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
					var contexts = layer.EmitterContexts;

					// A negative ParticleLimit becomes a large uint here, so the Capacity clamp
					// below then applies.
					uint particleCount = (uint)layer.EmitterEnvironment.ParticleLimit;
					if (particleCount > layer.Capacity)
						particleCount = layer.Capacity;

					for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
					{
						ref EmitterContext emitterContext = ref contexts[emitterIndex];
						// Burst phase: pending EmitParticleCount particles are spawned with delta
						// 0 until the count or the particle limit runs out; a count left over
						// waits for a later frame.
						while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleCount)
						{
							InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, 0);
							// Sets per-second deltas from keyframe 0 toward keyframe 1.
							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
							ref EmitterContext subEmitterContext = ref BirthLayer.AddEmitter();
							subEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
							// PrevPosition equals Position, so a new sub-emitter's first
							// interpolation covers no distance.
							subEmitterContext.PrevPosition = subEmitterContext.Position;
							subEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
							subEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
							subEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
							subEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
							subEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
							subEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
							subEmitterContext.EmitParticleCount = BirthLayer.EmitterEnvironment.InitialParticleCount;
							subEmitterContext.EmitCount = 0;
							subEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
							// A roll at or below EmitProbability gives the sub-emitter a start age
							// of 0. Otherwise it gets float.MinValue, which stays negative after
							// adding frame times, so the rate loop skips it.
							subEmitterContext.ElapsedTime = random.NextFloat() <= BirthLayer.EmitterEnvironment.EmitProbability ? 0:float.MinValue;

							layer.ParticlesCount++;
							emitterContext.EmitParticleCount--;
						}
					}

					ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
					float emissionRate = emitterEnvironment.EmissionRate;
					if (emissionRate > 0)
					{
						for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
						{
							ref EmitterContext emitterContext = ref contexts[emitterIndex];
							float emitterElapsedTime = (emitterContext.ElapsedTime += frameTimeSeconds);
							// A context that failed its probability roll never emits over time.
							if (emitterElapsedTime < 0) continue;
							// A Duration of -1 means the context emits for as long as it lives.
							if (emitterEnvironment.Duration == -1 || emitterElapsedTime <= emitterEnvironment.Duration)
							{
								// The emission window is checked only when it is not the whole
								// 0..1 span; with LifeTime 2, start 0.25 and end 0.5, the context
								// emits only between ages 0.5 s and 1 s.
								if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
								{
									float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
									float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
									if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
									{
										continue;
									}
								}
								
								// EmitCount holds leftover seconds from earlier frames, and
								// emissionRate works as seconds between particles. For example,
								// 0.001 + 0.016 with rate 0.004 emits four particles with
								// leftovers 0.013, 0.009, 0.005 and 0.001.
								float emitCount = emitterContext.EmitCount + frameTimeSeconds;
								while (emitCount >= emissionRate && layer.ParticlesCount < particleCount)
								{
									emitCount -= emissionRate;
									// Leftover divided by frame time gives the interpolation
									// delta; in the example above the first particle gets 0.8125
									// and spawns closest to the previous position.
									InitParticle(random, layer,ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, emitCount*invFrameTimeSeconds);
									NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
									// The new particle is aged by its leftover time. If that time
									// passes a keyframe, the particle moves on to its next keyframe
									// as a live particle does, and it is not counted only when
									// NextKeyFrame ends it.
									bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
									while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
										kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
									// A particle that ends during its catch-up aging is not
									// counted, so its slot is reused by the next iteration.
									if (kept)
									{
										ref EmitterContext subEmitterContext = ref BirthLayer.AddEmitter();
										// PrevPosition is taken before the catch-up step so the
										// sub-emitter's interpolation covers the movement made
										// during the leftover time.
										subEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
										StepParticle(layer.PhysicsEnvironment, context, particles + layer.ParticlesCount, emitCount);
										subEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
										subEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
										subEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
										subEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
										subEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
										subEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
										subEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
										subEmitterContext.EmitParticleCount = BirthLayer.EmitterEnvironment.InitialParticleCount;
										// The rate loop adds frameTimeSeconds to EmitCount before
										// comparing (see above), so this offset starts the child's
										// accumulation from this particle's leftover.
										subEmitterContext.EmitCount = emitCount- frameTimeSeconds;
										subEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
										subEmitterContext.ElapsedTime = random.NextFloat() <= BirthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

										layer.ParticlesCount++;
									}
								}
								// When the particle limit stopped the loop, whole intervals are
								// dropped so no backlog builds up; 0.013 with rate 0.004 becomes
								// 0.001.
								if (emitCount >= emissionRate)
									emitCount %= emissionRate;
								emitterContext.EmitCount = emitCount;
							}
						}
					}
					#endregion
				}
			}
		}

		/// <summary>
		/// KeyFrameIndex points at the keyframe the particle is moving toward, so this stays true
		/// until that keyframe's start time. With LifeTime 2 and StartTimePercent 0.5, it returns
		/// false once ElapsedTime reaches 1.0.
		/// </summary>
		unsafe protected bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		unsafe protected void TransformPhysicsParameters(in PhysicsEnvironment environment,in Vector2D scale,PhysicsEnvironmentContext* context)
		{
			// Gravity and wind are scaled per axis so they match the scaled layer.
			Vector2D.Multiply(scale,environment.Gravity,out context->Gravity);
			Vector2D.Multiply(scale, environment.Wind, out context->Wind);
		}

		/// <summary>
		/// One explicit Euler step. Color, size, rotation and frame move by their per-second
		/// deltas, then acceleration changes velocity before velocity moves the position.
		/// </summary>
		unsafe protected void StepParticle(in PhysicsEnvironment physicsEnvironment,PhysicsEnvironmentContext* context,Particle5750856* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Rotate+= particle->DeltaRotate * timeInSeconds;
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D accel = Vector2D.Zero, c;
			// Radial and tangential directions come from the unit offset from EmitPosition. They
			// are skipped at a zero offset, where that direction is undefined; the tangent (Y, -X)
			// is the offset turned by a quarter turn.
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				Vector2D tmp = Vector2D.Zero;
				Vector2D.Normalize(in particle->Position,out tmp);
				Vector2D acc1 = new Vector2D(tmp.Y, -tmp.X);

				tmp.X *= particle->RadialAccel;
				tmp.Y *= particle->RadialAccel;
				acc1.X *= particle->TangentialAccel;
				acc1.Y *= particle->TangentialAccel;
				accel.X = tmp.X + acc1.X;
				accel.Y = tmp.Y + acc1.Y;
			}
			accel.X += context->Gravity.X;
			accel.Y += context->Gravity.Y;

			// Pulls toward MagneticPoint in proportion to the distance from the particle's
			// emit-plus-offset position, not its blended render position.
			c.X = (physicsEnvironment.MagneticPoint.X-particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			c.Y = (physicsEnvironment.MagneticPoint.Y-particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(accel,c,out accel);

			// Drag proportional to the current velocity, pointing against it.
			c.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			c.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(accel,c,out accel);

			particle->Direction.X += accel.X * timeInSeconds;
			particle->Direction.Y += accel.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			// Wind moves the position directly and never builds up in Direction.
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;
			particle->RenderPosition.X = particle->EmitPosition.X+particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			// The blend grows with age as a fraction of lifetime; age 1 of 2 with multiplier 0.5
			// gives 0.25. Only RenderPosition is blended, so Position and the physics are
			// unaffected.
			float mixingCoeffi = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, mixingCoeffi, out particle->RenderPosition);
		}


		unsafe protected bool NextKeyFrame(XorshiftRandom random,in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle)
		{
			// At the last keyframe the particle dies, unless Loopback restarts it from keyframe 0
			// with its age reset. A particle with no lifetime dies even with Loopback.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
					return false;

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}
			
			// Past the check above, the array has at least two keyframes and the index is below
			// the last, so the next keyframe read is always in range.
			ref KeyFrame2 currentKeyframe = ref keyframes[particle->KeyFrameIndex];
			var updateFlag = currentKeyframe.UpdateFlags;
			particle->KeyFrameIndex++;
			float invTime;
			ref KeyFrame2 nextKeyframe = ref keyframes[particle->KeyFrameIndex];
			// This is the reciprocal of the seconds left until the next keyframe starts, so each
			// delta reaches its target exactly then. ColorA 1 heading to 0 with 1 s left gives -1
			// per second.
			invTime = 1.0f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			if ((updateFlag & ParticlesFlags.ColorR) != 0)
			{
				float rnd1 = 1.0f - random.NextFloat() * 2.0f;
				float baseColor = nextKeyframe.Color.R;
				particle->DeltaColorR = ((baseColor + nextKeyframe.ColorVariance.R * rnd1) - particle->ColorR) * invTime;
			}
			else
			{
				// A cleared flag holds the channel at its current value until the next keyframe.
				particle->DeltaColorR = 0;
			}
			if ((updateFlag & ParticlesFlags.ColorG) != 0)
			{
				float rnd1 = 1.0f - random.NextFloat() * 2.0f;
				float baseColor = nextKeyframe.Color.G;
				particle->DeltaColorG = ((baseColor + nextKeyframe.ColorVariance.G * rnd1) - particle->ColorG) * invTime;
			}
			else
			{
				particle->DeltaColorG = 0;
			}
			if ((updateFlag & ParticlesFlags.ColorB) != 0)
			{
				float rnd1 = 1.0f - random.NextFloat() * 2.0f;
				float baseColor = nextKeyframe.Color.B;
				particle->DeltaColorB = ((baseColor + nextKeyframe.ColorVariance.B * rnd1) - particle->ColorB) * invTime;
			}
			else
			{
				particle->DeltaColorB = 0;
			}
			if ((updateFlag & ParticlesFlags.ColorA) != 0)
			{
				float rnd1 = 1.0f - random.NextFloat() * 2.0f;
				float baseColor = nextKeyframe.Color.A;
				particle->DeltaColorA = ((baseColor + nextKeyframe.ColorVariance.A * rnd1) - particle->ColorA) * invTime;
			}
			else
			{
				particle->DeltaColorA = 0;
			}

			if ((updateFlag & ParticlesFlags.SizeX) != 0)
			{
				float rnd1 = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = ((nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * rnd1) - particle->SizeX) * invTime;
			}
			else
			{
				particle->DeltaSizeX = 0;
			}
			if ((updateFlag & ParticlesFlags.Rotate) != 0)
			{
				float rnd1 = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaRotate = ((nextKeyframe.Rotate + nextKeyframe.RotateVariance * rnd1) - particle->Rotate) * invTime;
			}
			else
			{
				particle->DeltaRotate = 0;
			}
			{
				// This random draw happens whether or not the Frame flag is set, unlike the draws
				// for the other channels. Without the flag, FrameSpeed is drawn again from the
				// emitter settings instead of being interpolated.
				float rnd1 = 1.0f - random.NextFloat() * 2.0f;
				if ((updateFlag & ParticlesFlags.Frame) != 0)
				{
					particle->FrameSpeed = ((nextKeyframe.Frame + nextKeyframe.FrameVariance*rnd1) - particle->Frame) * invTime;
				}
				else
				{
					particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance*rnd1;
				}
			}

			return true;
		}
	}
}
