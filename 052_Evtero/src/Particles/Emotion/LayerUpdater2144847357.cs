/*
 * Animates one layer of a two-level particle system: this layer's particles are born from emitter
 * contexts the layer holds, and each live particle in turn drives one emitter context in the
 * layer's BirthLayer. Update converts the frame time from milliseconds to seconds, moves each
 * particle through its keyframe segments with StepParticle's physics, removes expired particles by
 * swapping in the last one, and copies each survivor's position, velocity, color and size into its
 * BirthLayer context. It then emits new particles, first each context's pending burst count and
 * then by a per-context time accumulator, setting each up with InitParticle and NextKeyFrame and
 * giving it a fresh BirthLayer context. Particles are raw Particle14139464 structs in the pinned
 * layer.ParticlesData buffer, and the code reads BirthLayer context i for particle i, so particles
 * and contexts are always added and removed together.
 */
using Evtero.Utils;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2144847357 : LayerUpdater
    {
        /// <summary>
        /// Update reads layer.ParticlesData as an array of Particle14139464, so each particle
        /// record takes this many bytes.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle14139464);
        
		/// <summary>
		/// Fills one particle slot from the emitter settings, keyframe 0 and the emitter context
		/// that spawns it. delta picks the birth point on the segment from Position back to
		/// PrevPosition: 0 gives Position, and 0.25 gives a point a quarter of the way toward
		/// PrevPosition. Each randomised property is base + variance·r with r = 1 − 2·NextFloat, so
		/// a draw of 0.25 gives r = 0.5. Only keyframe 0 values are set here; the rates toward
		/// keyframe 1 come from the NextKeyFrame call that follows each InitParticle in Update.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
		{
			Vector2D randomPos = default;
			ref var emitter = ref layer.Emitter;
			float r = 1.0f - random.NextFloat() * 2.0f;

			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * r;
			// Index 0 and elapsed time 0 are the state NextKeyFrame expects; it moves the index to
			// 1 and computes rates toward that keyframe.
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;

			Vector2D emitterDelta = default;
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterDelta);
			Vector2D.Multiply(in emitterDelta, delta, out emitterDelta);

			// EmitPosition stays fixed for the particle's life; Position is an offset from it that
			// StepParticle integrates, and RenderPosition is their sum.
			Vector2D.Add(in emitterContext.Position, in emitterDelta, out particle->EmitPosition);

			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out var newPos);

			// randomPos keeps the raw X and Y draws, which scale the position variance here and
			// later pick the color-mask pixel, so a jittered position and its mask color come from
			// the same draw.
			randomPos.X = random.NextFloat();
			newPos.X += (randomPos.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			newPos.X += emitter.EmitterPosition.X - origin.X;

			randomPos.Y = random.NextFloat();
			newPos.Y += (randomPos.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			newPos.Y += emitter.EmitterPosition.Y - origin.Y;

			// The offset goes through the 2×2 matrix (A B / C D) with no translation; origin was
			// already subtracted above.
			particle->Position.X = transform.A * newPos.X + transform.B * newPos.Y;
			particle->Position.Y = transform.C * newPos.X + transform.D * newPos.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			r = 1.0f - random.NextFloat() * 2.0f;
			// The angle in degrees becomes a unit vector, which the same matrix rotates and scales
			// before the speed is applied.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * r), out var x, out var y);
			particle->Direction.X = transform.A * x + transform.B * y;
			particle->Direction.Y = transform.C * x + transform.D * y;

			r = 1.0f - random.NextFloat() * 2.0f;
			var speed = emitter.Speed + emitter.SpeedVariance * r;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			r = 1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * r;

			r = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * r;

			// Inherited velocity is added after the speed scaling, so only SpeedInheritance
			// weights the context's Direction.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			// The mask is read as 32-bit pixels, row-major with ColorMaskImageSize.Width pixels
			// per row. Example: with a 64-pixel-wide mask and randomPos.X of 0.5, the column is
			// (int)(0.5 × 63) = 31.
			int colorMapPointX = (int)(randomPos.X * (emitter.ColorMaskImageSize.Width - 1));
			int colorMapPointY = (int)(randomPos.Y * (emitter.ColorMaskImageSize.Height - 1));
			uint* colorArgbMapPtr = (uint*)(nint)emitter.ColorMaskImage;
			colorArgbMapPtr += colorMapPointX + colorMapPointY * emitter.ColorMaskImageSize.Width;

			var colorFromMask = new Color(*colorArgbMapPtr);
			var colorMask = new ColorF(
				colorFromMask.R * Color.ColorMaskByteToFloat,
				colorFromMask.G * Color.ColorMaskByteToFloat,
				colorFromMask.B * Color.ColorMaskByteToFloat,
				colorFromMask.A * Color.ColorMaskByteToFloat);

			r = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorR = layer.KeyFrames[0].Color.R;
			// The mask factor is stored so NextKeyFrame can multiply later keyframe targets by the
			// same value. The inheritance blend follows: base 0.8, context 0.4 and
			// ColorInheritance 0.25 give 0.8 × 0.75 + 0.4 × 0.25 = 0.7, before the variance is
			// added.
			particle->ColorMaskR = colorMask.R;
			particle->ColorR *= colorMask.R;
			particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * r;

			r = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorMaskG = colorMask.G;
			particle->ColorG *= colorMask.G;
			particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * r;

			r = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorMaskB = colorMask.B;
			particle->ColorB *= colorMask.B;
			particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * r;

			r = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorMaskA = colorMask.A;
			particle->ColorA *= colorMask.A;
			particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * r;

			r = 1.0f - random.NextFloat() * 2.0f;
			// Only the X size is kept; it takes the same inheritance blend as color but no mask,
			// and RenderSizeX starts equal to it until StepParticle adds turbulence.
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * r;
			particle->RenderSizeX = particle->SizeX;

			r = 1.0f - random.NextFloat() * 2.0f;
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * r;

			r = 1.0f - random.NextFloat() * 2.0f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * r;

			r = 1.0f - random.NextFloat() * 2.0f;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r;
		}

		/// <summary>
		/// frameTime is in milliseconds, so 16 ms becomes 0.016 s. inverseTimeInSeconds turns an
		/// emission's leftover time into InitParticle's delta.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			const float toSeconds = 1.0f / 1000.0f;
			float timeInSeconds = frameTime * toSeconds;
			float inverseTimeInSeconds = 1.0f / timeInSeconds;

			// The layer's running time drives the drift of the turbulence map in StepParticle
			// through physicsContext.
			layer.ElapsedTime += timeInSeconds;

			fixed(byte* particlesBytePtr = layer.ParticlesData)
			{
				var particles = (Particle14139464*)particlesBytePtr;
				var parentLayer = layer.BirthLayer;

				// Gravity and wind are scaled by scale once per frame and shared by every
				// StepParticle call of this update.
				PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
				physicsContext->ElapsedTime = layer.ElapsedTime;

				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// ProcessLifeTime adds the frame time and reports whether the particle is
					// still before the start of the keyframe it is heading to.
					if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
					{
						StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + i, timeInSeconds);
					}
					else
					{
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i))
						{
							// Swap-remove: the last particle moves into slot i while BirthLayer
							// context i is removed at the same index. The moved particle has not
							// been processed this frame, which is why i is revisited.
							parentLayer.RemoveEmitter(i);

							--layer.ParticlesCount;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// The particle is revisited below and ProcessLifeTime adds the frame
							// time again; subtracting it here keeps the frame from being counted
							// twice. After a loopback reset this leaves elapsed time at 0 on the
							// revisit.
							particles[i].ElapsedTime -= timeInSeconds;
						}

						--i;
						continue;
					}

					ref var emitterContext = ref parentLayer.EmitterContexts[i];
					// PrevPosition keeps last frame's position so the BirthLayer can place births
					// along the path travelled during this frame.
					emitterContext.PrevPosition = emitterContext.Position;
					emitterContext.Position = particles[i].RenderPosition;
					emitterContext.Direction = particles[i].Direction;
					emitterContext.Color.R = particles[i].ColorR;
					emitterContext.Color.G = particles[i].ColorG;
					emitterContext.Color.B = particles[i].ColorB;
					emitterContext.Color.A = particles[i].ColorA;
					emitterContext.Size.X = particles[i].RenderSizeX;
				}

				// Prepare runs once, before any Emit call of this frame.
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				var emitterContexts = layer.EmitterContexts;
				uint particlesLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				// Capping at Capacity keeps the write position particles + ParticlesCount below
				// Capacity even when the configured limit is larger.
				if(particlesLimit > layer.Capacity)
				{
					particlesLimit = layer.Capacity;
				}
				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref var emitContext = ref emitterContexts[i];
					// Burst emission places particles at the current position (delta 0) with no
					// ageing. EmitParticleCount is spent one per particle; if the limit stops the
					// loop, the rest stays in the context and is emitted in later frames.
					while(emitContext.EmitParticleCount > 0 && layer.ParticlesCount < particlesLimit)
					{
						InitParticle(random, layer, ref emitContext, in origin, in transform, particles + layer.ParticlesCount, 0);
						NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

						// The new particle's context is appended in step with ParticlesCount;
						// PrevPosition equals Position, so its first frame has no segment to
						// interpolate along.
						ref var particleContext = ref parentLayer.AddEmitter();
						particleContext.Position = particles[layer.ParticlesCount].RenderPosition;
						particleContext.PrevPosition = particleContext.Position;
						particleContext.Direction = particles[layer.ParticlesCount].Direction;
						particleContext.Color.R = particles[layer.ParticlesCount].ColorR;
						particleContext.Color.G = particles[layer.ParticlesCount].ColorG;
						particleContext.Color.B = particles[layer.ParticlesCount].ColorB;
						particleContext.Color.A = particles[layer.ParticlesCount].ColorA;
						particleContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
						particleContext.EmitParticleCount = parentLayer.EmitterEnvironment.InitialParticleCount;
						particleContext.EmitCount = 0;
						particleContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
						// The probability roll is made once per context: with EmitProbability 0.3,
						// a draw of 0.5 sets float.MinValue, and adding frame times keeps it below
						// zero, so the timed loop below skips it.
						particleContext.ElapsedTime = random.NextFloat() <= parentLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

						++layer.ParticlesCount;
						--emitContext.EmitParticleCount;
					}
				}

				ref var emitterEnvironment = ref layer.EmitterEnvironment;
				// EmissionRate is the time between emissions: the accumulator is compared with it
				// and reduced by it per particle, so 0.1 means one particle per 0.1 s, and 0 or
				// less turns timed emission off.
				float emissionRate = emitterEnvironment.EmissionRate;

				if(emissionRate > 0.0f)
				{
					for(int i = 0; i < layer.EmittersCount; i++)
					{
						ref var emitContext = ref emitterContexts[i];
						float elapsedTime = emitContext.ElapsedTime += timeInSeconds;
						// A context that failed its probability roll never emits over time.
						if(elapsedTime < 0) continue;

						// Duration -1 means no end; otherwise timed emission stops once the
						// context's elapsed time passes Duration.
						if(emitterEnvironment.Duration == -1.0f || elapsedTime <= emitterEnvironment.Duration)
						{
							//StartEmitTimePercent and EndEmitTimePercent
							if(emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
							{
								// The window is a fraction of the context's lifetime: LifeTime 4
								// with percents 0.25 and 0.5 allows emission only from 1 s to 2 s.
								float currentParticleLifeTime = emitterEnvironment.StartEmitTimePercent * emitContext.LifeTime;
								float particleDeathTime = emitterEnvironment.EndEmitTimePercent * emitContext.LifeTime;

								if(emitContext.ElapsedTime < currentParticleLifeTime || emitContext.ElapsedTime > particleDeathTime)
								{
									continue;
								}
							}

							// EmitCount holds time carried over from earlier frames. Example:
							// frame 0.05 s, carried 0.08, rate 0.1: the total 0.13 allows one
							// particle with 0.03 left, which gives delta 0.6 and ages that
							// particle by 0.03 s.
							float elapsedEmissionTime = emitContext.EmitCount + timeInSeconds;
							while(elapsedEmissionTime >= emissionRate && layer.ParticlesCount < particlesLimit)
							{
								elapsedEmissionTime -= emissionRate;

								InitParticle(random, layer, ref emitContext, in origin, in transform, particles + layer.ParticlesCount, (elapsedEmissionTime) * inverseTimeInSeconds);
								NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

								// The new particle is aged and stepped by the leftover time, as if
								// born that long ago in this frame. If that passes a keyframe, it
								// moves on to its next keyframe as a live particle does, and it is
								// not counted only when NextKeyFrame ends it.
								bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, elapsedEmissionTime);
								while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
									kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
								// When the particle is not kept, ParticlesCount is not advanced,
								// so the next emission reuses the slot.
								if (kept)
								{
									ref var particleContext = ref parentLayer.AddEmitter();
									// PrevPosition is taken before the step, so the new context
									// spans the movement made during the leftover time.
									particleContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

									StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + layer.ParticlesCount, elapsedEmissionTime);

									particleContext.Position = particles[layer.ParticlesCount].RenderPosition;
									particleContext.Direction = particles[layer.ParticlesCount].Direction;
									particleContext.Color.R = particles[layer.ParticlesCount].ColorR;
									particleContext.Color.G = particles[layer.ParticlesCount].ColorG;
									particleContext.Color.B = particles[layer.ParticlesCount].ColorB;
									particleContext.Color.A = particles[layer.ParticlesCount].ColorA;
									particleContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
									particleContext.EmitParticleCount = parentLayer.EmitterEnvironment.InitialParticleCount;
									// Leftover minus the frame time: once a frame time equal to
									// this one is added back, the accumulator equals the time this
									// particle was aged by.
									particleContext.EmitCount = elapsedEmissionTime - timeInSeconds;
									particleContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
									particleContext.ElapsedTime = random.NextFloat() <= parentLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

									++layer.ParticlesCount;
								}
							}

							// Reached only when the limit ended the loop; the modulo drops the
							// backlog, so a carried 0.35 with rate 0.1 keeps 0.05 instead of
							// emitting three more later.
							if(elapsedEmissionTime >= emissionRate)
							{
								elapsedEmissionTime = elapsedEmissionTime % emissionRate;
							}

							emitContext.EmitCount = elapsedEmissionTime;
						}
					}
				}
			}
		}

		/// <summary>
		/// KeyFrameIndex points at the keyframe being approached, so its StartTimePercent ×
		/// LifeTime is the end of the current segment: LifeTime 2 and StartTimePercent 0.5 end it
		/// at 1 s, and the result is false from then on.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;

			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Advances one particle by timeInSeconds. Keyframe properties move linearly at the rates
		/// NextKeyFrame set. Velocity is updated from the forces first and position then uses the
		/// new velocity; wind moves position directly and never becomes velocity. RenderPosition is
		/// rebuilt from EmitPosition + Position and then gets blend, path and turbulence offsets
		/// that are not fed back into Position.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D adjustment = Vector2D.Zero;

			// Radial and tangential acceleration need a direction away from the emit point; at
			// zero offset there is none, so only the other forces apply.
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				Vector2D radial;
				Vector2D.Normalize(in particle->Position, out radial);
				// (y, −x) is the radial unit vector turned a quarter turn, so it is perpendicular
				// to it.
				Vector2D tangential = new Vector2D(radial.Y, -radial.X);

				radial.X *= particle->RadialAccel;
				radial.Y *= particle->RadialAccel;

				tangential.X *= particle->TangentialAccel;
				tangential.Y *= particle->TangentialAccel;

				adjustment.X = radial.X + tangential.X;
				adjustment.Y = radial.Y + tangential.Y;
			}

			adjustment.X += context->Gravity.X;
			adjustment.Y += context->Gravity.Y;

			Vector2D magneticAdjustment;
			// The pull grows with the distance from the particle's absolute position (EmitPosition
			// + Position) to MagneticPoint.
			magneticAdjustment.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			magneticAdjustment.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(in adjustment, in magneticAdjustment, out adjustment);
			
			Vector2D airResistanceAdjustment;
			// Air resistance opposes the current velocity in proportion to it.
			airResistanceAdjustment.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			airResistanceAdjustment.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(in adjustment, in airResistanceAdjustment, out adjustment);

			particle->Direction.X += adjustment.X * timeInSeconds;
			particle->Direction.Y += adjustment.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			//BlendPosition
			float blendPositionMultiplier = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendPositionMultiplier, out particle->RenderPosition);

			//Path
			float normalizedTime = particle->ElapsedTime / particle->LifeTime;
			Vector2D.CubicBezierInterpolation(
				in physicsEnvironment.StartPoint,
				in physicsEnvironment.CPoint1,
				in physicsEnvironment.CPoint2,
				in physicsEnvironment.EndPoint,
				normalizedTime,
				out var pathPos);

			Vector2D.Add(in particle->RenderPosition, in pathPos, out particle->RenderPosition);

			//Turbulence
			int turbulencePosX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
			int turbulencePosY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

			turbulencePosX = turbulencePosX < 0 ? -turbulencePosX : turbulencePosX;
			turbulencePosY = turbulencePosY < 0 ? -turbulencePosY : turbulencePosY;

			// Mirrored tiling, where odd repeats are reflected. Width 64, position 70: repeat 1
			// and x = 6, then 6 + (63 − 12) = 57, the mirror of 6; position 130: repeat 2 and x =
			// 2, left as is.
			int turbulenceMapRepeatX = turbulencePosX / physicsEnvironment.TurbulenceMapImageSize.Width;
			int turbulenceMapRepeatY = turbulencePosY / physicsEnvironment.TurbulenceMapImageSize.Height;
			int turbulenceMapX = turbulencePosX - turbulenceMapRepeatX * physicsEnvironment.TurbulenceMapImageSize.Width;
			int turbulenceMapY = turbulencePosY - turbulenceMapRepeatY * physicsEnvironment.TurbulenceMapImageSize.Height;
			turbulenceMapX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (turbulenceMapX << 1)) * (turbulenceMapRepeatX & 1);
			turbulenceMapY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (turbulenceMapY << 1)) * (turbulenceMapRepeatY & 1);

			// Turbulence fades in linearly: a fade-in of 2 s at elapsed 0.5 s gives 0.25, capped
			// at 1.
			float turbulenceIntensity = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
			if(turbulenceIntensity > 1.0f)
			{
				turbulenceIntensity = 1.0f;
			}

			byte* turbulenceBufferPtr = (byte*)(nint)physicsEnvironment.TurbulenceMapImage;

			Vector2D turbulence;
			// The map has one byte per pixel. X reads pixel (x, y) and Y reads the vertically
			// mirrored row, so one map yields two different values.
			turbulence.X = turbulenceBufferPtr[turbulenceMapX + turbulenceMapY * physicsEnvironment.TurbulenceMapImageSize.Width];
			turbulence.Y = turbulenceBufferPtr[turbulenceMapX + ((physicsEnvironment.TurbulenceMapImageSize.Height - 1 - turbulenceMapY) * physicsEnvironment.TurbulenceMapImageSize.Width)];
			// A byte b becomes b/255 − 1, so 0 gives −1 and 255 gives 0.
			Vector2D.Multiply(in turbulence, 1.0f / 255.0f, out turbulence);
			Vector2D.Subtract(in turbulence, 1.0f, out turbulence);
			Vector2D.Multiply(in turbulence, physicsEnvironment.TurbulenceAffectPosition * turbulenceIntensity, out var turbulencePos);

			Vector2D.Add(in particle->RenderPosition, in turbulencePos, out particle->RenderPosition);

			float turbulenceSizeIntensity = physicsEnvironment.TurbulenceAffectSize * turbulenceIntensity;

			// Only the render size takes turbulence; SizeX is untouched, so the effect does not
			// build up across frames, and negative results are clamped to 0.
			particle->RenderSizeX += turbulence.X * turbulenceSizeIntensity;
			if (particle->RenderSizeX < 0)
			{
				particle->RenderSizeX = 0;
			}
		}

		/// <summary>
		/// Moves the particle into its next segment and sets per-second rates that carry each
		/// flagged property from its current value to the next keyframe's value plus variance by
		/// the time that keyframe starts. Returns false only when the particle expires at its last
		/// keyframe. The flags of the keyframe being left choose which properties change; the
		/// others get zero rates and hold their values.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle)
		{
			// This is the last keyframe, with no segment after it. Without loopback, or with no
			// lifetime, the particle expires. With loopback it restarts at keyframe 0 with elapsed
			// time 0.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
				{
					return false;
				}

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}

			ref var currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
			var flags = currentKeyFrame.UpdateFlags;

			particle->KeyFrameIndex++;
			ref var nextKeyFrame = ref keyframes[particle->KeyFrameIndex];

			// lifePeriod is one over the time left in the segment: LifeTime 2, next
			// StartTimePercent 0.5 and elapsed 0.2 give 1/0.8 = 1.25, so ColorR going from 0.2 to
			// 1.0 gets a rate of 1.0 per second.
			float lifePeriod = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			float r;
			float value;

			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				r = 1.0f - random.NextFloat() * 2.0f;
				// Color targets are multiplied by the mask stored at birth; the inheritance blend
				// from InitParticle is not applied again.
				value = nextKeyFrame.Color.R * particle->ColorMaskR;
				particle->DeltaColorR = (value + nextKeyFrame.ColorVariance.R * r - particle->ColorR) * lifePeriod;
			}
			else
			{
				particle->DeltaColorR = 0;
			}

			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				r = 1.0f - random.NextFloat() * 2.0f;
				value = nextKeyFrame.Color.G * particle->ColorMaskG;
				particle->DeltaColorG = (value + nextKeyFrame.ColorVariance.G * r - particle->ColorG) * lifePeriod;
			}
			else
			{
				particle->DeltaColorG = 0;
			}

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				r = 1.0f - random.NextFloat() * 2.0f;
				value = nextKeyFrame.Color.B * particle->ColorMaskB;
				particle->DeltaColorB = (value + nextKeyFrame.ColorVariance.B * r - particle->ColorB) * lifePeriod;
			}
			else
			{
				particle->DeltaColorB = 0;
			}

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				r = 1.0f - random.NextFloat() * 2.0f;
				value = nextKeyFrame.Color.A * particle->ColorMaskA;
				particle->DeltaColorA = (value + nextKeyFrame.ColorVariance.A * r - particle->ColorA) * lifePeriod;
			}
			else
			{
				particle->DeltaColorA = 0;
			}

			if((flags & ParticlesFlags.SizeX) != 0)
			{
				r = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * r - particle->SizeX) * lifePeriod;
			}
			else
			{
				particle->DeltaSizeX = 0;
			}

			if((flags & ParticlesFlags.Rotate) != 0)
			{
				r = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * r - particle->Rotate) * lifePeriod;
			}
			else
			{
				particle->DeltaRotate = 0;
			}

			// r is drawn whether or not the Frame flag is set, because both branches use it.
			r = 1.0f - random.NextFloat() * 2.0f;
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				// With the flag, FrameSpeed is chosen to reach the target frame when the next
				// keyframe starts; without it, a fresh speed is rolled from the emitter settings.
				particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * r - particle->Frame) * lifePeriod;
			}
			else
			{
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r;
			}
			
			return true;
		}
	}
}
