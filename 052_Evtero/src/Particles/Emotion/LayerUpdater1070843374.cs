/*
 * Advances one particle layer by a frame: it ages and moves live particles, turns dead ones into
 * emitters on the death layer, then spawns new particles from the layer's emitter contexts.
 * Particles are packed structs in the layer's byte buffer, reached through a pinned pointer.
 * Update drives the work. ProcessLifeTime ages a particle against its target keyframe,
 * StepParticle applies interpolation and physics, and NextKeyFrame sets per-second deltas toward
 * the next keyframe or reports death. Every spawn calls InitParticle and then NextKeyFrame, and
 * all random draws come from one XorshiftRandom in a fixed order, so reordering calls changes the
 * drawn values.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1070843374 : LayerUpdater
	{
		/// <summary>
		/// Byte stride of one particle in layer.ParticlesData; Update reads that buffer as an array
		/// of this struct, so the two must agree.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle13877320);
		
		/// <summary>
		/// Sets a new particle's start state. The delta argument places the emit point between the
		/// emitter's current and previous positions: 0 gives Position and 1 gives PrevPosition.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
		{
			Vector2D randomPosition, position;
			ref Emitter e = ref layer.Emitter;
			// 1 - 2r turns each draw into a signed factor on a variance; a draw of 0.25 gives 0.5,
			// so the lifetime gets half its variance added.
			float frandom = 1f - random.NextFloat() * 2f;
			particle->LifeTime = e.LifeTime + e.LifeTimeVariance * frandom;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0f;
			
			Vector2D localPosition;
			// Example: Position (10,0), PrevPosition (0,0), delta 0.25 gives an offset of (-2.5,0)
			// and an EmitPosition of (7.5,0).
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out localPosition);
			Vector2D.Multiply(in localPosition, delta, out localPosition);
			Vector2D.Add(in emitterContext.Position, in localPosition, out particle->EmitPosition);
			
			// The raw jitter draws stay in randomPosition because they also pick the color mask
			// pixel further down, which ties the tint to the spawn offset.
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
			randomPosition.X = random.NextFloat();
			position.X += (randomPosition.X * 2f - 1f) * e.PositionVariance.X;
			position.X += e.EmitterPosition.X - origin.X;
			randomPosition.Y = random.NextFloat();
			position.Y += (randomPosition.Y * 2f - 1f) * e.PositionVariance.Y;
			position.Y += e.EmitterPosition.Y - origin.Y;
			
			// Only the 2x2 part of the transform is applied. Position is kept relative to
			// EmitPosition, and RenderPosition is their sum.
			particle->Position.X = position.X * transform.A + position.Y * transform.B;
			particle->Position.Y = position.X * transform.C + position.Y * transform.D;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			
			position.X += e.DirectionOrigin.X;
			position.Y += e.DirectionOrigin.Y;
			// A zero offset is not normalized, which avoids dividing by zero; the particle then
			// has no base velocity and moves only by inherited speed and forces.
			if (position.X != 0f || position.Y != 0f)
			{
				Vector2D.Normalize(in position, out position);
			}
			particle->Direction.X = position.X * transform.A + position.Y * transform.B;
			particle->Direction.Y = position.X * transform.C + position.Y * transform.D;
			frandom = 1f - random.NextFloat() * 2f;
			// This scalar is the start speed; it scales the unit direction set just above.
			float direction = e.Speed + e.SpeedVariance * frandom;
			particle->Direction.X *= direction;
			particle->Direction.Y *= direction;
			frandom = 1f - random.NextFloat() * 2f;
			particle->RadialAccel = e.RadialAccel + e.RadialAccelVariance * frandom;
			frandom = 1f - random.NextFloat() * 2f;
			particle->TangentialAccel = e.TangentialAccel + e.TangentialAccelVariance * frandom;
			// Adds a share of the emitter context's own velocity after the speed scaling, so
			// SpeedInheritance is not affected by the speed variance.
			particle->Direction.X += emitterContext.Direction.X * e.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * e.SpeedInheritance;
			
			// The jitter draw is scaled to a pixel index; with a width of 64 a draw of 0.5 gives
			// column 31. The mask is read as row-major 32-bit ARGB.
			int mapX = (int)(randomPosition.X * (e.ColorMaskImageSize.Width - 1));
			int mapY = (int)(randomPosition.Y * (e.ColorMaskImageSize.Height - 1));
			uint* colorMaskPointer = (uint*)e.ColorMaskImage;
			colorMaskPointer += mapX + mapY * e.ColorMaskImageSize.Width;
			var colorMask = new Color{ Argb = *colorMaskPointer };
			var colorMaskF = new ColorF { 
				R = colorMask.R / 255f,
				G = colorMask.G / 255f,
				B = colorMask.B / 255f,
				A = colorMask.A / 255f
			};
			
			frandom = 1f - random.NextFloat() * 2f;
			// Each channel is keyframe 0's color times the mask, then blended with the context
			// color by ColorInheritance, then varied. Example: color 1, mask 0.5, inheritance
			// 0.25, context 0.8 gives 0.375 + 0.2 = 0.575. The mask is stored so NextKeyFrame can
			// tint later targets the same way.
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorMaskR = colorMaskF.R;
			particle->ColorR *= colorMaskF.R;
			particle->ColorR = particle->ColorR * (1f - e.ColorInheritance) + emitterContext.Color.R * e.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * frandom;
			
			frandom = 1f - random.NextFloat() * 2f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorMaskG = colorMaskF.G;
			particle->ColorG *= colorMaskF.G;
			particle->ColorG = particle->ColorG * (1f - e.ColorInheritance) + emitterContext.Color.G * e.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * frandom;
			
			frandom = 1f - random.NextFloat() * 2f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorMaskB = colorMaskF.B;
			particle->ColorB *= colorMaskF.B;
			particle->ColorB = particle->ColorB * (1f - e.ColorInheritance) + emitterContext.Color.B * e.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * frandom;
			
			frandom = 1f - random.NextFloat() * 2f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorMaskA = colorMaskF.A;
			particle->ColorA *= colorMaskF.A;
			particle->ColorA = particle->ColorA * (1f - e.ColorInheritance) + emitterContext.Color.A * e.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * frandom;
			
			frandom = 1f - random.NextFloat() * 2f;
			// Size follows the color pattern without a mask. RenderSizeX starts equal to it, and
			// StepParticle later adds turbulence on top.
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1f - e.SizeInheritance) + emitterContext.Size.X * e.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * frandom;
			particle->RenderSizeX = particle->SizeX;
			
			frandom = 1f - random.NextFloat() * 2f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * frandom;
			
			frandom = 1f - random.NextFloat() * 2f;
			particle->FrameSpeed = e.FrameSpeed + e.FrameSpeedVariance * frandom;
		}
		
		/// <summary>
		/// frameTime is in milliseconds and is turned into seconds. There are three phases: update
		/// or retire live particles, emit pending bursts, then emit over time at EmissionRate.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			float timeInSeconds = frameTime * 0.001f;
			float rcpTimeInSeconds = 1f / timeInSeconds;
			layer.ElapsedTime += timeInSeconds;
			// Pinning keeps the buffer in place while raw particle pointers are in use.
			fixed (byte* particlesPtr = layer.ParticlesData)
			{
				Particle13877320* particles = (Particle13877320*)particlesPtr;
				Layer deathLayer = layer.DeathLayer;
				// One context per call holds gravity and wind scaled by this frame's scale, plus
				// the layer time that drives turbulence evolution.
				PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
				physicsContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(in layer.PhysicsEnvironment, scale, physicsContext);
				
				for (int i = 0; i < layer.ParticlesCount; ++i)
				{
					// True means the particle is still before its target keyframe, so only physics
					// runs. Otherwise it either advances a keyframe or dies, and the slot is
					// re-examined.
					if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
					{
						StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[i], timeInSeconds);
					}
					else
					{
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
						{
							// The dead particle becomes an emitter on the death layer that
							// inherits its render position, velocity, color, size and lifetime.
							// PrevPosition equals Position, so that emitter's spawns are not
							// spread along a path.
							ref EmitterContext childEmitterContext = ref deathLayer.AddEmitter();
							childEmitterContext.Position = particles[i].RenderPosition;
							childEmitterContext.PrevPosition = childEmitterContext.Position;
							childEmitterContext.Direction = particles[i].Direction;
							childEmitterContext.Color.R = particles[i].ColorR;
							childEmitterContext.Color.G = particles[i].ColorG;
							childEmitterContext.Color.B = particles[i].ColorB;
							childEmitterContext.Color.A = particles[i].ColorA;
							childEmitterContext.Size.X = particles[i].RenderSizeX;
							// The initial burst is emitted by the burst phase even when the
							// probability roll below fails, because that phase does not check
							// ElapsedTime.
							childEmitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
							childEmitterContext.EmitCount = 0f;
							childEmitterContext.LifeTime = particles[i].LifeTime;
							childEmitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
							
							// Swap-remove: the last particle moves into slot i, so particle order
							// is not kept.
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// Removes the age ProcessLifeTime just added, because the retry
							// through --i adds it again. After a loop back it reaches minus the
							// frame time and returns to zero.
							particles[i].ElapsedTime -= timeInSeconds;
						}
						// Processes slot i again, either with the particle moved in from the end
						// or with the same particle on its new keyframe.
						--i;
					}
				}
				
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				var emitterContexts = layer.EmitterContexts;
				
				// The limit is clamped to Capacity, so writes at particles[ParticlesCount] never
				// go past that count.
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (particleLimit > layer.Capacity) particleLimit = layer.Capacity;
				
				// Burst phase: each context emits its pending EmitParticleCount with delta 0 until
				// the limit is hit. Any remainder carries to later frames, and these particles are
				// not aged this frame.
				for (int i = 0; i < layer.EmittersCount; ++i)
				{
					ref EmitterContext emitterContext = ref emitterContexts[i];
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0f);
						NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
						layer.ParticlesCount++;
						--emitterContext.EmitParticleCount;
					}
				}
				
				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				// EmissionRate acts as seconds per particle. Example: rate 0.01, a carry of 0.004
				// and a 0.025 s frame give 0.029, which spawns particles aged 0.019 and 0.009 and
				// carries 0.009.
				float emissionRate = emitterEnvironment.EmissionRate;
				
				if (emissionRate > 0f)
				{
					for (int i = 0; i < layer.EmittersCount; ++i)
					{
						ref EmitterContext emitterContext = ref emitterContexts[i];
						float emitterElapsedTime = emitterContext.ElapsedTime += timeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (emitterElapsedTime < 0) continue;
						
						// A Duration of -1 means the context emits for its whole life.
						if (emitterEnvironment.Duration == -1f || emitterElapsedTime <= emitterEnvironment.Duration)
						{
							float emitCount;
							
							// The emit window is a share of the context's LifeTime. Skipping it by
							// continue leaves EmitCount unchanged, so time outside the window does
							// not build up.
							if (emitterEnvironment.StartEmitTimePercent != 0f || 
								emitterEnvironment.EndEmitTimePercent != 1f)
							{
								float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
								float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
								if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime) continue;
							}
							
							emitCount = emitterContext.EmitCount + timeInSeconds;
							
							while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
							{
								emitCount -= emissionRate;
								// Leftover time over frame time is the spawn's place in the frame,
								// so particles emitted earlier sit nearer PrevPosition.
								InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * rcpTimeInSeconds);
								NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
								
								// The new particle is aged by the leftover time to match its spawn
								// moment. If that time passes a keyframe, the particle moves on to
								// its next keyframe as a live particle does, and it is not counted
								// only when NextKeyFrame ends it.
								bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
								while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
									kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
								if (kept)
								{
									// Steps the new particle by its leftover time so its position
									// matches a particle born earlier in the frame.
									StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCount);
									layer.ParticlesCount++;
								}
							}
							
							// When the limit stops emission, whole periods are dropped so the
							// backlog does not burst out in a later frame.
							if (emitCount >= emissionRate) emitCount %= emissionRate;
							emitterContext.EmitCount = emitCount;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Ages the particle and returns true while it is before the start of the keyframe at
		/// KeyFrameIndex. Example: LifeTime 2 and StartTimePercent 0.5 put the boundary at 1 s.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}
		
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
			Vector2D.Multiply(scale, environment.Wind, out context->Wind);
		}
		
		/// <summary>
		/// Applies per-second deltas, then accumulates forces into a velocity change. Velocity is
		/// updated before position, so position moves with the new velocity.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle13877320* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Frame += timeInSeconds * particle->FrameSpeed;
			
			Vector2D adjust = Vector2D.Zero;
			// Radial and tangential acceleration need a direction from the emit point, so a
			// particle exactly on it gets neither.
			if (particle->Position.X != 0f || particle->Position.Y != 0f)
			{
				Vector2D.Normalize(in particle->Position, out var normal);
				Vector2D t = new Vector2D(normal.Y, -normal.X);
				normal.X *= particle->RadialAccel;
				normal.Y *= particle->RadialAccel;
				t.X *= particle->TangentialAccel;
				t.Y *= particle->TangentialAccel;
				adjust.X = normal.X + t.X;
				adjust.Y = normal.Y + t.Y;
			}
			adjust.X += context->Gravity.X;
			adjust.Y += context->Gravity.Y;
			
			Vector2D temp;
			// The magnetic pull grows with distance from MagneticPoint, measured in the same
			// coordinates as EmitPosition + Position.
			temp.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			temp.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
			
			Vector2D.Add(in adjust, in temp, out adjust);
			temp.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			temp.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
			
			Vector2D.Add(in adjust, in temp, out adjust);
			particle->Direction.X += adjust.X * timeInSeconds;
			particle->Direction.Y += adjust.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			// Wind shifts position directly and never enters the stored velocity.
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			
			// The weight toward BlendPosition grows with the age fraction; at half its lifetime
			// with a multiplier of 1 the weight is 0.5.
			float alpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, alpha, out particle->RenderPosition);
			
			int mapX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
			int mapY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
			// Negative coordinates are reflected so the map tiling is symmetric around zero.
			mapX = mapX < 0 ? -mapX : mapX;
			mapY = mapY < 0 ? -mapY : mapY;
			
			int repeatX = mapX / physicsEnvironment.TurbulenceMapImageSize.Width;
			int repeatY = mapY / physicsEnvironment.TurbulenceMapImageSize.Height;
			
			mapX -= repeatX * physicsEnvironment.TurbulenceMapImageSize.Width;
			mapY -= repeatY * physicsEnvironment.TurbulenceMapImageSize.Height;
			
			// Odd tiles are mirrored. With a width of 100, 250 gives tile 2 and column 50, while
			// 150 gives tile 1 and 50 + (99 - 100) = 49.
			mapX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (mapX << 1)) * (repeatX & 1);
			mapY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (mapY << 1)) * (repeatY & 1);
			
			// Turbulence fades in linearly over TurbulenceFadeInTime and is capped at full
			// strength.
			float turbulenceFade = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
			if (turbulenceFade > 1f) turbulenceFade = 1f;
			
			byte* turbulenceMapPtr = (byte*)physicsEnvironment.TurbulenceMapImage;
			Vector2D turbulenceDirection;
			turbulenceDirection.X = (turbulenceMapPtr + mapX)[mapY * physicsEnvironment.TurbulenceMapImageSize.Width];
			// Y is read from the vertically flipped row, so one single-byte map gives two
			// different components.
			turbulenceDirection.Y = (turbulenceMapPtr + mapX)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - mapY) * physicsEnvironment.TurbulenceMapImageSize.Width];
			
			// Maps a byte to -1..1: 255 gives 1 and 0 gives -1.
			Vector2D.Multiply(in turbulenceDirection, 1f / 255f * 2f, out turbulenceDirection);
			Vector2D.Subtract(in turbulenceDirection, 1f, out turbulenceDirection);
			Vector2D.Multiply(in turbulenceDirection, physicsEnvironment.TurbulenceAffectPosition * turbulenceFade, out temp);
			Vector2D.Add(in particle->RenderPosition, in temp, out particle->RenderPosition);
			float turbulenceAffectSize = physicsEnvironment.TurbulenceAffectSize * turbulenceFade; 
			particle->RenderSizeX += turbulenceDirection.X * turbulenceAffectSize;
			// Negative turbulence can shrink the drawn size, but not below zero.
			if (particle->RenderSizeX < 0f) particle->RenderSizeX = 0f;
		}
		
		/// <summary>
		/// Advances the particle to its next keyframe and sets per-second deltas so StepParticle
		/// reaches that keyframe's values at its start time.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle)
		{
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				// Returns false at the last keyframe when the emitter does not loop or the
				// particle has no lifetime. Update takes this as the particle's death.
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f) return false;
				// Looping starts the cycle again from keyframe 0 with the age reset.
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0f;
			}
			
			ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
			// The flags of the keyframe being left say which values change during the coming
			// segment.
			ParticlesFlags flags = keyFrame.UpdateFlags;
			++particle->KeyFrameIndex;
			ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
			
			float rcp, rdiff, value;
			// The reciprocal of the seconds left until the next keyframe. Example: LifeTime 2,
			// StartTimePercent 0.5 and age 0.2 give 0.8 s and rcp 1.25, so a channel going from
			// 0.2 to 1 gets a delta of 1 per second.
			rcp = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				rdiff = 1f - random.NextFloat() * 2f;
				// The target is tinted by the mask sampled at spawn, which keeps the particle's
				// tint through every keyframe.
				value = nextKeyFrame.Color.R * particle->ColorMaskR;
				particle->DeltaColorR = (value + nextKeyFrame.ColorVariance.R * rdiff - particle->ColorR) * rcp;
			}
			else particle->DeltaColorR = 0f;
			
			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				rdiff = 1f - random.NextFloat() * 2f;
				value = nextKeyFrame.Color.G * particle->ColorMaskG;
				particle->DeltaColorG = (value + nextKeyFrame.ColorVariance.G * rdiff - particle->ColorG) * rcp;
			}
			else particle->DeltaColorG = 0f;
			
			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				rdiff = 1f - random.NextFloat() * 2f;
				value = nextKeyFrame.Color.B * particle->ColorMaskB;
				particle->DeltaColorB = (value + nextKeyFrame.ColorVariance.B * rdiff - particle->ColorB) * rcp;
			}
			else particle->DeltaColorB = 0f;
			
			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				rdiff = 1f - random.NextFloat() * 2f;
				value = nextKeyFrame.Color.A * particle->ColorMaskA;
				particle->DeltaColorA = (value + nextKeyFrame.ColorVariance.A * rdiff - particle->ColorA) * rcp;
			}
			else particle->DeltaColorA = 0f;
			
			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				rdiff = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * rdiff - particle->SizeX) * rcp;
			}
			else particle->DeltaSizeX = 0f;
			
			// The draw happens whether or not the Frame flag is set, so the number of draws per
			// call stays the same. Without the flag, the frame speed is drawn again from the
			// emitter's values.
			rdiff = 1f - random.NextFloat() * 2f;
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * rdiff - particle->Frame) * rcp;
			}
			else particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rdiff;
			
			return true;
		}
	}
}
