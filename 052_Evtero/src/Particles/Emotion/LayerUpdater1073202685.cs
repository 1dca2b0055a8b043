/*
 * Advances one layer of particles per frame and spawns new ones. Update pins the layer's raw
 * particle bytes as Particle16236616 records and ages and integrates each live particle. When a
 * particle's segment ends, it moves to the next keyframe or is removed. Update then emits burst
 * and timed particles from the layer's emitter contexts. Each particle of this layer is paired by
 * index with an emitter context in BirthLayer, which is added, refreshed and removed alongside it
 * so that layer can emit from the particle. InitParticle sets starting values from keyframe 0,
 * NextKeyFrame sets per-second deltas toward the next keyframe, and StepParticle applies them with
 * the physics environment.
 */
namespace Evtero.Particles.Emotion
{
	using Evtero.Utils;
	/// <summary>
	/// Holds no state of its own; every value it reads or writes lives on the Layer, its BirthLayer
	/// and the particle records passed in.
	/// </summary>
	unsafe public class LayerUpdater1073202685 : LayerUpdater
	{
		/// <summary>
		/// Matches the record type that Update reads ParticlesData as.
		/// </summary>
		public unsafe override int ParticleSize
		{
			get
			{
				return sizeof(Particle16236616);
			}
		}
		/// <summary>
		/// Fills a fresh particle from the emitter and keyframe 0. The delta argument is the
		/// fraction of the frame since the particle's birth, and it places the emit point between
		/// the context's Position and PrevPosition. Values with variance use c = 1 - 2u for a
		/// random u, so u = 0 gives +1, u = 0.5 gives 0 and u = 1 gives -1. KeyFrameIndex is left
		/// at 0, so callers follow this with NextKeyFrame to get the deltas.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
		{
			Vector2D l;
			ref Emitter emitter = ref layer.Emitter;
			float c = 1f - random.NextFloat() * 2f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * c;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0F;
			Vector2D temp;
			// EmitPosition = Position + (PrevPosition - Position) * delta: delta 0 gives the
			// current position, delta 1 the previous one, and 0.25 a quarter of the way back.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out temp);
			Vector2D.Multiply(in temp, delta, out temp);
			Vector2D.Add(in emitterContext.Position, in temp, out particle->EmitPosition);
			// The emitter function's local offset gets a random position jitter and the emitter's
			// offset from origin before it is transformed.
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out Vector2D d);
			// l keeps the two raw random values so the color mask below is sampled at the same
			// relative spot as the position jitter.
			l.X = random.NextFloat();
			d.X += (l.X * 2F - 1F) * emitter.PositionVariance.X;
			d.X += emitter.EmitterPosition.X - origin.X;
			l.Y = random.NextFloat();
			d.Y += (l.Y * 2F - 1F) * emitter.PositionVariance.Y;
			d.Y += emitter.EmitterPosition.Y - origin.Y;
			// Position is the offset from EmitPosition after the 2x2 transform (X' = A*x + B*y, Y'
			// = C*x + D*y); RenderPosition is their sum.
			particle->Position.X = transform.A * d.X + transform.B * d.Y;
			particle->Position.Y = transform.C * d.X + transform.D * d.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			c = 1f - random.NextFloat() * 2f;
			// The launch angle is in degrees; it becomes a unit vector, is rotated by the same
			// transform and is then scaled by speed.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * c), out float cos, out float sin);
			particle->Direction.X = transform.A * cos + transform.B * sin;
			particle->Direction.Y = transform.C * cos + transform.D * sin;
			c = 1f - random.NextFloat() * 2f;
			float speed = emitter.Speed + emitter.SpeedVariance * c;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;
			c = 1f - random.NextFloat() * 2f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * c;
			c = 1f - random.NextFloat() * 2f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * c;
			// Inherited velocity is added after the transform, so the context's Direction is taken
			// as already being in this space.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
			// Maps l to a pixel in the color mask, read as one 32-bit value per pixel in rows of
			// Width pixels.
			int maskRawX = (int)(l.X * (emitter.ColorMaskImageSize.Width - 1));
			int maskRawY = (int)(l.Y * (emitter.ColorMaskImageSize.Height - 1));
			uint* maskPtr = (uint*)emitter.ColorMaskImage;
			maskPtr += maskRawX + maskRawY * emitter.ColorMaskImageSize.Width;
			Color maskColor = new Color(*maskPtr);
			// Each byte channel times 0.003921569 (1/255) lands in 0..1, so 255 gives 1 and 0
			// gives 0.
			ColorF mask = new ColorF(maskColor.R * 0.003921569F, maskColor.G * 0.003921569F, maskColor.B * 0.003921569F, maskColor.A * 0.003921569F);
			// Each channel is keyframe 0's color times the mask, lerped toward the context's color
			// by ColorInheritance (0 keeps the keyframe color, 1 takes the context's), plus random
			// variance. The mask is stored so NextKeyFrame applies it to later targets too.
			c = 1f - random.NextFloat() * 2f;
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorMaskR = mask.R;
			particle->ColorR *= mask.R;
			particle->ColorR = particle->ColorR * (1F - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * c;
			c = 1f - random.NextFloat() * 2f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorMaskG = mask.G;
			particle->ColorG *= mask.G;
			particle->ColorG = particle->ColorG * (1F - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * c;
			c = 1f - random.NextFloat() * 2f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorMaskB = mask.B;
			particle->ColorB *= mask.B;
			particle->ColorB = particle->ColorB * (1F - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * c;
			c = 1f - random.NextFloat() * 2f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorMaskA = mask.A;
			particle->ColorA *= mask.A;
			particle->ColorA = particle->ColorA * (1F - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * c;
			c = 1f - random.NextFloat() * 2f;
			// Size uses the same blend with SizeInheritance but no mask. RenderSize starts equal
			// to it because StepParticle adds turbulence only to the render copy.
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1F - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * c;
			particle->RenderSizeX = particle->SizeX;
			c = 1f - random.NextFloat() * 2f;
			particle->SizeY = layer.KeyFrames[0].Size.Y;
			particle->SizeY = particle->SizeY * (1F - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
			particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * c;
			particle->RenderSizeY = particle->SizeY;
			c = 1f - random.NextFloat() * 2f;
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * c;
			c = 1f - random.NextFloat() * 2f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * c;
			c = 1f - random.NextFloat() * 2f;
			// NextKeyFrame replaces this FrameSpeed whenever it returns true, and callers run it
			// right after.
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * c;
		}
		/// <summary>
		/// frameTime is in milliseconds. The work runs in three passes over the pinned buffer:
		/// existing particles, then burst emission of each context's pending EmitParticleCount,
		/// then timed emission driven by EmissionRate. New particles are appended at index
		/// ParticlesCount.
		/// </summary>
		public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// Milliseconds to seconds: 16 ms becomes 0.016 s, and its inverse, 62.5, turns
			// leftover seconds into a fraction of the frame.
			float timeInSeconds = frameTime * 0.001f;
			float inverseTimeInSeconds = 1F / timeInSeconds;
			layer.ElapsedTime += timeInSeconds;
			fixed (byte* particles = layer.ParticlesData)
			{
				Particle16236616* particlesPtr = (Particle16236616*)particles;
				Layer birthLayer = layer.BirthLayer;
				// Scaled gravity and wind plus the layer time live in one stack record shared by
				// every StepParticle call this frame.
				PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
				physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// ProcessLifeTime adds the frame time and tells whether the particle is still
					// before the start of the keyframe it is heading to.
					if (ProcessLifeTime(&particlesPtr[i], layer.KeyFrames, timeInSeconds))
						StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particlesPtr[i], timeInSeconds);
					else
					{
						// When the segment ends, the particle either moves on to the next keyframe
						// or is dropped. Dropping removes its paired context and copies the last
						// particle into slot i. The --i makes the loop visit that moved particle.
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesPtr[i]))
						{
							birthLayer.RemoveEmitter(i);
							layer.ParticlesCount--;
							particlesPtr[i] = particlesPtr[layer.ParticlesCount];
						}
						else
						{
							// The same particle is retried after advancing. This subtraction
							// cancels the time that the retry's ProcessLifeTime adds again, so a
							// particle can cross several keyframes in one frame without aging
							// twice.
							particlesPtr[i].ElapsedTime -= timeInSeconds;
						}
						--i;
						continue;
					}
					// Refreshes the paired context from the stepped particle; PrevPosition keeps
					// last frame's position for that context's InitParticle interpolation.
					ref EmitterContext birthEmitterContext = ref birthLayer.EmitterContexts[i];
					birthEmitterContext.PrevPosition = birthEmitterContext.Position;
					birthEmitterContext.Position = particlesPtr[i].RenderPosition;
					birthEmitterContext.Direction = particlesPtr[i].Direction;
					birthEmitterContext.Color.R = particlesPtr[i].ColorR;
					birthEmitterContext.Color.G = particlesPtr[i].ColorG;
					birthEmitterContext.Color.B = particlesPtr[i].ColorB;
					birthEmitterContext.Color.A = particlesPtr[i].ColorA;
					birthEmitterContext.Size.X = particlesPtr[i].RenderSizeX;
					birthEmitterContext.Size.Y = particlesPtr[i].RenderSizeY;
				}
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// Emission stops at the lower of the environment's ParticleLimit and the layer's
				// Capacity.
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (particleLimit > layer.Capacity)
					particleLimit = layer.Capacity;
				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref EmitterContext emitterContext = ref emitterContexts[i];
					// In the burst pass, pending particles are placed at the context's current
					// position (delta 0) and are not stepped this frame. When the limit is hit,
					// the rest stays in EmitParticleCount for a later frame.
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						InitParticle(random, layer, ref emitterContext, in origin, in transform, &particlesPtr[layer.ParticlesCount], 0F);
						NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesPtr[layer.ParticlesCount]);
						// The new paired context starts with the particle's position as both
						// Position and PrevPosition and with the birth layer's initial burst
						// count. A probability roll sets ElapsedTime: 0 lets it emit over time,
						// while float.MinValue stays below zero so the timed pass skips it.
						ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();
						birthEmitterContext.Position = particlesPtr[layer.ParticlesCount].RenderPosition;
						birthEmitterContext.PrevPosition = birthEmitterContext.Position;
						birthEmitterContext.Direction = particlesPtr[layer.ParticlesCount].Direction;
						birthEmitterContext.Color.R = particlesPtr[layer.ParticlesCount].ColorR;
						birthEmitterContext.Color.G = particlesPtr[layer.ParticlesCount].ColorG;
						birthEmitterContext.Color.B = particlesPtr[layer.ParticlesCount].ColorB;
						birthEmitterContext.Color.A = particlesPtr[layer.ParticlesCount].ColorA;
						birthEmitterContext.Size.X = particlesPtr[layer.ParticlesCount].RenderSizeX;
						birthEmitterContext.Size.Y = particlesPtr[layer.ParticlesCount].RenderSizeY;
						birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
						birthEmitterContext.EmitCount = 0F;
						birthEmitterContext.LifeTime = particlesPtr[layer.ParticlesCount].LifeTime;
						birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0F : float.MinValue;
						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}
				ref EmitterEnvironment renderenEnvironment = ref layer.EmitterEnvironment;
				// EmissionRate is used as seconds per particle: each particle consumes that much
				// of the accumulated EmitCount.
				float emissionRate = renderenEnvironment.EmissionRate;
				if (emissionRate > 0F)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[i];
						float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0) continue;
						// Duration -1 means no end; otherwise timed emission stops once the
						// context is older than Duration.
						if (renderenEnvironment.Duration == -1F || elapsedTime <= renderenEnvironment.Duration)
						{
							// A window narrower than the full life is checked against the
							// context's LifeTime. With LifeTime 2, start 0.25 and end 0.5, the
							// context emits only while ElapsedTime is between 0.5 and 1. Outside
							// the window EmitCount is not advanced, so no time builds up.
							if (renderenEnvironment.StartEmitTimePercent != 0F || renderenEnvironment.EndEmitTimePercent != 1F)
							{
								float startEmitTime = renderenEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
								float endEmitTime = renderenEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
								if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
									continue;
							}
							// Example: EmitCount 0.01, frame 0.016 and rate 0.01 give 0.026. The
							// first particle leaves 0.016, so delta 1 puts it at PrevPosition and
							// it ages a full frame. The second leaves 0.006 and gets delta 0.375.
							// The remaining 0.006 is kept for the next frame.
							float emitCount = emitterContext.EmitCount + timeInSeconds;
							while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
							{
								emitCount -= emissionRate;
								InitParticle(random, layer, ref emitterContext, in origin, in transform, &particlesPtr[layer.ParticlesCount], emitCount * inverseTimeInSeconds);
								NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesPtr[layer.ParticlesCount]);
								// The particle is aged by its leftover time. If that time passes a
								// keyframe, the particle moves on to its next keyframe as a live
								// particle does, and it is not counted only when NextKeyFrame ends
								// it.
								bool kept = ProcessLifeTime(&particlesPtr[layer.ParticlesCount], layer.KeyFrames, emitCount);
								while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesPtr[layer.ParticlesCount]))
									kept = ProcessLifeTime(&particlesPtr[layer.ParticlesCount], layer.KeyFrames, 0);
								if (kept)
								{
									// PrevPosition is set before the partial step so the paired
									// context sees the particle's motion over the time it has
									// lived this frame.
									ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();
									birthEmitterContext.PrevPosition = particlesPtr[layer.ParticlesCount].RenderPosition;
									StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particlesPtr[layer.ParticlesCount], emitCount);
									birthEmitterContext.Position = particlesPtr[layer.ParticlesCount].RenderPosition;
									birthEmitterContext.Direction = particlesPtr[layer.ParticlesCount].Direction;
									birthEmitterContext.Color.R = particlesPtr[layer.ParticlesCount].ColorR;
									birthEmitterContext.Color.G = particlesPtr[layer.ParticlesCount].ColorG;
									birthEmitterContext.Color.B = particlesPtr[layer.ParticlesCount].ColorB;
									birthEmitterContext.Color.A = particlesPtr[layer.ParticlesCount].ColorA;
									birthEmitterContext.Size.X = particlesPtr[layer.ParticlesCount].RenderSizeX;
									birthEmitterContext.Size.Y = particlesPtr[layer.ParticlesCount].RenderSizeY;
									birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
									// Starting the accumulator at emitCount minus the frame time
									// means one more frame time of the same length brings it to
									// emitCount, the time the particle has lived.
									birthEmitterContext.EmitCount = emitCount - timeInSeconds;
									birthEmitterContext.LifeTime = particlesPtr[layer.ParticlesCount].LifeTime;
									birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0F : float.MinValue;
									layer.ParticlesCount++;
								}
							}
							// This is reached only when the particle limit stopped the loop. The
							// backlog is cut to under one period: 0.035 with rate 0.01 becomes
							// 0.005.
							if (emitCount >= emissionRate)
								emitCount %= emissionRate;
							emitterContext.EmitCount = emitCount;
						}
					}
				}
			}
		}
		/// <summary>
		/// Adds the time and reports whether ElapsedTime is still below the start time of the
		/// keyframe at KeyFrameIndex, which after NextKeyFrame is the one being approached. With
		/// StartTimePercent 0.5 and LifeTime 2, it turns false once ElapsedTime reaches 1.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}
		/// <summary>
		/// Scales gravity and wind by the caller's scale once per frame so StepParticle uses the
		/// scaled values.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}
		/// <summary>
		/// Integrates one particle over timeInSeconds: keyframe deltas first, then forces, velocity
		/// and position, and finally render-only effects. Velocity is updated before position, so
		/// the new velocity moves the particle in the same step.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle16236616* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->SizeY += particle->DeltaSizeY * timeInSeconds;
			particle->RenderSizeY = particle->SizeY;
			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			particle->Frame += timeInSeconds * particle->FrameSpeed;
			Vector2D accelerate = Vector2D.Zero, temp;
			// Radial and tangential acceleration point along the offset from the emit point and at
			// right angles to it. At zero offset that direction is undefined, so both are skipped.
			if (particle->Position.X != 0F || particle->Position.Y != 0F)
			{
				Vector2D.Normalize(in particle->Position, out Vector2D n);
				Vector2D t = new Vector2D(n.Y, -n.X);

				n.X *= particle->RadialAccel;
				n.Y *= particle->RadialAccel;
				t.X *= particle->TangentialAccel;
				t.Y *= particle->TangentialAccel;

				accelerate.X = n.X + t.X;
				accelerate.Y = n.Y + t.Y;
			}
			accelerate.X += context->Gravity.X;
			accelerate.Y += context->Gravity.Y;
			// The magnetic pull grows with the distance from the particle's unblended world
			// position to MagneticPoint. Air resistance opposes velocity in proportion to it.
			temp.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			temp.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(in accelerate, in temp, out accelerate);
			temp.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			temp.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(in accelerate, in temp, out accelerate);

			particle->Direction.X += accelerate.X * timeInSeconds;
			particle->Direction.Y += accelerate.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			// Wind shifts position directly and never enters velocity, so it builds up no speed.
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;
			// RenderPosition is rebuilt from EmitPosition and Position every step, so the blend
			// and turbulence below never accumulate across frames.
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			// The blend factor rises with the life fraction; BlendAlphaMultiplier 0 leaves the
			// position untouched.
			float t0 = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, t0, out particle->RenderPosition);
			// The turbulence map is sampled at the render position, drifted by TurbulenceEvolution
			// over layer time, and tiled mirrored: negatives are folded by absolute value and odd
			// tiles are flipped. With Width 100, raw 250 is tile 2 and reads column 50, while raw
			// 130 is tile 1 and reads 99 - 30 = 69.
			int mapRawX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
			int mapRawY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
			mapRawX = mapRawX < 0 ? -mapRawX : mapRawX;
			mapRawY = mapRawY < 0 ? -mapRawY : mapRawY;
			int mapWrapCountX = mapRawX / physicsEnvironment.TurbulenceMapImageSize.Width;
			int mapWrapCountY = mapRawY / physicsEnvironment.TurbulenceMapImageSize.Height;
			int mapX = mapRawX - mapWrapCountX * physicsEnvironment.TurbulenceMapImageSize.Width;
			int mapY = mapRawY - mapWrapCountY * physicsEnvironment.TurbulenceMapImageSize.Height;
			mapX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (mapX << 1)) * (mapWrapCountX & 1);
			mapY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (mapY << 1)) * (mapWrapCountY & 1);
			// Turbulence fades in over TurbulenceFadeInTime seconds of particle age and stays at
			// full strength after that.
			float t1 = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
			if (t1 > 1F) t1 = 1F;
			byte* mapPtr = (byte*)physicsEnvironment.TurbulenceMapImage;
			Vector2D affect;
			// The map holds one byte per pixel. X reads row mapY and Y reads the vertically
			// mirrored row, so the two axes get different values from one map.
			affect.X = *(mapPtr + mapX + mapY * physicsEnvironment.TurbulenceMapImageSize.Width);
			affect.Y = *(mapPtr + mapX + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - mapY) * physicsEnvironment.TurbulenceMapImageSize.Width);
			// Multiplying by 0.007843138 (2/255) and then subtracting 1 maps a byte to -1..1: 0
			// gives -1 and 255 gives 1.
			Vector2D.Multiply(in affect, 0.007843138F, out affect);
			Vector2D.Subtract(in affect, 1F, out affect);
			Vector2D.Multiply(in affect, physicsEnvironment.TurbulenceAffectPosition * t1, out Vector2D affectPosition);
			Vector2D.Add(in particle->RenderPosition, in affectPosition, out particle->RenderPosition);
			float affectSize = physicsEnvironment.TurbulenceAffectSize * t1;
			// Turbulence changes only the render size, which is clamped at zero.
			particle->RenderSizeX += affect.X * affectSize;
			if (particle->RenderSizeX < 0F) particle->RenderSizeX = 0F;
			particle->RenderSizeY += affect.Y * affectSize;
			if (particle->RenderSizeY < 0F) particle->RenderSizeY = 0F;
		}
		/// <summary>
		/// Moves the particle to its next keyframe and sets per-second deltas that reach that
		/// keyframe's values exactly at its start time. At the last keyframe it returns false if
		/// looping is off, there are fewer than two keyframes, or LifeTime is not positive. Looping
		/// restarts at index 0 with ElapsedTime 0 but keeps the current values as the start.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
		{
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0F)
					return false;
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0F;
			}
			ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
			// Flags come from the keyframe being left, so that keyframe decides which attributes
			// animate over the coming segment. Unflagged attributes get a zero delta and hold.
			ParticlesFlags flags = keyFrame.UpdateFlags;
			particle->KeyFrameIndex++;
			ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
			// salar is one over the time left until the next keyframe. With LifeTime 2,
			// StartTimePercent 0.5 and ElapsedTime 0.2 it is 1.25, so alpha going from 1 to 0 gets
			// delta -1.25 per second and reaches 0 after 0.8 s.
			float salar = 1F / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime), r;
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				r = 1F - random.NextFloat() * 2F;
				// The target color is multiplied by the mask stored at birth, which keeps the
				// mask's tint in every segment.
				float temp = nextKeyFrame.Color.R * particle->ColorMaskR;
				particle->DeltaColorR = (temp + nextKeyFrame.ColorVariance.R * r - particle->ColorR) * salar;
			}
			else
				particle->DeltaColorR = 0F;
			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				r = 1F - random.NextFloat() * 2F;
				float temp = nextKeyFrame.Color.G * particle->ColorMaskG;
				particle->DeltaColorG = (temp + nextKeyFrame.ColorVariance.G * r - particle->ColorG) * salar;
			}
			else
				particle->DeltaColorG = 0F;
			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				r = 1F - random.NextFloat() * 2F;
				float temp = nextKeyFrame.Color.B * particle->ColorMaskB;
				particle->DeltaColorB = (temp + nextKeyFrame.ColorVariance.B * r - particle->ColorB) * salar;
			}
			else
				particle->DeltaColorB = 0F;
			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				r = 1F - random.NextFloat() * 2F;
				float temp = nextKeyFrame.Color.A * particle->ColorMaskA;
				particle->DeltaColorA = (temp + nextKeyFrame.ColorVariance.A * r - particle->ColorA) * salar;
			}
			else
				particle->DeltaColorA = 0F;
			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				r = 1F - random.NextFloat() * 2F;
				particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * r - particle->SizeX) * salar;
			}
			else
				particle->DeltaSizeX = 0F;
			if ((flags & ParticlesFlags.SizeY) != 0)
			{
				r = 1F - random.NextFloat() * 2F;
				particle->DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * r - particle->SizeY) * salar;
			}
			else
				particle->DeltaSizeY = 0F;
			if ((flags & ParticlesFlags.Rotate) != 0)
			{
				r = 1F - random.NextFloat() * 2F;
				particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * r - particle->Rotate) * salar;
			}
			else
				particle->DeltaRotate = 0F;
			// This random value is drawn whether or not the Frame flag is set. It feeds either the
			// target frame or a new FrameSpeed.
			r = 1F - random.NextFloat() * 2F;
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * r - particle->Frame) * salar;
			}
			else
			{
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r;
			}
			return true;
		}
	}
}
