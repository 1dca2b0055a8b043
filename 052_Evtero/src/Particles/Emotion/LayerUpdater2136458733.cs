/*
 * Advances one particle layer by one frame. Live particles are aged and moved through their
 * keyframes, and expired ones are dropped. New particles are then spawned from the layer's emitter
 * contexts, first by burst count and then at a continuous rate. Particles sit as fixed-size
 * records in the layer's byte buffer and are reached through pointers. The particle at index i
 * owns the child emitter context at index i in the birth layer, and Update copies the particle's
 * position, velocity, color and size into it so that layer can emit from the moving particle.
 * InitParticle sets starting values, NextKeyFrame sets per-second rates toward the next keyframe,
 * ProcessLifeTime ages a particle and reports when it reaches that keyframe, and StepParticle
 * applies the rates and physics.
 */
using System;
using Evtero.Particles.Emotion;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	/// <summary>
	/// Works on Particle5750856 records through raw pointers into the layer's byte buffer, which is
	/// why the class is unsafe.
	/// </summary>
	public unsafe class LayerUpdater2136458733 : LayerUpdater
	{
		/// <summary>
		/// Byte stride of one particle record in the layer's ParticlesData buffer.
		/// </summary>
		public override int ParticleSize => sizeof(Particle5750856);
		
		/// <summary>
		/// Fills a fresh particle from the emitter settings, keyframe 0 and the spawning emitter
		/// context. delta places the spawn point between the context's current and previous
		/// positions: 0 for burst particles, and the leftover fraction of the frame for continuous
		/// ones.
		/// </summary>
		protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
		{
			ref Emitter emitter = ref layer.Emitter;

			// Maps a NextFloat draw onto a symmetric factor around 0 so each variance spreads both
			// ways from its base; e.g. LifeTime 2, LifeTimeVariance 0.5 and a draw of 0.25 give
			// factor 0.5 and a lifetime of 2.25.
			float random2 = 1.0f - random.NextFloat() * 2.0f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random2;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;
			
			Vector2D prevDelta = default;
			// The spawn point is moved back along this frame's motion of the emitter. With delta
			// 0.25, the particle starts a quarter of the way from Position toward PrevPosition,
			// which spreads particles emitted in one frame along the emitter's path.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out prevDelta);
			Vector2D.Multiply(in prevDelta, delta, out prevDelta);
			
			Vector2D.Add(in emitterContext.Position, in prevDelta, out particle->EmitPosition);
			
			// Gets the local spawn offset from the layer's emitter function, which Update prepares
			// once per frame before any emission.
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out var temp);

			var random1 = random.NextFloat();				
			temp.X += ((random1 * 2.0f) - 1.0f) * emitter.PositionVariance.X;
			temp.X += emitter.EmitterPosition.X - origin.X;
			
			random1 = random.NextFloat();				
			temp.Y += ((random1 * 2.0f) - 1.0f) * emitter.PositionVariance.Y;
			temp.Y += emitter.EmitterPosition.Y - origin.Y;

			// Rotates and scales the local offset by the 2x2 transform (A B / C D); Position is
			// kept relative to EmitPosition, and RenderPosition is the absolute sum.
			particle->Position.X = transform.A * temp.X + transform.B * temp.Y;
			particle->Position.Y = transform.C * temp.X + transform.D * temp.Y;
			
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// The initial heading points from DirectionOrigin's negation through the spawn offset;
			// a zero vector is left as is so that it is never normalized.
			temp.X += emitter.DirectionOrigin.X;
			temp.Y += emitter.DirectionOrigin.Y;
			
			if (temp.X != 0 || temp.Y != 0)
			{
				Vector2D.Normalize(in temp, out temp);
			}
			
			particle->Direction.X = transform.A * temp.X + transform.B * temp.Y;
			particle->Direction.Y = transform.C * temp.X + transform.D * temp.Y;

			
			random2 = 1.0f - random.NextFloat() * 2.0f;
			// Direction becomes a velocity here: the unit heading scaled by a randomized speed.
			var random3 = emitter.Speed + emitter.SpeedVariance * random2;

			particle->Direction.X *= random3;
			particle->Direction.Y *= random3;
			
			random2 = 1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * random2;

			random2 = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * random2;

			// Adds a share of the spawning context's velocity; SpeedInheritance 0 ignores it and 1
			// adds it in full.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			random2 = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorR = layer.KeyFrames[0].Color.R;
			// Blends keyframe 0 with the context color by ColorInheritance and then adds variance;
			// Color.R 1.0, context 0.2 and inheritance 0.5 give 0.6 before variance. The other
			// channels and SizeX follow the same pattern.
			particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * random2;
			
			random2 = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * random2;

			random2 = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * random2;

			random2 = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * random2;

			random2 = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * random2;
			// RenderSizeX is the drawn size; StepParticle rebuilds it from SizeX each step, so
			// turbulence never builds up in SizeX.
			particle->RenderSizeX = particle->SizeX;

			random2 = 1.0f - random.NextFloat() * 2.0f;
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * random2;

			random2 = 1.0f - random.NextFloat() * 2.0f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * random2;
			
			random2 = 1.0f - random.NextFloat() * 2.0f;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random2;
		}
		
		public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime arrives in milliseconds and everything below works in seconds; the inverse
			// turns leftover emission time into the delta fraction passed to InitParticle.
			var timeInSeconds = frameTime * 0.001f;
			var inverseTimeInSeconds = 1.0f / timeInSeconds;
			
			layer.ElapsedTime += timeInSeconds;
			
			var ptr0 = layer.ParticlesData;
			
			// Pins the byte buffer so it can be read as an array of particle records for the rest
			// of the update.
			fixed(byte* data = ptr0)
			{
				var particle = (Particle5750856*)data;

				var birthLayer = layer.BirthLayer;
			
				// A single physics context on the stack holds the scale-adjusted gravity and wind
				// plus the layer clock that StepParticle uses for turbulence.
				var __context__ = stackalloc PhysicsEnvironmentContext[1];
				var context = __context__;
				context->ElapsedTime = layer.ElapsedTime;
			
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);
			
				// Process particle movement and remove ones that over its lifetime
				var stepTime = timeInSeconds;
				// Each particle is aged until it hits its target keyframe. Then NextKeyFrame
				// either starts the next segment or ends the particle, and i-- revisits the same
				// slot. stepTime is 0 on that revisit so time is not added twice. A removed
				// particle is replaced by the last one, which has not aged yet, so stepTime goes
				// back to the full frame.
				for (var i = 0; i < layer.ParticlesCount; i++)
				{
					if (ProcessLifeTime(&particle[i], layer.KeyFrames, stepTime))
					{
						stepTime = timeInSeconds;
						StepParticle(in layer.PhysicsEnvironment, context, &particle[i], timeInSeconds);
					}
					else
					{
						stepTime = 0;
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particle[i]))
						{
							// The birth layer's contexts are indexed by particle index (see the
							// copy below), so the removal is passed i before the last particle
							// moves into slot i.
							birthLayer.RemoveEmitter(i);
							layer.ParticlesCount--;
							particle[i] = particle[layer.ParticlesCount];
							stepTime = timeInSeconds;
						}
						
						i--;
						continue;
					}

					ref var __emitterContext__ = ref birthLayer.EmitterContexts[i];
					// PrevPosition keeps last frame's position so the child layer can place its
					// own spawns along this frame's motion.
					__emitterContext__.PrevPosition = __emitterContext__.Position;
					__emitterContext__.Position = particle[i].RenderPosition;
					__emitterContext__.Direction = particle[i].Direction;
					__emitterContext__.Color.R = particle[i].ColorR;
					__emitterContext__.Color.G = particle[i].ColorG;
					__emitterContext__.Color.B = particle[i].ColorB;
					__emitterContext__.Color.A = particle[i].ColorA;
					__emitterContext__.Size.X = particle[i].RenderSizeX;
				}

				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
			
				// Emit new particles
				var emitterContexts = layer.EmitterContexts;
				var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				// Capping at Capacity keeps every write to particle[ParticlesCount] inside the
				// buffer.
				if (particleLimit > layer.Capacity)
				{
					particleLimit = layer.Capacity;
				}

				// Burst emission
				for (var i = 0; i < layer.EmittersCount; i++)
				{
					ref var emitterContext = ref emitterContexts[i];

					// Burst emission drains each context's EmitParticleCount one particle at a
					// time. When the limit stops it, the remainder stays on the context for later
					// frames.
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						// Init new particle
						InitParticle(random, layer, ref emitterContext, in origin, in transform, &particle[layer.ParticlesCount], 0);

						// Adjust initial key frame
						NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]);
					
						// Add child emitter
						ref var __emitterContext__ = ref birthLayer.AddEmitter();
						// A burst particle has not moved yet, so the child context starts with
						// PrevPosition equal to Position.
						__emitterContext__.Position = particle[layer.ParticlesCount].RenderPosition;
						__emitterContext__.PrevPosition = __emitterContext__.Position;
						__emitterContext__.Direction = particle[layer.ParticlesCount].Direction;
						__emitterContext__.Color.R = particle[layer.ParticlesCount].ColorR;
						__emitterContext__.Color.G = particle[layer.ParticlesCount].ColorG;
						__emitterContext__.Color.B = particle[layer.ParticlesCount].ColorB;
						__emitterContext__.Color.A = particle[layer.ParticlesCount].ColorA;
						__emitterContext__.Size.X = particle[layer.ParticlesCount].RenderSizeX;
						__emitterContext__.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
						__emitterContext__.EmitCount = 0;
						__emitterContext__.LifeTime = particle[layer.ParticlesCount].LifeTime;
						// A failed EmitProbability roll sets ElapsedTime to float.MinValue, which
						// keeps it negative for continuous emission.
						__emitterContext__.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;
					
						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}
			
				// Continuous emission
				ref var emitterEnvironment = ref layer.EmitterEnvironment;
				// EmissionRate is used as seconds between particles, and EmitCount holds the time
				// carried over since the last emission.
				var emissionRate = emitterEnvironment.EmissionRate;
				if (emissionRate > 0)
				{
					for (var i = 0; i < layer.EmittersCount; i++)
					{
						ref var emitterContext = ref emitterContexts[i];
						var emitterElapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
						// A context that failed its probability roll never emits over time.
						if (emitterElapsedTime < 0)
							continue;
						// A Duration of -1 means the context emits with no time limit.
						if (emitterEnvironment.Duration != -1 && emitterElapsedTime > emitterEnvironment.Duration)
							continue;

						// The emission window is a fraction of the context's LifeTime; with the
						// defaults 0 and 1 the check is skipped.
						if ((emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1.0f))
						{
							// E.g. LifeTime 2, StartEmitTimePercent 0.25 and EndEmitTimePercent
							// 0.5 allow emission only between 0.5 s and 1.0 s.
							var startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
							var endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
						
							if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
								continue;
						}

						// Determine emission count
						var emitElapsedTime = emitterContext.EmitCount + timeInSeconds;

						// Emit multiple particles
						while (emitElapsedTime >= emissionRate && layer.ParticlesCount < particleLimit)
						{
							// Emit particle
							emitElapsedTime -= emissionRate;

							// Init new particle
							InitParticle(random, layer, ref emitterContext, in origin, in transform, &particle[layer.ParticlesCount], emitElapsedTime * inverseTimeInSeconds);

							// Adjust initial key frame
							NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]);

							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(&particle[layer.ParticlesCount], layer.KeyFrames, emitElapsedTime);
							// Zero-time checks move the particle through every keyframe its
							// leftover time has already passed; it is dropped only if NextKeyFrame
							// ends it.
							while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]))
								kept = ProcessLifeTime(&particle[layer.ParticlesCount], layer.KeyFrames, 0);
							if (kept)
							{
								// Add child emitter
								ref var __emitterContext__ = ref birthLayer.AddEmitter();
								// PrevPosition is taken before the catch-up step and Position
								// after it, so the child context sees the particle's motion since
								// its emission.
								__emitterContext__.PrevPosition = particle[layer.ParticlesCount].RenderPosition;
									
								StepParticle(in layer.PhysicsEnvironment, context, &particle[layer.ParticlesCount], emitElapsedTime);
							
								__emitterContext__.Position = particle[layer.ParticlesCount].RenderPosition;
								__emitterContext__.Direction = particle[layer.ParticlesCount].Direction;
								__emitterContext__.Color.R = particle[layer.ParticlesCount].ColorR;
								__emitterContext__.Color.G = particle[layer.ParticlesCount].ColorG;
								__emitterContext__.Color.B = particle[layer.ParticlesCount].ColorB;
								__emitterContext__.Color.A = particle[layer.ParticlesCount].ColorA;
								__emitterContext__.Size.X = particle[layer.ParticlesCount].RenderSizeX;
								__emitterContext__.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
								// This is negative by the part of the frame that passed before the
								// particle was emitted; e.g. a leftover of 0.010 s in a 0.016 s
								// frame gives -0.006.
								__emitterContext__.EmitCount = emitElapsedTime - timeInSeconds;
								__emitterContext__.LifeTime = particle[layer.ParticlesCount].LifeTime;
								__emitterContext__.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;
								
								// When the particle is dropped the count stays the same, so the
								// next emission reuses the same slot.
								layer.ParticlesCount++;
							}
						}

						// This only applies when the particle limit stopped the loop. Whole
						// periods are dropped so the backlog stays under one interval; e.g. 0.035
						// s at a rate of 0.01 s leaves 0.005.
						if (emitElapsedTime >= emissionRate)
						{
							emitElapsedTime %= emissionRate;
						}

						// Update emitter
						emitterContext.EmitCount = emitElapsedTime;
					}
				}
			}
		}
		
		/// <summary>
		/// Adds time and returns true while the particle is still short of its target keyframe's
		/// start, which is StartTimePercent times LifeTime; with LifeTime 2 and 0.5 that means
		/// before 1.0 s.
		/// </summary>
		protected bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < (keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
		}

		protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			// Gravity and wind are scaled once per frame here rather than for every particle.
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}
		
		/// <summary>
		/// Moves one particle forward by timeInSeconds. Keyframe rates are applied first, then
		/// velocity is updated from the summed accelerations, and position from the new velocity.
		/// RenderPosition is then rebuilt from the absolute position with blend, curve and
		/// turbulence offsets on top.
		/// </summary>
		protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5750856* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			particle->Frame += timeInSeconds * particle->FrameSpeed;
			
			Vector2D acceleration = Vector2D.Zero;
			// Radial acceleration acts along the offset from EmitPosition, and tangential
			// acceleration acts along that offset rotated to (y, -x). A particle sitting exactly
			// at EmitPosition has no direction, so it gets neither.
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				Vector2D r1 = default;
				Vector2D.Normalize(in particle->Position, out r1);

				var ortho = new Vector2D(r1.Y, -r1.X);

				r1.X *= particle->RadialAccel;
				r1.Y *= particle->RadialAccel;
				
				ortho.X *= particle->TangentialAccel;
				ortho.Y *= particle->TangentialAccel;

				acceleration.X = r1.X + ortho.X;
				acceleration.Y = r1.Y + ortho.Y;
			}
			
			acceleration.X += context->Gravity.X;
			acceleration.Y += context->Gravity.Y;

			Vector2D r2 = default;
			// Magnetic pull is proportional to the vector from the particle's absolute position
			// (EmitPosition + Position) to MagneticPoint.
			Vector2D.Subtract(in physicsEnvironment.MagneticPoint, in particle->EmitPosition, out r2);
			Vector2D.Subtract(in r2, in particle->Position, out r2);
			Vector2D.Multiply(in r2, physicsEnvironment.MagneticForce, out r2);
			Vector2D.Add(in acceleration, in r2, out acceleration);
			
			Vector2D airResistance = default;
			// Drag grows with the current velocity and points against it.
			Vector2D.Multiply(in particle->Direction, -physicsEnvironment.AirResistance, out airResistance);
			Vector2D.Add(in acceleration, in airResistance, out acceleration);

			particle->Direction.X += acceleration.X * timeInSeconds;
			particle->Direction.Y += acceleration.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// Wind moves the position directly and does not change the velocity.
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;
			
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			
			// The blend weight grows with the fraction of lifetime elapsed, times
			// BlendAlphaMultiplier.
			var blendAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);

			var normalizedTime = (particle->ElapsedTime / particle->LifeTime);
			Vector2D c01 = default;
			// Adds an offset read from a cubic Bezier at the particle's normalized age; the offset
			// is not stored back into Position.
			Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, normalizedTime, out c01);
			Vector2D.Add(in particle->RenderPosition, in c01, out particle->RenderPosition);

			// Turbulence sample coordinates follow the render position, shifted over the layer
			// clock by TurbulenceEvolution.
			var evoX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
			var evoY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

			evoX = evoX < 0 ? -evoX : evoX;
			evoY = evoY < 0 ? -evoY : evoY;

			// ltx and lty count whole map tiles, lx and ly give the position inside the tile, and
			// odd tiles are mirrored. With a width of 4 and evoX of 5 this gives ltx 1 and lx 1,
			// which is mirrored to 2.
			var ltx = evoX / physicsEnvironment.TurbulenceMapImageSize.Width;
			var lty = evoY / physicsEnvironment.TurbulenceMapImageSize.Height;

			var lx = evoX - ltx * physicsEnvironment.TurbulenceMapImageSize.Width;
			var ly = evoY - lty * physicsEnvironment.TurbulenceMapImageSize.Height;

			lx += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (lx << 1)) * (ltx & 1);
			ly += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (ly << 1)) * (lty & 1);

			// Turbulence fades in linearly over TurbulenceFadeInTime from the particle's birth,
			// then stays at full strength.
			var ageAlpha =  particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
			if(ageAlpha > 1)
				ageAlpha = 1;

			var map = (byte*)(void*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
			Vector2D uv = default;
			// X is sampled at row ly and Y at the vertically flipped row, each being one byte at
			// column lx. A byte of 0 becomes -1 after the scale and the subtraction below.
			uv.X = (map + lx)[ly * physicsEnvironment.TurbulenceMapImageSize.Width];
			uv.Y = (map + lx)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - ly) * physicsEnvironment.TurbulenceMapImageSize.Width];
			Vector2D.Multiply(in uv, 0.007843138f, out uv);

			Vector2D.Subtract(in uv, 1.0f, out uv);
			Vector2D u_pos = default;
			Vector2D.Multiply(in uv, physicsEnvironment.TurbulenceAffectPosition * ageAlpha, out u_pos);
			Vector2D.Add(in particle->RenderPosition, in u_pos, out particle->RenderPosition);

			var u_size = physicsEnvironment.TurbulenceAffectSize * ageAlpha;
			particle->RenderSizeX += uv.X * u_size;
			// Turbulence can shrink the drawn size, but never below zero.
			if (particle->RenderSizeX < 0)
				particle->RenderSizeX = 0;
		}
		
		/// <summary>
		/// Moves the particle to its next keyframe and sets per-second rates so each flagged
		/// property reaches that keyframe's randomized value exactly at its start time. Properties
		/// whose flags are not set in the current keyframe get a rate of 0. Returns false when the
		/// particle should be removed.
		/// </summary>
		protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle)
		{
			// At the last keyframe a non-looping particle, or one with no lifetime, reports death.
			// A looping one restarts at keyframe 0 with elapsed time reset.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
					return false;
				
				// Looping restarts the timeline, so the next segment runs from keyframe 0 to 1
				// with the clock reset.
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}

			ref var currentFrame = ref keyframes[particle->KeyFrameIndex];
			var hasUpdateFlags = currentFrame.UpdateFlags;

			particle->KeyFrameIndex++;

			float alpha, random2, destColor, destSize;
			ref var nextFrame = ref keyframes[particle->KeyFrameIndex];
			
			// The reciprocal of the time left until the next keyframe begins. With LifeTime 2,
			// StartTimePercent 0.5 and 0.2 s elapsed, r1 is 1.25; ColorR going from 0.2 to 1.0
			// then gets a rate of 1.0 per second.
			var r1 = 1.0f / (nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			
			//R
			if ((hasUpdateFlags & ParticlesFlags.ColorR) != 0)
			{
				random2 = 1.0f - random.NextFloat() * 2.0f;
				destColor = nextFrame.Color.R;
				
				alpha = destColor + nextFrame.ColorVariance.R * random2;
				particle->DeltaColorR = (alpha - particle->ColorR) * r1;
			}
			else
			{
				particle->DeltaColorR = 0;
			}

			// G
			if ((hasUpdateFlags & ParticlesFlags.ColorG) != 0)
			{
				random2 = 1.0f - random.NextFloat() * 2.0f;
				var destColorG = nextFrame.Color.G;
				
				alpha = destColorG + nextFrame.ColorVariance.G * random2;
				particle->DeltaColorG = (alpha - particle->ColorG) * r1;
			}
			else
			{
				particle->DeltaColorG = 0;
			}

			//B
			if ((hasUpdateFlags & ParticlesFlags.ColorB) != 0)
			{
				random2 = 1.0f - random.NextFloat() * 2.0f;
				var destColorB = nextFrame.Color.B;
				
				alpha = destColorB + nextFrame.ColorVariance.B * random2;
				particle->DeltaColorB = (alpha - particle->ColorB) * r1;
			}
			else
			{
				particle->DeltaColorB = 0;
			}

			//A
			if ((hasUpdateFlags & ParticlesFlags.ColorA) != 0)
			{
				random2 = 1.0f - random.NextFloat() * 2.0f;
				destColor = nextFrame.Color.A;
				
				alpha = destColor + nextFrame.ColorVariance.A * random2;
				particle->DeltaColorA = (alpha - particle->ColorA) * r1;
			}
			else
			{
				particle->DeltaColorA = 0;
			}

			// SizeX
			if ((hasUpdateFlags & ParticlesFlags.SizeX) != 0)
			{
				random2 = 1.0f - random.NextFloat() * 2.0f;
				destSize = nextFrame.Size.X;
				
				alpha = destSize + nextFrame.SizeVariance.X * random2;
				particle->DeltaSizeX = (alpha - particle->SizeX) * r1;
			}
			else
			{
				particle->DeltaSizeX = 0;
			}

			// Rotate
			if ((hasUpdateFlags & ParticlesFlags.Rotate) != 0)
			{
				random2 = 1.0f - random.NextFloat() * 2.0f;
				var destRotate = nextFrame.Rotate;

				alpha = destRotate + nextFrame.RotateVariance * random2;
				particle->DeltaRotate = (alpha - particle->Rotate) * r1;
			}
			else
			{
				particle->DeltaRotate = 0;
			}

			// One draw is taken whether or not the Frame flag is set. With the flag, FrameSpeed is
			// set so Frame reaches its target; without it, FrameSpeed is re-rolled from the
			// emitter's base speed and variance.
			random2 = 1.0f - random.NextFloat() * 2.0f;

			// Frame
			if ((hasUpdateFlags & ParticlesFlags.Frame) != 0)
			{
				var destFrame = nextFrame.Frame;
				alpha = destFrame + nextFrame.FrameVariance * random2;
				particle->FrameSpeed = (alpha - particle->Frame) * r1;
			}
			else
			{
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random2;
			}

			return true;
		}
	}
}
