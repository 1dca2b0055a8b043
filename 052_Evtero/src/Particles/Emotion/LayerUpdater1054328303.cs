/*
 * Runs a per-layer particle simulation over a raw byte buffer that is read as an array of
 * Particle14139464 records. Each Update first ages and integrates existing particles, moving them
 * through their key frames and retiring dead ones by moving the last particle into the freed slot.
 * It then spawns pending initial bursts, and then spawns over time at a fixed interval. Each live
 * particle is mirrored by an emitter context in the birth layer at the same index, and each dead
 * one adds a context to the death layer carrying its position, velocity, color and size.
 * InitParticle sets starting values, NextKeyFrame sets per-second rates toward the next key frame,
 * ProcessLifeTime ages a particle and reports whether its segment is still running, and
 * StepParticle integrates forces and rates.
 */
namespace Evtero.Particles.Emotion
{
	using System;
	using System.Runtime.CompilerServices;
	using Evtero.Utils;
	
	/// <summary>
	/// 无颜色矩阵 颜色R G B A 大小X 旋转 速度 练度
	/// No color matrix Color R G B A Size X Rotate Speed Frame
	/// </summary>
	public class LayerUpdater1054328303 : LayerUpdater
	{
		/// <summary>
		/// Byte size of one particle record; Update walks layer.ParticlesData in steps of this size
		/// through a Particle14139464 pointer.
		/// </summary>
		public override unsafe int ParticleSize { get { return sizeof(Particle14139464); } }
		
		/// <summary>
		/// Fills a fresh particle slot from the emitter settings and the first key frame. delta
		/// places the spawn point between the emitter's current position (0) and its previous one
		/// (1). Update passes 0 for bursts and, for timed spawns, the time left over divided by the
		/// frame's duration. Per-second rates are not set here, so each caller follows this with
		/// NextKeyFrame.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
		{
			ref var emitter = ref layer.Emitter;
			// Lifetime example: LifeTime 2 and LifeTimeVariance 0.5 give a value between 1.5 and
			// 2.5.
			float rnd = 1.0f - random.NextFloat() * 2.0f; //(0, 2)-1 = (-1, 1)
			(*particle).LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * rnd);
			(*particle).KeyFrameIndex = 0;
			(*particle).ElapsedTime = 0.0f;
			// spacePosition keeps the two raw random values used for the position jitter below.
			// The color mask block reuses them, so the mask pixel sampled matches where the
			// particle landed in the PositionVariance box.
			var spacePosition = new Vector2D();
			
			// EmitPosition is Position moved toward PrevPosition by delta. For example, Position
			// (10,0), PrevPosition (0,0) and delta 0.3 give (7,0), which spreads particles spawned
			// within one frame along the emitter's path.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out var emitPositionDelta);
			Vector2D.Multiply(in emitPositionDelta, delta, out emitPositionDelta);
			Vector2D.Add(in emitterContext.Position, in emitPositionDelta, out (*particle).EmitPosition);
			
			// position starts as the emitter shape's local offset. Jitter and the emitter offset
			// relative to origin are added, and then transform maps it into Position, which is
			// relative to EmitPosition.
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out var position);
			
			spacePosition.X = (float)random.NextFloat();
			position.X += (spacePosition.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			position.X += emitter.EmitterPosition.X - origin.X;
			
			spacePosition.Y = (float)random.NextFloat();
			position.Y += (spacePosition.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			position.Y += emitter.EmitterPosition.Y - origin.Y;
			
			(*particle).Position.X = transform.A * position.X + transform.B * position.Y;
			(*particle).Position.Y = transform.C * position.X + transform.D * position.Y;
			
			(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
			
			// Direction runs from the point at minus DirectionOrigin through the untransformed
			// spawn offset, normalized so that its length comes from speed and transform.
			position.X += emitter.DirectionOrigin.X;
			position.Y += emitter.DirectionOrigin.Y;
			// A zero vector has no direction and is left as is, so such a particle gets no emitted
			// speed and moves only by inherited velocity and forces.
			if (position.X != 0.0f || position.Y != 0.0f)
			{
				Vector2D.Normalize(in position, out position);
			}
			(*particle).Direction.X = transform.A * position.X + transform.B * position.Y;
			(*particle).Direction.Y = transform.C * position.X + transform.D * position.Y;
			
			// Speed
			rnd = 1.0f - random.NextFloat() * 2.0f; //(0, 2)-1 = (-1, 1)
			float speed = emitter.Speed + (emitter.SpeedVariance * rnd);
			(*particle).Direction.X *= speed;
			(*particle).Direction.Y *= speed;
			
			// radialAccel
			rnd = 1.0f - random.NextFloat() * 2.0f; //(0, 2)-1 = (-1, 1)
			(*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rnd;
			
			// tangentialAccel
			rnd = 1.0f - random.NextFloat() * 2.0f; //(0, 2)-1 = (-1, 1)
			(*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rnd;
			
			// Velocity Inheritance
			(*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			(*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
			
			// Color Mask
			{
				// Mask coordinates scale the jitter values over the image's last index; for
				// example, 0.5 on a 64-wide image gives column (int)(0.5*63) = 31. ColorMaskImage
				// is read as row-major 32-bit pixels.
				int maskX = (int)(spacePosition.X * (emitter.ColorMaskImageSize.Width - 1));
				int maskY = (int)(spacePosition.Y * (emitter.ColorMaskImageSize.Height - 1));
				var maskColors = (uint*)(void*)(IntPtr)emitter.ColorMaskImage;
				maskColors += (maskX + maskY * emitter.ColorMaskImageSize.Width);
				// The pixel is read as packed ARGB. Its channels are scaled from 0..255 to 0..1
				// and stored on the particle, so NextKeyFrame scales every later key frame color
				// by the same pixel.
				var maskColor = new Color { Argb = *maskColors };
				// Each channel below is the key frame color times the mask, blended with the
				// parent emitter's color by ColorInheritance, with variance then added unscaled.
				// For example, R 1.0, mask 0.5, inheritance 0.25 and parent 0.2 give 0.5*0.75 +
				// 0.2*0.25 = 0.425 before variance. Size uses the same blend with SizeInheritance
				// and no mask.
				var colorMask = new ColorF {
					R = maskColor.R * (1.0f / 255.0f),
					G = maskColor.G * (1.0f / 255.0f),
					B = maskColor.B * (1.0f / 255.0f),
					A = maskColor.A * (1.0f / 255.0f)
				};
				
				// Color R
				rnd = 1.0f - random.NextFloat() * 2.0f; // (0, 2)-1 = (-1, 1)
				(*particle).ColorR = layer.KeyFrames[0].Color.R;
				(*particle).ColorMaskR = colorMask.R;
				(*particle).ColorR *= colorMask.R;
				(*particle).ColorR = (*particle).ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
				(*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * rnd;
				
				// Color G
				rnd = 1.0f - random.NextFloat() * 2.0f; // (0, 2)-1 = (-1, 1)
				(*particle).ColorG = layer.KeyFrames[0].Color.G;
				(*particle).ColorMaskG = colorMask.G;
				(*particle).ColorG *= colorMask.G;
				(*particle).ColorG = (*particle).ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
				(*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * rnd;
				
				// Color B
				rnd = 1.0f - random.NextFloat() * 2.0f; // (0, 2)-1 = (-1, 1)
				(*particle).ColorB = layer.KeyFrames[0].Color.B;
				(*particle).ColorMaskB = colorMask.B;
				(*particle).ColorB *= colorMask.B;
				(*particle).ColorB = (*particle).ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
				(*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * rnd;
				
				// Color A
				rnd = 1.0f - random.NextFloat() * 2.0f; // (0, 2)-1 = (-1, 1)
				(*particle).ColorA = layer.KeyFrames[0].Color.A;
				(*particle).ColorMaskA = colorMask.A;
				(*particle).ColorA *= colorMask.A;
				(*particle).ColorA = (*particle).ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
				(*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * rnd;
				
				// Size
				rnd = 1.0f - random.NextFloat() * 2.0f; // (0, 2)-1 = (-1, 1)
				(*particle).SizeX = layer.KeyFrames[0].Size.X;
				(*particle).SizeX = (*particle).SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
				(*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * rnd;
				(*particle).RenderSizeX = (*particle).SizeX;
				
				// Rotate
				rnd = 1.0f - random.NextFloat() * 2.0f; // (0, 2)-1 = (-1, 1)
				(*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * rnd;
				
				// Frame
				rnd = 1.0f - random.NextFloat() * 2.0f; // (0, 2)-1 = (-1, 1)
				(*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rnd;
				
				// FrameSpeed
				rnd = 1.0f - random.NextFloat() * 2.0f; // (0, 2)-1 = (-1, 1)
				(*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
			}
		}
		
		/// <summary>
		/// Advances the layer by frameTime times 0.001 (16 becomes 0.016) in three passes: simulate
		/// existing particles, spawn pending initial bursts, then spawn over time. The birth
		/// layer's emitter contexts are indexed by particle slot. Each particle that is added is
		/// paired with one birthLayer.AddEmitter call, and each removal with RemoveEmitter.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			float timeDelta = frameTime * 0.001f;
			// Converts a spawn's leftover time into a fraction of this frame for InitParticle's
			// delta.
			float frameTimeReciprocal = 1.0f / timeDelta;
			layer.ElapsedTime += timeDelta;
			fixed(byte* particles = layer.ParticlesData)
			{
				// Slots below ParticlesCount are live. Slots from ParticlesCount upward are free
				// and are written in place by the spawn passes.
				var parts = (Particle14139464*)particles;
				var birthLayer = layer.BirthLayer;
				var deathLayer = layer.DeathLayer;
				// Scaled gravity and wind are computed once per Update into this stack context and
				// shared by every StepParticle call below.
				var physicsContext = stackalloc PhysicsEnvironmentContext[1];
				physicsContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);
				
				// Process Particles
				for(int particle = 0; particle < layer.ParticlesCount; ++particle)
				{
					// Update Particle Position
					if(ProcessLifeTime(parts + particle, layer.KeyFrames, timeDelta))
					{
						// ProcessLifeTime has already added timeDelta to the particle's age. A
						// true result means the particle is still inside its current key frame
						// segment.
						StepParticle(layer.PhysicsEnvironment, physicsContext, (parts + particle), timeDelta);
					}
					else // End Of Life
					{
						// The segment has ended. The particle either starts its next segment or,
						// when NextKeyFrame reports no more frames, is retired.
						if(!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, (parts + particle)))
						{
							// Dead
							birthLayer.RemoveEmitter(particle);
							// The dying particle becomes a death-layer emitter at its final render
							// position, velocity, color and size, set to spawn the death layer's
							// initial burst. PrevPosition equals Position, so its spawns are not
							// spread along a path.
							ref var emitterContext = ref deathLayer.AddEmitter();
							emitterContext.Position = parts[particle].RenderPosition;
							emitterContext.PrevPosition = emitterContext.Position;
							emitterContext.Direction = parts[particle].Direction;
							emitterContext.Color.R = parts[particle].ColorR;
							emitterContext.Color.G = parts[particle].ColorG;
							emitterContext.Color.B = parts[particle].ColorB;
							emitterContext.Color.A = parts[particle].ColorA;
							emitterContext.Size.X = parts[particle].RenderSizeX;
							emitterContext.EmitParticleCount = (int)deathLayer.EmitterEnvironment.InitialParticleCount;
							emitterContext.EmitCount = 0.0f;
							emitterContext.LifeTime = parts[particle].LifeTime;
							// Rolls once whether this emitter also emits over time. A failed roll
							// stores float.MinValue, which stays negative however much time is
							// added. The initial burst pass does not check ElapsedTime.
							emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
							--layer.ParticlesCount;
							// Swap-remove: the last particle moves into this slot and, because of
							// the index decrement below, is processed next.
							parts[particle] = parts[layer.ParticlesCount];
						}
						else
						{
							// Undoes this frame's aging, because the retry below calls
							// ProcessLifeTime again and re-adds timeDelta against the new segment.
							parts[particle].ElapsedTime -= timeDelta;
						}
						// Re-runs the same slot. After a key frame advance, the particle is
						// checked against its new segment, which may also have ended; after a
						// death, the moved-in particle has not been updated yet.
						--particle;
						continue;
					}
					
					// Update Emitter Position
					ref var emitterContext1 = ref birthLayer.EmitterContexts[particle];
					// The previous position is saved before it is overwritten, so child layers can
					// interpolate spawn points across this frame's movement.
					emitterContext1.PrevPosition = emitterContext1.Position;
					emitterContext1.Position = parts[particle].RenderPosition;
					emitterContext1.Direction = parts[particle].Direction;
					emitterContext1.Color.R = parts[particle].ColorR;
					emitterContext1.Color.G = parts[particle].ColorG;
					emitterContext1.Color.B = parts[particle].ColorB;
					emitterContext1.Color.A = parts[particle].ColorA;
					emitterContext1.Size.X = parts[particle].RenderSizeX;
				}
				
				// Process Initial Emit
				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
				var emitterContexts = layer.EmitterContexts;
				// The limit is clamped to Capacity, so both spawn passes stop at the buffer's slot
				// count.
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if(particleLimit > layer.Capacity)
				{
					particleLimit = layer.Capacity;
				}
				// Initial burst: each context emits its EmitParticleCount particles with delta 0
				// and counts down, so they are emitted once. If the limit is reached, the rest
				// stay pending for a later Update.
				for(int emit = 0; emit < layer.EmittersCount; ++emit)
				{
					ref var emitterContext = ref emitterContexts[emit];
					while(0 < emitterContext.EmitParticleCount && layer.ParticlesCount < particleLimit)
					{
						InitParticle(random, layer, ref emitterContext, origin, transform, parts + layer.ParticlesCount, 0.0f);
						// Sets the rates toward the next key frame for the new particle before it
						// is counted.
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames, (parts + layer.ParticlesCount));
						
						ref var emitterContext1 = ref birthLayer.AddEmitter();
						emitterContext1.Position = parts[layer.ParticlesCount].RenderPosition;
						emitterContext1.PrevPosition = emitterContext1.Position;
						emitterContext1.Direction = parts[layer.ParticlesCount].Direction;
						emitterContext1.Color.R = parts[layer.ParticlesCount].ColorR;
						emitterContext1.Color.G = parts[layer.ParticlesCount].ColorG;
						emitterContext1.Color.B = parts[layer.ParticlesCount].ColorB;
						emitterContext1.Color.A = parts[layer.ParticlesCount].ColorA;
						emitterContext1.Size.X = parts[layer.ParticlesCount].RenderSizeX;
						emitterContext1.EmitParticleCount = (int)birthLayer.EmitterEnvironment.InitialParticleCount;
						emitterContext1.EmitCount = 0.0f;
						emitterContext1.LifeTime = parts[layer.ParticlesCount].LifeTime;
						
						emitterContext1.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
						
						++layer.ParticlesCount;
						--emitterContext.EmitParticleCount;
					}
				}
				
				// Process Emit
				ref var environment = ref layer.EmitterEnvironment;
				// EmissionRate acts as an interval: one particle per emitRate of accumulated time.
				// A value of zero or below turns off timed emission.
				float emitRate = environment.EmissionRate;
				if(0.0f < emitRate)
				{
					for(int emit = 0; emit < layer.EmittersCount; ++emit)
					{
						ref var emitterContext = ref emitterContexts[emit];
						// Update elapsed time
						float elapsedTime = emitterContext.ElapsedTime += timeDelta;
						// A context that failed its probability roll never emits over time.
						if(elapsedTime < 0) continue;
						
						// Emitter Envelope
						if(environment.Duration == -1.0f || elapsedTime <= environment.Duration)
						{
							// The window check is skipped for the defaults 0 and 1. Otherwise, for
							// example, LifeTime 2 with start 0.25 and end 0.5 emits only while the
							// context's ElapsedTime is between 0.5 and 1.0. Time outside the
							// window is not added to EmitCount.
							if(environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
							{
								// EMITTER Emit time check
								float startTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
								float endTime = environment.EndEmitTimePercent * emitterContext.LifeTime;
								if(emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
								{
									continue;
								}
							}
							
							// Worked example: emitRate 0.05, EmitCount 0.02 and timeDelta 0.1 give
							// 0.12. The loop spawns at leftovers 0.07 and 0.02, aging those
							// particles by those amounts and placing them at delta 0.7 and 0.2
							// along the emitter's path, and 0.02 is carried over.
							float emitTime = emitterContext.EmitCount + timeDelta;
							while(emitTime >= emitRate && layer.ParticlesCount < particleLimit)
							{
								// Stepping
								emitTime -= emitRate;
								
								// Init
								InitParticle(random, layer, ref emitterContext, origin, transform, parts + layer.ParticlesCount, emitTime * frameTimeReciprocal);
								NextKeyFrame(random, layer.Emitter, layer.KeyFrames, (parts + layer.ParticlesCount));
								
								// Process Life Time
								bool kept = ProcessLifeTime(parts + layer.ParticlesCount, layer.KeyFrames, emitTime);
								// A particle whose age already passes its first segment is moved
								// through later key frames. If it runs out of frames it is not
								// kept, ParticlesCount does not grow, and the next spawn reuses
								// the slot.
								while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, (parts + layer.ParticlesCount)))
									kept = ProcessLifeTime(parts + layer.ParticlesCount, layer.KeyFrames, 0);
								if(kept)
								{
									// Update Emitter Position
									ref var emitterContext1 = ref birthLayer.AddEmitter();
									// PrevPosition is taken before the particle's catch-up step
									// and Position after it, so the child emitter covers the
									// movement made within this frame.
									emitterContext1.PrevPosition = parts[layer.ParticlesCount].RenderPosition;
									// Integrates the particle over its age, emitTime, so it
									// matches particles spawned in earlier frames.
									StepParticle(layer.PhysicsEnvironment, physicsContext, parts + layer.ParticlesCount, emitTime);
									emitterContext1.Position = parts[layer.ParticlesCount].RenderPosition;
									emitterContext1.Direction = parts[layer.ParticlesCount].Direction;
									emitterContext1.Color.R = parts[layer.ParticlesCount].ColorR;
									emitterContext1.Color.G = parts[layer.ParticlesCount].ColorG;
									emitterContext1.Color.B = parts[layer.ParticlesCount].ColorB;
									emitterContext1.Color.A = parts[layer.ParticlesCount].ColorA;
									emitterContext1.Size.X = parts[layer.ParticlesCount].RenderSizeX;
									emitterContext1.EmitParticleCount = (int)birthLayer.EmitterEnvironment.InitialParticleCount;
									// Stores the particle's age minus timeDelta, a value of zero
									// or below, so adding one frame's timeDelta gives back the
									// particle's age.
									emitterContext1.EmitCount = emitTime - timeDelta;
									emitterContext1.LifeTime = parts[layer.ParticlesCount].LifeTime;
									
									emitterContext1.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
									
									++layer.ParticlesCount;
								}
							}
							// When the limit stopped the loop, leftover time is reduced modulo the
							// interval, so the backlog is dropped rather than spawned later in a
							// burst; for example, 0.12 with interval 0.05 keeps 0.02.
							if(emitTime >= emitRate)
							{
								emitTime %= emitRate;
							}
							emitterContext.EmitCount = emitTime;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Adds timeInSeconds to the particle's age, which runs across all key frames of one cycle.
		/// Returns true while the age is still before the start time of the key frame at
		/// KeyFrameIndex, the one NextKeyFrame is heading toward. For example, LifeTime 2 and
		/// StartTimePercent 0.5 stay true until the age reaches 1. Passing 0 only rechecks.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			(*particle).ElapsedTime += timeInSeconds;
			bool result = (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
			return result;
		}
		
		/// <summary>
		/// Multiplies gravity and wind by scale into context and leaves environment unchanged.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}
		
		/// <summary>
		/// Integrates one particle by timeInSeconds with explicit Euler steps. Attributes advance
		/// by the rates NextKeyFrame set, forces update Direction (used as velocity), and Direction
		/// then moves Position, the offset from EmitPosition. ElapsedTime is not touched here;
		/// callers age particles through ProcessLifeTime.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds)
		{
			// Color
			(*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
			(*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
			(*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
			(*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
			
			// Size
			(*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
			(*particle).RenderSizeX = (*particle).SizeX;
			
			// Rotate
			(*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;
			
			// KeyFrame
			(*particle).Frame += timeInSeconds * (*particle).FrameSpeed;
			
			Vector2D radialAcceleration = Vector2D.Zero;
			// Radial and tangential accelerations act along and at right angles to the offset from
			// EmitPosition. At zero offset there is no direction, so both are skipped for that
			// step.
			if((*particle).Position.X != 0.0f || (*particle).Position.Y != 0.0f)
			{
				// Particle Acceleration(not a physic's acceleration)
				Vector2D.Normalize(in (*particle).Position, out var normalParticlePos);
				// Vector2(normalParticlePos y, -normaoParticlePos.x)
				Vector2D tangentialAcceleration = new Vector2D(normalParticlePos.Y, -normalParticlePos.X);
				// radialAcceleration * radialAccel
				radialAcceleration.X = normalParticlePos.X * (*particle).RadialAccel;
				radialAcceleration.Y = normalParticlePos.Y * (*particle).RadialAccel;
				// tangentialAcceleration * tangentialAccel
				tangentialAcceleration.X *= (*particle).TangentialAccel;
				tangentialAcceleration.Y *= (*particle).TangentialAccel;
				// radialAcceleration * radialAccel + tangentialAcceleration * tangentialAccel
				radialAcceleration.X += tangentialAcceleration.X;
				radialAcceleration.Y += tangentialAcceleration.Y;
			}
			// Gravity
			radialAcceleration.X += (*context).Gravity.X;
			radialAcceleration.Y += (*context).Gravity.Y;
			
			// Magnetic Force
			Vector2D.Subtract(physicsEnvironment.MagneticPoint, (*particle).EmitPosition, out var direction);
			// Together with the line before, this gives MagneticPoint minus the particle's
			// unblended world position, scaled by MagneticForce: a pull that grows with distance.
			Vector2D.Subtract(direction, (*particle).Position, out direction);
			Vector2D.Multiply(direction, physicsEnvironment.MagneticForce, out direction);
			
			Vector2D.Add(radialAcceleration, direction, out radialAcceleration);
			
			// Air Resistance
			Vector2D.Multiply(in (*particle).Direction, -1.0f, out var airResistance);
			
			// Drag is opposite to velocity and proportional to it; for example, AirResistance 0.5
			// on velocity (4,0) gives (-2,0).
			Vector2D.Multiply(airResistance, physicsEnvironment.AirResistance, out airResistance);
			// Velocity is updated before Position, so this step moves with the new velocity. Wind
			// is added to Position directly, so it shifts the particle without building up speed.
			Vector2D airForce;
			Vector2D.Add(radialAcceleration, airResistance, out airForce);
			
			// Air Force
			(*particle).Direction.X += airForce.X * timeInSeconds;
			(*particle).Direction.Y += airForce.Y * timeInSeconds;
			
			// Move
			(*particle).Position.X += (*particle).Direction.X * timeInSeconds;
			(*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
			
			// Wind
			(*particle).Position.X += (*context).Wind.X * timeInSeconds;
			(*particle).Position.Y += (*context).Wind.Y * timeInSeconds;
			
			(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
			// The blend factor is the fraction of life elapsed times BlendAlphaMultiplier. Only
			// RenderPosition is blended toward BlendPosition, and it is rebuilt from Position
			// every step, so the pull neither accumulates nor feeds back into the physics.
			float blendAlpha = (*particle).ElapsedTime / (*particle).LifeTime;
			blendAlpha *= physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix((*particle).RenderPosition, physicsEnvironment.BlendPosition, blendAlpha, out (*particle).RenderPosition);
		}
		
		/// <summary>
		/// Moves the particle into its next key frame segment. Each flagged attribute gets a
		/// per-second rate that reaches the next key frame's value, with fresh variance, at that
		/// key frame's start time; unflagged attributes get rate 0 and hold. Flags come from the
		/// key frame being left. Returns false when the particle has no further segment.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle)
		{
			// At or past the last key frame: looping resets the particle to the start, otherwise
			// it ends the particle's life. A particle with no lifetime ends even with Loopback.
			if((*particle).KeyFrameIndex >= keyframes.Length - 1)
			{
				if(!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0.0f)
				{
					return false;
				}
				(*particle).KeyFrameIndex = 0;
				(*particle).ElapsedTime = 0.0f;
			}
			
			// After a loop reset, KeyFrameIndex and age are zero, so the segment below runs from
			// key frame 0 toward 1.
			var currentKeyFrame = keyframes[(*particle).KeyFrameIndex];
			var flags = currentKeyFrame.UpdateFlags;
			++(*particle).KeyFrameIndex;
			
			var nextKeyFrame = keyframes[(*particle).KeyFrameIndex];
			// Reciprocal of the time left until the next key frame starts. For example, LifeTime
			// 2, StartTimePercent 0.5 and age 0.5 give 1/0.5 = 2, so ColorR 0.2 heading to 0.8
			// gets rate (0.8 - 0.2) * 2 = 1.2.
			float reciprocal = 1.0f / (nextKeyFrame.StartTimePercent * (float)(*particle).LifeTime - (float)(*particle).ElapsedTime);
			
			float rnd;
			if((flags & ParticlesFlags.ColorR) != 0)
			{
				rnd = 1.0f - random.NextFloat() * 2.0f; // (0, 2)-1 = (-1, 1)
				// Targets are scaled by the particle's mask channel, so the mask tint carries
				// through all key frames; variance is added afterward, unscaled.
				float nextKeyFrameColorR = nextKeyFrame.Color.R * (*particle).ColorMaskR;
				(*particle).DeltaColorR = (nextKeyFrameColorR + nextKeyFrame.ColorVariance.R * rnd - (*particle).ColorR) * reciprocal;
			}
			else
			{
				(*particle).DeltaColorR = 0.0f;
			}
			
			if((flags & ParticlesFlags.ColorG) != 0)
			{
				rnd = 1.0f - random.NextFloat() * 2.0f; // (0, 2)-1 = (-1, 1)
				float nextKeyFrameColorG = nextKeyFrame.Color.G * (*particle).ColorMaskG;
				(*particle).DeltaColorG = (nextKeyFrameColorG + nextKeyFrame.ColorVariance.G * rnd - (*particle).ColorG) * reciprocal;
			}
			else
			{
				(*particle).DeltaColorG = 0.0f;
			}
			
			if((flags & ParticlesFlags.ColorB) != 0)
			{
				rnd = 1.0f - random.NextFloat() * 2.0f; // (0, 2)-1 = (-1, 1)
				float nextKeyFrameColorB = nextKeyFrame.Color.B * (*particle).ColorMaskB;
				(*particle).DeltaColorB = (nextKeyFrameColorB + nextKeyFrame.ColorVariance.B * rnd - (*particle).ColorB) * reciprocal;
			}
			else
			{
				(*particle).DeltaColorB = 0.0f;
			}
			
			if((flags & ParticlesFlags.ColorA) != 0)
			{
				rnd = 1.0f - random.NextFloat() * 2.0f; // (0, 2)-1 = (-1, 1)
				float nextKeyFrameColorA = nextKeyFrame.Color.A * (*particle).ColorMaskA;
				(*particle).DeltaColorA = (nextKeyFrameColorA + nextKeyFrame.ColorVariance.A * rnd - (*particle).ColorA) * reciprocal;
			}
			else
			{
				(*particle).DeltaColorA = 0.0f;
			}
			
			if((flags & ParticlesFlags.SizeX) != 0)
			{
				rnd = 1.0f - random.NextFloat() * 2.0f; // (0, 2)-1 = (-1, 1)
				(*particle).DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * rnd - (*particle).SizeX) * reciprocal;
			}
			else
			{
				(*particle).DeltaSizeX = 0.0f;
			}
			
			if((flags & ParticlesFlags.Rotate) != 0)
			{
				rnd = 1.0f - random.NextFloat() * 2.0f; // (0, 2)-1 = (-1, 1)
				(*particle).DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * rnd - (*particle).Rotate) * reciprocal;
			}
			else
			{
				(*particle).DeltaRotate = 0.0f;
			}
			
			// This draw happens whether or not the Frame flag is set, unlike the draws above,
			// which happen only when their flag is set.
			rnd = 1.0f - random.NextFloat() * 2.0f; // (0, 2)-1 = (-1, 1)
			// With Frame flagged, FrameSpeed is set to reach the target frame at the next key
			// frame. Otherwise a new speed is drawn from the emitter, replacing the one
			// InitParticle set.
			if((flags & ParticlesFlags.Frame) != 0)
			{
				(*particle).FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * rnd - (*particle).Frame) * reciprocal;
			}
			else
			{
				(*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
			}
			return true;
		}
	}
}
