/*
 * Simulates one particle layer whose particles each drive an emitter in a child layer. Update runs
 * three passes over the layer's raw particle buffer. First it advances or retires live particles
 * and copies each survivor's state into the child emitter context at the same index. Then it
 * spawns the pending burst count of every emitter context in this layer, and then the rate-based
 * emissions. New particles are set up by InitParticle and NextKeyFrame, then moved by
 * ProcessLifeTime and StepParticle, and each one also registers a matching child emitter context.
 */
using Evtero.Utils;
#pragma warning disable IDE1006

namespace Evtero.Particles.Emotion
{
	public unsafe class LayerUpdater1064552445 : LayerUpdater
	{
		/// <summary>
		/// Byte size of one particle record, so the layer's byte buffer can be sized and read as an
		/// array of these structs.
		/// </summary>
		public override int ParticleSize
		{
			get
			{
				return sizeof(Particle7585864);
			}
		}
		
		/// <summary>
		/// Fills a fresh particle from the emitter settings and the spawning context. Each random
		/// factor is 1 - 2r, so r = 0 gives +1, r = 0.5 gives 0 and r = 1 gives -1; that factor
		/// scales the matching variance around the base value.
		/// </summary>
		protected void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7585864* particle, float delta)
		{
			Vector2D position = default;
			
			Vector2D sumPosition;
			float factor, angle;
			
			(*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * (1f - random.NextFloat() * 2f);
			(*particle).KeyFrameIndex = 0;
			(*particle).ElapsedTime = 0f;
			
			Vector2D shift = default;
			// EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 spawns at
			// the context's current position and delta 1 at its previous one. Rate emission uses
			// this to spread particles along the path moved this frame.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out shift);
			Vector2D.Multiply(in shift, delta, out shift);
			Vector2D.Add(in emitterContext.Position, in shift, out (*particle).EmitPosition);
			
			// The emitter's shape function supplies the base offset, which is then jittered by
			// PositionVariance and shifted by the emitter position relative to origin.
			emitter.Function.Function(random, emitter, out sumPosition);
			
			position.X = random.NextFloat();
			sumPosition.X += (position.X * 2f - 1f) * emitter.PositionVariance.X;
			sumPosition.X += emitter.EmitterPosition.X - origin.X;
			
			position.Y = random.NextFloat();
			sumPosition.Y += (position.Y * 2f - 1f) * emitter.PositionVariance.Y;
			sumPosition.Y += emitter.EmitterPosition.Y - origin.Y;
			
			(*particle).Position.X = transform.A * sumPosition.X + transform.B * sumPosition.Y;
			(*particle).Position.Y = transform.C * sumPosition.X + transform.D * sumPosition.Y;
			(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
			
			// The launch angle in degrees is rotated by the same transform as the offset, then
			// scaled by a randomized speed.
			angle = 1f - random.NextFloat() * 2f;
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * angle), out position.X, out position.Y);
			(*particle).Direction.X = transform.A * position.X + transform.B * position.Y;
			(*particle).Direction.Y = transform.C * position.X + transform.D * position.Y;
			
			factor = 1f - random.NextFloat() * 2f;
			float speed = emitter.Speed + emitter.SpeedVariance * factor;
			(*particle).Direction.X *= speed;
			(*particle).Direction.Y *= speed;
			
			// Radial and tangential accelerations are fixed per particle here and applied every
			// step in StepParticle.
			factor = 1f - random.NextFloat() * 2f;
			(*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * factor;
			
			factor = 1f - random.NextFloat() * 2f;
			(*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * factor;
			
			(*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			(*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
			
			// Each channel blends the first keyframe value with the context value by the
			// inheritance weight. For example, inheritance 0.25, keyframe R 1 and context R 0 give
			// 0.75 before the variance is added.
			factor = 1f - random.NextFloat() * 2f;
			(*particle).ColorR = emitter.KeyFrames[0].Color.R;
			(*particle).ColorR = (*particle).ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			(*particle).ColorR += emitter.KeyFrames[0].ColorVariance.R * factor;
			
			factor = 1f - random.NextFloat() * 2f;
			(*particle).ColorG = emitter.KeyFrames[0].Color.G;
			(*particle).ColorG = (*particle).ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			(*particle).ColorG += emitter.KeyFrames[0].ColorVariance.G * factor;
			
			factor = 1f - random.NextFloat() * 2f;
			(*particle).ColorB = emitter.KeyFrames[0].Color.B;
			(*particle).ColorB = (*particle).ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			(*particle).ColorB += emitter.KeyFrames[0].ColorVariance.B * factor;
			
			factor = 1f - random.NextFloat() * 2f;
			(*particle).ColorA = emitter.KeyFrames[0].Color.A;
			(*particle).ColorA = (*particle).ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			(*particle).ColorA += emitter.KeyFrames[0].ColorVariance.A * factor;
			
			// Render size starts equal to the simulated size; turbulence later changes only the
			// render copy.
			factor = 1f - random.NextFloat() * 2f;
			(*particle).SizeX = emitter.KeyFrames[0].Size.X;
			(*particle).SizeX = (*particle).SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			(*particle).SizeX += emitter.KeyFrames[0].SizeVariance.X * factor;
			(*particle).RenderSizeX = (*particle).SizeX;
			
			factor = 1f - random.NextFloat() * 2f;
			(*particle).SizeY = emitter.KeyFrames[0].Size.Y;
			(*particle).SizeY = (*particle).SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
			(*particle).SizeY += emitter.KeyFrames[0].SizeVariance.Y * factor;
			(*particle).RenderSizeY = (*particle).SizeY;
			
			factor = 1f - random.NextFloat() * 2f;
			(*particle).Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * factor;
			
			factor = 1f - random.NextFloat() * 2f;
			(*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * factor;
		}
		
		/// <summary>
		/// frameTime is scaled by 0.001 into the seconds value t that every step uses.
		/// </summary>
		public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
		{
			float t = frameTime * 0.001f;
			float rateInversed = 1f / t;
			// Pins the managed byte array so it can be read through a typed pointer for the whole
			// update.
			fixed (byte* a = layer.ParticlesData)
			{
				Particle7585864* ptr = (Particle7585864*)a;
				Layer child = layer.BirthLayer;
				Emitter emitter = layer.Emitter;
				
				// Pass 1: while a particle is still before its current keyframe boundary it is
				// stepped. Otherwise it either moves to the next keyframe or is removed.
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					if (ProcessLifeTime(&ptr[i], emitter.KeyFrames, t))
						StepParticle(emitter, &ptr[i], t);
					else
					{
						// Removal swaps the last particle into slot i and shrinks the count. The
						// i-- then makes the moved particle be processed in this same pass.
						if (!NextKeyFrame(random, emitter, &ptr[i]))
						{
							child.RemoveEmitter(i);
							layer.ParticlesCount--; 
							ptr[i] = ptr[layer.ParticlesCount];
						}
						else
						{
							// The particle is re-run after a keyframe change. Subtracting t here
							// cancels the t that ProcessLifeTime adds again, so its time is not
							// counted twice. After a loopback reset, elapsed goes 0 → -t → 0.
							ptr[i].ElapsedTime -= t;
						}
						i--;
						continue;
					}
					
					// Child emitter contexts are indexed in step with this layer's particles, so
					// each live particle drives the child emitter at its own index.
					ref EmitterContext emitterContext = ref child.EmitterContexts[i];
					
					// Keeping the previous position lets the child's InitParticle interpolate
					// spawn points along this frame's motion.
					emitterContext.PrevPosition = emitterContext.Position;
					emitterContext.Position = ptr[i].RenderPosition;
					emitterContext.Direction = ptr[i].Direction;
					
					emitterContext.Color.R = ptr[i].ColorR;
					emitterContext.Color.G = ptr[i].ColorG;
					emitterContext.Color.B = ptr[i].ColorB;
					emitterContext.Color.A = ptr[i].ColorA;
					emitterContext.Size.X = ptr[i].SizeX;
					emitterContext.Size.Y = ptr[i].SizeY;
				}
				
				EmitterContext[] emitterContexts = layer.EmitterContexts;
				
				// The spawn cap is the smaller of the emitter's limit and the layer capacity.
				uint particleLimit = (uint)emitter.ParticleLimit;
				if (particleLimit > layer.Capacity)
					particleLimit = layer.Capacity;
				
				// Pass 2: each context emits its pending burst count immediately with delta 0,
				// until the count reaches zero or the cap is hit. Any leftover burst stays pending
				// for later frames.
				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref EmitterContext emitterContext = ref emitterContexts[i];
					
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						InitParticle(random, emitter, ref emitterContext, origin, transform, &ptr[layer.ParticlesCount], 0f);
						// Sets up the deltas from keyframe 0 toward keyframe 1 and moves the
						// particle's index to 1.
						NextKeyFrame(random, emitter, &ptr[layer.ParticlesCount]);
						
						ref EmitterContext childEmitterContext = ref child.AddEmitter();
						
						childEmitterContext.Position = ptr[layer.ParticlesCount].RenderPosition;
						// A new child starts with PrevPosition equal to Position, so its first
						// spawns do not stretch back to an earlier point.
						childEmitterContext.PrevPosition = childEmitterContext.Position;
						childEmitterContext.Direction = ptr[layer.ParticlesCount].Direction;
						
						childEmitterContext.Color.R = ptr[layer.ParticlesCount].ColorR;
						childEmitterContext.Color.G = ptr[layer.ParticlesCount].ColorG;
						childEmitterContext.Color.B = ptr[layer.ParticlesCount].ColorB;
						childEmitterContext.Color.A = ptr[layer.ParticlesCount].ColorA;
						childEmitterContext.Size.X = ptr[layer.ParticlesCount].SizeX;
						childEmitterContext.Size.Y = ptr[layer.ParticlesCount].SizeY;
						
						childEmitterContext.EmitParticleCount = child.Emitter.InitialParticleCount;
						childEmitterContext.EmitCount = 0f;
						childEmitterContext.LifeTime = ptr[layer.ParticlesCount].LifeTime;
						// A child that fails the probability roll gets float.MinValue as elapsed
						// time. Adding frame times barely moves it, so it stays below its
						// start-of-emit time and its rate pass never spawns.
						childEmitterContext.ElapsedTime = random.NextFloat() <= child.Emitter.EmitProbability ? 0f : float.MinValue;
						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}
				
				// Pass 3: EmissionRate acts as the time between spawns. EmitCount accumulates
				// time, and one particle is spawned per rate interval.
				float rate = emitter.EmissionRate;
				if (rate > 0f)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[i];
						// Elapsed time accumulates even when the emission window below rejects the
						// context. A Duration of -1 means no time limit.
						float elapsedTime = emitterContext.ElapsedTime += t;
						if (emitter.Duration != -1f && elapsedTime > emitter.Duration)
							continue;
						
						// The emit window is a fraction of the context's lifetime, taken from the
						// parent particle. Start 0.1 and end 0.5 with lifetime 2 give a window
						// from 0.2 s to 1 s.
						float emitTime1 = emitter.StartEmitTimePercent * emitterContext.LifeTime;
						float emitTime2 = emitter.EndEmitTimePercent * emitterContext.LifeTime;
						
						if (emitterContext.ElapsedTime < emitTime1 || emitterContext.ElapsedTime >= emitTime2)
							continue;
						
						float emitCount = emitterContext.EmitCount + t;
						
						// Example: rate 0.01, stored EmitCount 0 and t 0.025 give two spawns,
						// leaving 0.005. The remaining emitCount is how long ago, within this
						// frame, the particle was born.
						while (emitCount >= rate && layer.ParticlesCount < particleLimit)
						{
							emitCount -= rate;
							
							InitParticle(random, emitter, ref emitterContext, origin, transform, &ptr[layer.ParticlesCount], emitCount * rateInversed);
							NextKeyFrame(random, emitter, &ptr[layer.ParticlesCount]);
							
							// The new particle is advanced by the time it has already lived this
							// frame. If that carries it past its first keyframe boundary, the
							// count is not incremented and the slot is reused by the next spawn.
							if (ProcessLifeTime(&ptr[layer.ParticlesCount], emitter.KeyFrames, emitCount))
							{
								ref EmitterContext childEmitterContext = ref child.AddEmitter();
								
								// PrevPosition is captured before the partial step, so the child
								// sees motion from the spawn point to the stepped position.
								childEmitterContext.PrevPosition = ptr[layer.ParticlesCount].RenderPosition;
								StepParticle(emitter, &ptr[layer.ParticlesCount], emitCount);
								
								childEmitterContext.Position = ptr[layer.ParticlesCount].RenderPosition;
								childEmitterContext.Direction = ptr[layer.ParticlesCount].Direction;
								
								childEmitterContext.Color.R = ptr[layer.ParticlesCount].ColorR;
								childEmitterContext.Color.G = ptr[layer.ParticlesCount].ColorG;
								childEmitterContext.Color.B = ptr[layer.ParticlesCount].ColorB;
								childEmitterContext.Color.A = ptr[layer.ParticlesCount].ColorA;
								childEmitterContext.Size.X = ptr[layer.ParticlesCount].SizeX;
								childEmitterContext.Size.Y = ptr[layer.ParticlesCount].SizeY;
								
								childEmitterContext.EmitParticleCount = child.Emitter.InitialParticleCount;
								childEmitterContext.EmitCount = emitCount - t;
								childEmitterContext.LifeTime = ptr[layer.ParticlesCount].LifeTime;
								childEmitterContext.ElapsedTime = random.NextFloat() <= child.Emitter.EmitProbability ? 0f : float.MinValue;
								layer.ParticlesCount++;
							}
						}
						
						// If the cap stopped spawning, the backlog is reduced below one interval,
						// so it cannot pile up across frames. For example, 0.035 % 0.01 leaves
						// 0.005.
						if (emitCount >= rate)
							emitCount %= rate;
						
						emitterContext.EmitCount = emitCount;
					}
				}
			}
		}
		
		/// <summary>
		/// Adds time and reports whether the particle is still before its current keyframe's start
		/// time, StartTimePercent * LifeTime. For example, lifetime 2 and start 0.5 give a boundary
		/// at 1 s.
		/// </summary>
		protected bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			(*particle).ElapsedTime += timeInSeconds;
			return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
		}
		
		/// <summary>
		/// Integrates one step of explicit Euler motion. Position is the offset from EmitPosition,
		/// and RenderPosition is rebuilt from them each step. The blend and turbulence below
		/// therefore alter only the drawn position and size, never the simulated state.
		/// </summary>
		protected void StepParticle(Emitter description, Particle7585864* particle, float timeInSeconds)
		{
			(*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
			(*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
			(*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
			(*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
			(*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
			(*particle).RenderSizeX = (*particle).SizeX;
			(*particle).SizeY += (*particle).DeltaSizeY * timeInSeconds;
			(*particle).RenderSizeY = (*particle).SizeY;
			(*particle).Frame += timeInSeconds * (*particle).FrameSpeed;
			
			Vector2D acceleration = Vector2D.Zero;
			// Radial and tangential directions come from the normalized offset, with (y, -x) as
			// its perpendicular. A zero offset has no direction, so these accelerations are
			// skipped then.
			if ((*particle).Position.X != 0f || (*particle).Position.Y != 0f)
			{
				Vector2D radialAccel = default;
				
				Vector2D.Normalize(in (*particle).Position, out radialAccel);
				Vector2D tangentialAccel = new Vector2D(radialAccel.Y, -radialAccel.X);
				
				radialAccel.X *= (*particle).RadialAccel;
				radialAccel.Y *= (*particle).RadialAccel;
				
				tangentialAccel.X *= (*particle).TangentialAccel;
				tangentialAccel.Y *= (*particle).TangentialAccel;
				
				acceleration.X = radialAccel.X + tangentialAccel.X;
				acceleration.Y = radialAccel.Y + tangentialAccel.Y;
			}
			
			acceleration.X += description.Gravity.X;
			acceleration.Y += description.Gravity.Y;
			
			Vector2D magneticForce;
			// The magnetic pull grows with the distance from the particle's absolute position to
			// MagneticPoint.
			magneticForce.X = (description.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * description.MagneticForce;
			magneticForce.Y = (description.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * description.MagneticForce;
			
			Vector2D.Add(in acceleration, in magneticForce, out acceleration);
			
			Vector2D airResistance;
			airResistance.X = -(*particle).Direction.X * description.AirResistance;
			airResistance.Y = -(*particle).Direction.Y * description.AirResistance;
			
			Vector2D.Add(in acceleration, in airResistance, out acceleration);
			
			(*particle).Direction.X += acceleration.X * timeInSeconds;
			(*particle).Direction.Y += acceleration.Y * timeInSeconds;
			
			// Viscosity is raised to the step length in whole milliseconds. For example, 0.99 over
			// 16 ms gives about 0.851, and a step under 1 ms gives exponent 0.
			float viscosityFactor = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
			
			(*particle).Direction.X *= viscosityFactor;
			(*particle).Direction.Y *= viscosityFactor;
			
			(*particle).Position.X += (*particle).Direction.X * timeInSeconds;
			(*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
			
			(*particle).Position.X += description.Wind.X * timeInSeconds;
			(*particle).Position.Y += description.Wind.Y * timeInSeconds;
			
			(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
			
			// The drawn position is mixed toward BlendPosition by the fraction of life elapsed,
			// times the multiplier.
			float mixValue = (*particle).ElapsedTime / (*particle).LifeTime * description.BlendAlphaMultiplier;
			Vector2D.Mix(in (*particle).RenderPosition, in description.BlendPosition, mixValue, out (*particle).RenderPosition);
			
			Vector2D uv;
			
			// Maps the drawn position into the turbulence rectangle's unit square. Only points
			// inside [0,1) on both axes read the map.
			uv.X = ((*particle).RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
			uv.Y = ((*particle).RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;
			
			if (uv.X >= 0f && uv.Y >= 0f && uv.X < 1f && uv.Y < 1f)
			{
				// Turbulence ramps in linearly over the fade-in time and is clamped to full
				// strength afterwards.
				float minFactor = (*particle).ElapsedTime / description.TurbulenceFadeInTime;
				if (minFactor > 1f)
					minFactor = 1f;
				
				byte* colors = (byte*)(void*)(System.IntPtr)description.TurbulenceMapImage;
				
				// Reads single bytes from the map image at two pixel positions, the second with
				// the uv axes swapped.
				float x = colors[(int)(uv.X * description.TurbulenceMapImageSize.Width) + (int)(uv.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
				float y = colors[(int)(uv.Y * description.TurbulenceMapImageSize.Width) + (int)(uv.X * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
				
				x *= 1f / 255f;
				y *= 1f / 255f;
				
				// Byte 0 maps to -1 and byte 255 to +1, so mid-gray leaves the position almost
				// unchanged.
				uv.X = x * 2f - 1f;
				uv.Y = y * 2f - 1f;
				
				Vector2D.Multiply(in uv, description.TurbulenceAffectPosition * minFactor, out uv);
				
				Vector2D.Add(in (*particle).RenderPosition, in uv, out (*particle).RenderPosition);
				
				float factor = description.TurbulenceAffectSize * minFactor;
				
				x = (x * 2f - 1f) * factor;
				(*particle).RenderSizeX += x;
				// Render size is clamped at zero so turbulence cannot make it negative.
				if ((*particle).RenderSizeX < 0f)
					(*particle).RenderSizeX = 0f;
				
				y = (y * 2f - 1f) * factor;
				(*particle).RenderSizeY += y;
				if ((*particle).RenderSizeY < 0f)
					(*particle).RenderSizeY = 0f;
			}
		}
		
		/// <summary>
		/// Moves a particle to its next keyframe and sets per-second deltas that reach the target
		/// values exactly at that keyframe's start time. It returns false when the last keyframe is
		/// done and looping is off, there are fewer than two keyframes, or the lifetime is not
		/// positive.
		/// </summary>
		protected bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle7585864* particle)
		{
			if ((*particle).KeyFrameIndex >= emitter.KeyFrames.Length - 1)
			{
				if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || (*particle).LifeTime <= 0f)
					return false;
				
				(*particle).KeyFrameIndex = 0;
				(*particle).ElapsedTime = 0f;
			}
			
			// The update flags come from the keyframe being left, while the target values come
			// from the next one.
			ref KeyFrame2 keyFrame = ref emitter.KeyFrames[(*particle).KeyFrameIndex];
			ParticlesFlags flags = keyFrame.UpdateFlags;
			
			(*particle).KeyFrameIndex++;
			
			float t, factorized, variance;
			ref KeyFrame2 nextKeyFrame = ref emitter.KeyFrames[(*particle).KeyFrameIndex];
			// t is the reciprocal of the time left until the next keyframe. Example: lifetime 2,
			// next start 0.5 and elapsed 0 give t = 1, so moving ColorR from 0.2 to 1.0 gives a
			// delta of 0.8 per second.
			t = 1f / (nextKeyFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);
			
			// A channel whose flag is clear gets a zero delta and holds its value through this
			// segment.
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				variance = 1f - random.NextFloat() * 2f;
				factorized = nextKeyFrame.Color.R;
				(*particle).DeltaColorR = (factorized + nextKeyFrame.ColorVariance.R * variance - (*particle).ColorR) * t;
			}
			else
				(*particle).DeltaColorR = 0f;
			
			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				variance = 1f - random.NextFloat() * 2f;
				factorized = nextKeyFrame.Color.G;
				(*particle).DeltaColorG = (factorized + nextKeyFrame.ColorVariance.G * variance - (*particle).ColorG) * t;
			}
			else
				(*particle).DeltaColorG = 0f;
			
			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				variance = 1f - random.NextFloat() * 2f;
				factorized = nextKeyFrame.Color.B;
				(*particle).DeltaColorB = (factorized + nextKeyFrame.ColorVariance.B * variance - (*particle).ColorB) * t;
			}
			else
				(*particle).DeltaColorB = 0f;
			
			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				variance = 1f - random.NextFloat() * 2f;
				factorized = nextKeyFrame.Color.A;
				(*particle).DeltaColorA = (factorized + nextKeyFrame.ColorVariance.A * variance - (*particle).ColorA) * t;
			}
			else
				(*particle).DeltaColorA = 0f;
			
			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				variance = 1f - random.NextFloat() * 2f;
				(*particle).DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * variance - (*particle).SizeX) * t;
			}
			else
				(*particle).DeltaSizeX = 0f;
			
			if ((flags & ParticlesFlags.SizeY) != 0)
			{
				variance = 1f - random.NextFloat() * 2f;
				(*particle).DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * variance - (*particle).SizeY) * t;
			}
			else
				(*particle).DeltaSizeY = 0f;
			
			// The variance is drawn before the flag test, so one random value is used whichever
			// branch runs. Without the Frame flag, the frame speed is re-randomized from the
			// emitter settings.
			variance = 1f - random.NextFloat() * 2f;
			if ((flags & ParticlesFlags.Frame) != 0)
				(*particle).FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * variance - (*particle).Frame) * t;
			else
				(*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
			
			return true;
		}
	}
}
