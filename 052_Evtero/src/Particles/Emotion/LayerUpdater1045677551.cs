/*
 * Simulates one particle layer per frame: it moves live particles through their keyframes, spawns
 * new ones from each of the layer's emitter contexts, and feeds child layers. Particles are raw
 * Particle5488712 records packed in the layer's byte buffer and are reached only through pointers
 * inside a fixed block. Update first steps existing particles, using ProcessLifeTime to find
 * keyframe ends, NextKeyFrame to set per-second rates toward the next keyframe, and StepParticle
 * to integrate motion and colour. It then emits burst and rate-driven particles through
 * InitParticle, mirrors each particle's state into an emitter context on BirthLayer, and adds a
 * context to DeathLayer when a particle dies.
 */
using System;
using System.Numerics;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	/// <summary>
	/// Declares no fields of its own: per-particle state lives in the layer's buffer and
	/// per-emitter state in its EmitterContext arrays.
	/// </summary>
	public class LayerUpdater1045677551 : LayerUpdater
	{
		#region MemorySize

		/// <summary>
		/// The size of particle parameters used by LayerUpdater.
		/// </summary>
		public override unsafe int ParticleSize
		{
			// The returned byte size must match the struct that Update casts layer.ParticlesData
			// to, because particles are addressed as particlesPtr[i].
			get { return sizeof(Particle5488712); }
		}

		#endregion

		/// <summary>
		/// Fills a fresh particle from the emitter settings, keyframe 0 and the spawning context.
		/// delta is a fraction of the frame, not seconds: 0 puts the emit point at the context's
		/// current Position and 1 at PrevPosition, so particles spawned mid-frame spread along the
		/// path the parent moved. Example: Position (10,0), PrevPosition (0,0) and delta 0.25 give
		/// EmitPosition (7.5,0).
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
		{
			Vector2D position;

			ref Emitter data = ref layer.Emitter;
			// Each draw is mapped by 1 - 2x so variances spread both ways: LifeTime 2 with
			// LifeTimeVariance 0.5 gives a lifetime between 1.5 and 2.5 seconds.
			float rnd = 1f - random.NextFloat() * 2f;

			(*particle).LifeTime = data.LifeTime + data.LifeTimeVariance * rnd;
			(*particle).KeyFrameIndex = 0;
			(*particle).ElapsedTime = 0f;

			// position.
			Vector2D temp;

			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out temp);
			Vector2D.Multiply(in temp, delta, out temp);
			Vector2D.Add(in emitterContext.Position, in temp, out (*particle).EmitPosition);

			// The emitter shape function gives the base offset. Jitter of up to plus or minus
			// PositionVariance and the emitter's offset from origin are added per axis before the
			// 2x2 transform rotates or scales it. Position stays relative to EmitPosition, and
			// RenderPosition is the absolute sum.
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D localPos);

			position.X = random.NextFloat();
			localPos.X += (position.X * 2f - 1f) * data.PositionVariance.X;
			localPos.X += data.EmitterPosition.X - origin.X;

			position.Y = random.NextFloat();
			localPos.Y += (position.Y * 2f - 1f) * data.PositionVariance.Y;
			localPos.Y += data.EmitterPosition.Y - origin.Y;

			(*particle).Position.X = transform.A * localPos.X + transform.B * localPos.Y;
			(*particle).Position.Y = transform.C * localPos.X + transform.D * localPos.Y;

			(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

			// direction.
			{
				// The direction points from -DirectionOrigin to the spawn offset, so a zero
				// DirectionOrigin makes particles fly radially from the emitter centre. A zero
				// vector is left unnormalized so nothing is divided by zero, and the particle then
				// gets only inherited speed. Normalizing before the transform means a scaling
				// transform also scales speed.
				localPos.X += data.DirectionOrigin.X;
				localPos.Y += data.DirectionOrigin.Y;
				if (localPos.X != 0f || localPos.Y != 0f)
				{
					Vector2D.Normalize(in localPos, out localPos);
				}
			}

			(*particle).Direction.X = transform.A * localPos.X + transform.B * localPos.Y;
			(*particle).Direction.Y = transform.C * localPos.X + transform.D * localPos.Y;

			// speed.
			rnd = 1f - random.NextFloat() * 2f;
			// s turns the unit direction into a velocity; if SpeedVariance exceeds Speed, s can be
			// negative and reverse the particle.
			float s = data.Speed + data.SpeedVariance * rnd;
			(*particle).Direction.X *= s;
			(*particle).Direction.Y *= s;

			rnd = 1f - random.NextFloat() * 2f;
			(*particle).RadialAccel = data.RadialAccel + data.RadialAccelVariance * rnd;

			rnd = 1f - random.NextFloat() * 2f;
			(*particle).TangentialAccel = data.TangentialAccel + data.TangentialAccelVariance * rnd;

			(*particle).Direction.X += emitterContext.Direction.X * data.SpeedInheritance;
			(*particle).Direction.Y += emitterContext.Direction.Y * data.SpeedInheritance;

			// color.
			rnd = 1f - random.NextFloat() * 2f;
			(*particle).ColorR = layer.KeyFrames[0].Color.R;
			(*particle).ColorR = (*particle).ColorR * (1f - data.ColorInheritance) + emitterContext.Color.R * data.ColorInheritance;
			(*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * rnd;

			// As for red, each channel blends keyframe 0 with the parent context by
			// ColorInheritance before variance is added: inheritance 0.25, key 1.0 and parent 0.2
			// give 0.75 + 0.05 = 0.8.
			rnd = 1f - random.NextFloat() * 2f;
			(*particle).ColorG = layer.KeyFrames[0].Color.G;
			(*particle).ColorG = (*particle).ColorG * (1f - data.ColorInheritance) + emitterContext.Color.G * data.ColorInheritance;
			(*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * rnd;

			rnd = 1f - random.NextFloat() * 2f;
			(*particle).ColorB = layer.KeyFrames[0].Color.B;
			(*particle).ColorB = (*particle).ColorB * (1f - data.ColorInheritance) + emitterContext.Color.B * data.ColorInheritance;
			(*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * rnd;

			rnd = 1f - random.NextFloat() * 2f;
			(*particle).ColorA = layer.KeyFrames[0].Color.A;
			(*particle).ColorA = (*particle).ColorA * (1f - data.ColorInheritance) + emitterContext.Color.A * data.ColorInheritance;
			(*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * rnd;

			// scale.
			rnd = 1f - random.NextFloat() * 2f;
			(*particle).SizeX = layer.KeyFrames[0].Size.X;
			(*particle).SizeX = (*particle).SizeX * (1f - data.SizeInheritance) + emitterContext.Size.X * data.SizeInheritance;
			(*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * rnd;
			(*particle).RenderSizeX = (*particle).SizeX;

			// FrameSpeed set below is normally replaced, because every caller runs NextKeyFrame
			// right after InitParticle and NextKeyFrame always reassigns FrameSpeed.
			rnd = 1f - random.NextFloat() * 2f;
			(*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rnd;

			rnd = 1f - random.NextFloat() * 2f;
			(*particle).FrameSpeed = data.FrameSpeed + data.FrameSpeedVariance * rnd;
		}

		#region Update

		/// <summary>
		/// frameTime is in milliseconds. 16 ms gives delta 0.016 seconds and deltaReciprocal 62.5,
		/// which turns leftover seconds into the frame fraction InitParticle expects. Existing
		/// particles are stepped before emission, so particles spawned this frame are not touched
		/// by the step loop.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			float delta = frameTime * .001f;
			float deltaReciprocal = 1f / delta;

			layer.ElapsedTime += delta;

			// Проходим по списку частиц данного слоя и обновляем каждую из них.
			fixed (byte* particles = layer.ParticlesData)
			{
				Particle5488712* particlesPtr = (Particle5488712*)particles;

				Layer birthLayer = layer.BirthLayer;
				Layer deathLayer = layer.DeathLayer;

				// A single physics context holds gravity and wind already scaled for this frame
				// and is shared by every StepParticle call below.
				var context = stackalloc PhysicsEnvironmentContext[1];
				context->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

				// Step existent particles.
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// ProcessLifeTime adds delta first. A particle that has reached its current
					// target keyframe is not moved on this pass.
					if (ProcessLifeTime(&particlesPtr[i], layer.KeyFrames, delta))
					{
						StepParticle(layer.PhysicsEnvironment, context, &particlesPtr[i], delta);
					}
					else
					{
						// Past the last keyframe, and not looping, the particle dies. Its final
						// state seeds a new DeathLayer context, the last particle is moved into
						// slot i, and i-- makes the loop process that moved particle.
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particlesPtr[i]))
						{
							// Remove birth emitter data.
							birthLayer.RemoveEmitter(i);

							// Add final dying particle data.
							ref EmitterContext data = ref deathLayer.AddEmitter();
							data.Position = particlesPtr[i].RenderPosition;
							data.PrevPosition = data.Position;
							data.Direction = particlesPtr[i].Direction;
							data.Color.R = particlesPtr[i].ColorR;
							data.Color.G = particlesPtr[i].ColorG;
							data.Color.B = particlesPtr[i].ColorB;
							data.Color.A = particlesPtr[i].ColorA;
							data.Size.X = particlesPtr[i].RenderSizeX;
							data.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
							data.EmitCount = 0f;
							data.LifeTime = particlesPtr[i].LifeTime;
							// A failed roll against EmitProbability stores float.MinValue, and
							// adding frame times cannot bring that back to zero. The burst loop in
							// this Update does not read ElapsedTime, so InitialParticleCount is
							// still released.
							data.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability
								? 0f
								: float.MinValue;

							// Swap-remove: particle order is not kept.
							layer.ParticlesCount--;
							particlesPtr[i] = particlesPtr[layer.ParticlesCount];
						}
						else
						{
							// NextKeyFrame advanced the particle, so it is retried through
							// ProcessLifeTime. Subtracting delta here keeps that retry from
							// counting this frame's time twice.
							particlesPtr[i].ElapsedTime -= delta;
						}
						i--;
						continue;
					}

					// We must update emitter data with new particle data.
					ref EmitterContext emitterData = ref birthLayer.EmitterContexts[i];
					emitterData.PrevPosition = emitterData.Position;
					emitterData.Position = particlesPtr[i].RenderPosition;
					emitterData.Direction = particlesPtr[i].Direction;
					emitterData.Color.R = particlesPtr[i].ColorR;
					emitterData.Color.G = particlesPtr[i].ColorG;
					emitterData.Color.B = particlesPtr[i].ColorB;
					emitterData.Color.A = particlesPtr[i].ColorA;
					emitterData.Size.X = particlesPtr[i].RenderSizeX;
				}

				// Prepare runs once per frame, before any Emit call made through InitParticle.
				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] laydata = layer.EmitterContexts;
				// Capping at Capacity keeps ParticlesCount, which is also the index of the next
				// slot written, below the layer's capacity even if ParticleLimit is larger.
				uint particlesLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (particlesLimit > layer.Capacity)
				{
					particlesLimit = layer.Capacity;
				}

				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref EmitterContext inputData = ref laydata[i];

					// Process particles-on-start emission.
					while (inputData.EmitParticleCount > 0 && layer.ParticlesCount < particlesLimit)
					{
						InitParticle(random, layer, ref inputData, origin, transform, &particlesPtr[layer.ParticlesCount], 0f);
						// The result is ignored here, so a particle that cannot leave keyframe 0
						// is still counted until a later step loop removes it.
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particlesPtr[layer.ParticlesCount]);

						ref EmitterContext data = ref birthLayer.AddEmitter();
						data.Position = particlesPtr[layer.ParticlesCount].RenderPosition;
						data.PrevPosition = data.Position;
						data.Direction = particlesPtr[layer.ParticlesCount].Direction;
						data.Color.R = particlesPtr[layer.ParticlesCount].ColorR;
						data.Color.G = particlesPtr[layer.ParticlesCount].ColorG;
						data.Color.B = particlesPtr[layer.ParticlesCount].ColorB;
						data.Color.A = particlesPtr[layer.ParticlesCount].ColorA;
						data.Size.X = particlesPtr[layer.ParticlesCount].RenderSizeX;
						data.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
						data.EmitCount = 0f;
						data.LifeTime = particlesPtr[layer.ParticlesCount].LifeTime;
						data.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability
							? 0f
							: float.MinValue;

						layer.ParticlesCount++;

						inputData.EmitParticleCount--;
					}
				}

				// Process EmissionRate.
				ref EmitterEnvironment layerEnv = ref layer.EmitterEnvironment;
				// EmissionRate is an interval in seconds. Each context builds up time in EmitCount
				// and spawns one particle per emissionRate seconds, so a value of 0 or less turns
				// rate emission off.
				float emissionRate = layerEnv.EmissionRate;
				if (emissionRate > 0f)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext inputData = ref laydata[i];
						float currentLifeTime = (inputData.ElapsedTime += delta);
						// A context that failed its probability roll never emits over time.
						if (currentLifeTime < 0) continue;

						// A Duration of -1 allows emission for the whole life of the context;
						// otherwise emission stops once ElapsedTime passes Duration.
						if (layerEnv.Duration == -1f || currentLifeTime <= layerEnv.Duration)
						{
							// The emit window is a fraction of the context's LifeTime: Start 0.2,
							// End 0.8 and LifeTime 2 allow spawns only between 0.4 and 1.6
							// seconds. The full 0-to-1 range skips this check, so such contexts
							// also emit past their LifeTime.
							if (layerEnv.StartEmitTimePercent != 0f || layerEnv.EndEmitTimePercent != 1f)
							{
								float beginTime = layerEnv.StartEmitTimePercent * inputData.LifeTime;
								float endTime = layerEnv.EndEmitTimePercent * inputData.LifeTime;
								if (inputData.ElapsedTime < beginTime || inputData.ElapsedTime > endTime)
								{
									continue;
								}
							}

							float emitCount = inputData.EmitCount + delta;
							// Example: rate 0.01, delta 0.016 and EmitCount 0 give emitCount
							// 0.016. One spawn leaves 0.006, meaning that particle was born 0.006
							// s ago, so it is placed 0.006 * 62.5 = 0.375 of the way back toward
							// PrevPosition and then aged and moved by 0.006 s. The loop then stops
							// and 0.006 carries over.
							while (emitCount >= emissionRate && layer.ParticlesCount < particlesLimit)
							{
								emitCount -= emissionRate;

								InitParticle(random, layer, ref inputData, origin, transform, &particlesPtr[layer.ParticlesCount], emitCount * deltaReciprocal);
								NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particlesPtr[layer.ParticlesCount]);

								// Process lifetime.
								bool lifetimeIsLeft = ProcessLifeTime(&particlesPtr[layer.ParticlesCount], layer.KeyFrames, emitCount);
								// If the catch-up age already passed a keyframe, it moves through
								// keyframes with no extra time until one still has time left or
								// none remain.
								while (!lifetimeIsLeft && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particlesPtr[layer.ParticlesCount]))
									lifetimeIsLeft = ProcessLifeTime(&particlesPtr[layer.ParticlesCount], layer.KeyFrames, 0);
								// A particle that has already outlived its last keyframe is not
								// counted, so its slot is overwritten by the next spawn.
								if (lifetimeIsLeft)
								{
									// Add birth emitter data.
									ref EmitterContext data = ref birthLayer.AddEmitter();
									// PrevPosition is taken before the catch-up step and Position
									// after it, so the child context sees the motion of this
									// partial frame.
									data.PrevPosition = particlesPtr[layer.ParticlesCount].RenderPosition;

									// Process movement.
									StepParticle(layer.PhysicsEnvironment, context, &particlesPtr[layer.ParticlesCount], emitCount);

									data.Position = particlesPtr[layer.ParticlesCount].RenderPosition;
									data.Direction = particlesPtr[layer.ParticlesCount].Direction;
									data.Color.R = particlesPtr[layer.ParticlesCount].ColorR;
									data.Color.G = particlesPtr[layer.ParticlesCount].ColorG;
									data.Color.B = particlesPtr[layer.ParticlesCount].ColorB;
									data.Color.A = particlesPtr[layer.ParticlesCount].ColorA;
									data.Size.X = particlesPtr[layer.ParticlesCount].RenderSizeX;
									data.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
									// The child's accumulator starts below zero by the part of the
									// frame before this particle was born: in the example above,
									// 0.006 - 0.016 = -0.01.
									data.EmitCount = emitCount - delta;
									data.LifeTime = particlesPtr[layer.ParticlesCount].LifeTime;
									data.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability
										? 0f
										: float.MinValue;

									layer.ParticlesCount++;
								}
							}

							// Reached only when the particle limit stopped the loop. The backlog
							// is cut below one interval, so 0.035 at rate 0.01 becomes 0.005 and a
							// full layer does not burst later.
							if (emitCount >= emissionRate)
							{
								emitCount %= emissionRate;
							}

							inputData.EmitCount = emitCount;
						}
					}
				}

			}
		}

		#endregion

		#region Particle logic methods

		/// <summary>
		/// Ages the particle and reports whether it is still before its target keyframe, which
		/// NextKeyFrame has already set KeyFrameIndex to. With LifeTime 2 and a target
		/// StartTimePercent of 0.5, it returns true until ElapsedTime reaches 1.0 second.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			(*particle).ElapsedTime += timeInSeconds;
			return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
		}

		/// <summary>
		/// Scales gravity and wind by scale once per frame. MagneticPoint, MagneticForce and
		/// AirResistance are used unscaled in StepParticle.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(scale, environment.Gravity, out(*context).Gravity);
			Vector2D.Multiply(scale, environment.Wind, out(*context).Wind);
		}

		/// <summary>
		/// One explicit time step: colour, size and frame change linearly at the rates NextKeyFrame
		/// set. Then the accelerations update the velocity held in Direction before that velocity
		/// moves Position.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5488712* particle, float timeInSeconds)
		{
			(*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
			(*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
			(*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
			(*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
			(*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
			(*particle).RenderSizeX = (*particle).SizeX;
			(*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

			
			Vector2D accel = Vector2D.Zero;
			Vector2D ppos;


			// Radial and tangential acceleration use the unit vector from the emit point to the
			// particle. The tangential vector is that unit vector turned a quarter turn, (x, y) to
			// (y, -x). At the emit point both are skipped, because there is no direction to
			// normalize.
			if ((*particle).Position.X != 0f || (*particle).Position.Y != 0f)
			{
				Vector2D.Normalize(in (*particle).Position, out Vector2D normalized);
				Vector2D tvec = new Vector2D(normalized.Y, -normalized.X);
				normalized *= (*particle).RadialAccel;
				tvec *= (*particle).TangentialAccel;
				accel.X = normalized.X + tvec.X;
				accel.Y = normalized.Y + tvec.Y;
			}
			accel.X += (*context).Gravity.X;
			accel.Y += (*context).Gravity.Y;
			// The magnetic pull grows with the offset from the particle's absolute position to
			// MagneticPoint.
			ppos.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
			ppos.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;

			Vector2D.Add(in accel, in ppos, out accel);

			// Air resistance opposes the velocity in proportion to it. Wind is added below
			// straight to Position, not to the velocity, so air resistance never slows it.
			Vector2D airResistanceForce;
			airResistanceForce.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
			airResistanceForce.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(in accel, in airResistanceForce, out accel);

			(*particle).Direction.X += accel.X * timeInSeconds;
			(*particle).Direction.Y += accel.Y * timeInSeconds;
			(*particle).Position.X += (*particle).Direction.X * timeInSeconds;
			(*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

			(*particle).Position.X += (*context).Wind.X * timeInSeconds;
			(*particle).Position.Y += (*context).Wind.Y * timeInSeconds;

			(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

			// The blend weight grows with age: ElapsedTime 1, LifeTime 2 and BlendAlphaMultiplier
			// 0.5 give 0.25. RenderPosition is rebuilt from EmitPosition plus Position just above,
			// so the blend does not build up across steps and never feeds back into the physics.
			float ppercent = (*particle).ElapsedTime / (*particle).LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(in (*particle).RenderPosition, in physicsEnvironment.BlendPosition, ppercent, out (*particle).RenderPosition);

			
		}

		/// <summary>
		/// Moves the particle one keyframe forward and sets per-second rates that reach the next
		/// keyframe's values, plus variance, at that keyframe's start time. Returns false, changing
		/// nothing, when the particle is at its last keyframe and cannot loop.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle)
		{
			// At the last keyframe, Loopback restarts at keyframe 0 with elapsed time reset;
			// otherwise the particle is finished. A particle with no lifetime ends even with
			// Loopback.
			if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0f)
				{
					return false;
				}

				(*particle).KeyFrameIndex = 0;
				(*particle).ElapsedTime = 0f;
			}


			ref KeyFrame2 beginKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
			ParticlesFlags updateFlags = beginKeyFrame.UpdateFlags;
			(*particle).KeyFrameIndex++;
			
			ref KeyFrame2 endKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
			// reciprocal spreads each change over the time left before the target keyframe. Alpha
			// going from 1 to 0 with LifeTime 2, target start 0.5, ElapsedTime 0 and no variance
			// gives reciprocal 1, so DeltaColorA is -1 per second. The flags come from the
			// keyframe being left, and values it does not flag hold still.
			float reciprocal = 1f / (endKeyFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

			float rnd, endColorR, endColorG, endColorB, endColorA;

			if ((updateFlags & ParticlesFlags.ColorR) != 0)
			{
				rnd = 1f - random.NextFloat() * 2f; // Converting to [-1, 1]
				endColorR = endKeyFrame.Color.R;
				(*particle).DeltaColorR = (endColorR + endKeyFrame.ColorVariance.R * rnd - (*particle).ColorR) * reciprocal;
			}
			else
			{
				(*particle).DeltaColorR = 0f;
			}

			if ((updateFlags & ParticlesFlags.ColorG) != 0)
			{
				rnd = 1f - random.NextFloat() * 2f; // Converting to [-1, 1]
				endColorG = endKeyFrame.Color.G;
				(*particle).DeltaColorG = (endColorG + endKeyFrame.ColorVariance.G * rnd - (*particle).ColorG) * reciprocal;
			}
			else
			{
				(*particle).DeltaColorG = 0f;
			}

			if ((updateFlags & ParticlesFlags.ColorB) != 0)
			{
				rnd = 1f - random.NextFloat() * 2f; // Converting to [-1, 1]
				endColorB = endKeyFrame.Color.B;
				(*particle).DeltaColorB = (endColorB + endKeyFrame.ColorVariance.B * rnd - (*particle).ColorB) * reciprocal;
			}
			else
			{
				(*particle).DeltaColorB = 0f;
			}

			if ((updateFlags & ParticlesFlags.ColorA) != 0)
			{
				rnd = 1f - random.NextFloat() * 2f; // Converting to [-1, 1]
				endColorA = endKeyFrame.Color.A;
				(*particle).DeltaColorA = (endColorA + endKeyFrame.ColorVariance.A * rnd - (*particle).ColorA) * reciprocal;
			}
			else
			{
				(*particle).DeltaColorA = 0f;
			}

			if ((updateFlags & ParticlesFlags.SizeX) != 0)
			{
				rnd = 1f - random.NextFloat() * 2f; // Converting to [-1, 1]
				(*particle).DeltaSizeX = (endKeyFrame.Size.X + endKeyFrame.SizeVariance.X * rnd - (*particle).SizeX) * reciprocal;
			}
			else
			{
				(*particle).DeltaSizeX = 0f;
			}

			// This draw is made on both branches, unlike the colour and size draws, which happen
			// only for flagged values.
			rnd = 1f - random.NextFloat() * 2f; // Converting to [-1, 1]
			if ((updateFlags & ParticlesFlags.Frame) != 0)
			{
				(*particle).FrameSpeed = (endKeyFrame.Frame + endKeyFrame.FrameVariance * rnd - (*particle).Frame) * reciprocal;
			}
			else
			{
				(*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
			}
			return true;
		}

		#endregion
	}
}
