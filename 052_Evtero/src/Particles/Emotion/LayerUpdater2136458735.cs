/*
 * Advances one particle layer per frame: it ages, animates and moves each live particle, retires
 * particles whose keyframes run out, and spawns new ones from the layer's emitter contexts.
 * Particles are packed structs in the layer's byte buffer. Each live particle copies its state
 * into the birth layer's emitter context at the same index, and a dying particle hands its final
 * state to a new context in the death layer. InitParticle sets the starting state, NextKeyFrame
 * sets per-second rates toward the next keyframe, ProcessLifeTime detects when that keyframe is
 * reached, and StepParticle integrates physics and adds render-only offsets.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater2136458735 : LayerUpdater
	{
		/// <summary>
		/// Byte size of one packed particle record; Update reinterprets ParticlesData as an array
		/// of records of this size.
		/// </summary>
		public override unsafe int ParticleSize
		{
			get
			{
				return sizeof(Particle5750856);
			}
		}

		/// <summary>
		/// Fills a fresh particle from the emitter settings, keyframe 0 and the spawning context.
		/// The delta argument places the spawn point along the context's last movement, and every
		/// random draw happens in a fixed order, so reordering steps changes the sequence each
		/// attribute receives.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
		{
			Vector2D v;

			ref var emitter = ref layer.Emitter;
			float variance;

			// Maps NextFloat from the 0..1 range onto 1..-1, so each variance term adds or
			// subtracts up to its full amount.
			variance = 1 - random.NextFloat() * 2;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;

			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;

			Vector2D motionOffset;
			// EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 spawns at
			// the current context position and 0.5 spawns halfway back along its last move.
			Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out motionOffset);
			Vector2D.Multiply(motionOffset, delta, out motionOffset);
			Vector2D.Add(emitterContext.Position, motionOffset, out particle->EmitPosition);

			Vector2D position;
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

			// Jitter within plus or minus PositionVariance on each axis, then shift by the emitter
			// position relative to origin.
			v.X = random.NextFloat();
			position.X += (v.X * 2 - 1) * emitter.PositionVariance.X;
			position.X += emitter.EmitterPosition.X - origin.X;

			v.Y = random.NextFloat();
			position.Y += (v.Y * 2 - 1) * emitter.PositionVariance.Y;
			position.Y += emitter.EmitterPosition.Y - origin.Y;

			// Only the 2x2 part of the transform is applied; the offset stays local and is added
			// to EmitPosition for rendering.
			particle->Position.X = transform.A * position.X + transform.B * position.Y;
			particle->Position.Y = transform.C * position.X + transform.D * position.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// The initial heading points from DirectionOrigin's negation through the spawn offset,
			// so particles fly outward from that point.
			position.X += emitter.DirectionOrigin.X;
			position.Y += emitter.DirectionOrigin.Y;

			// Normalizing a zero vector is skipped, leaving a zero heading so the speed below
			// gives no motion.
			if (position.X != 0 || position.Y != 0)
			{
				Vector2D.Normalize(position, out position);
			}

			particle->Direction.X = transform.A * position.X + transform.B * position.Y;
			particle->Direction.Y = transform.C * position.X + transform.D * position.Y;

			// Speed scales the unit heading, so it must come after normalization and the
			// transform.
			variance = 1 - random.NextFloat() * 2;
			var parameter = emitter.Speed + emitter.SpeedVariance * variance;
			particle->Direction.X *= parameter;
			particle->Direction.Y *= parameter;

			variance = 1 - random.NextFloat() * 2;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;

			variance = 1 - random.NextFloat() * 2;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;

			// Inherited context velocity is added after speed scaling, so SpeedInheritance is not
			// multiplied by this particle's speed.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			variance = 1 - random.NextFloat() * 2;
			// ColorInheritance blends the keyframe color toward the context color: 0 keeps the
			// keyframe value, 1 takes the context value; the variance is added after the blend.
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;

			variance = 1 - random.NextFloat() * 2;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;

			variance = 1 - random.NextFloat() * 2;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;

			variance = 1 - random.NextFloat() * 2;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;

			variance = 1 - random.NextFloat() * 2;
			// RenderSizeX starts equal to SizeX because turbulence later offsets only the render
			// copy.
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
			particle->RenderSizeX = particle->SizeX;

			variance = 1 - random.NextFloat() * 2;
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * variance;

			variance = 1 - random.NextFloat() * 2;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;

			variance = 1 - random.NextFloat() * 2;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
		}

		/// <summary>
		/// Runs in three phases: step or retire existing particles, emit each context's pending
		/// burst, then emit over time at the emission rate. New particles are appended at
		/// ParticlesCount, which never passes particlesLimit.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime arrives in milliseconds; everything below works in seconds.
			float frameTimeInSecond = frameTime * 0.001f;
			float frameTimeRateInSecond = 1.0f / frameTimeInSecond;

			// Layer-wide clock used to drift the turbulence sampling point.
			layer.ElapsedTime += frameTimeInSecond;

			// The buffer is pinned so raw particle pointers stay valid for the whole update.
			fixed (byte* particles = layer.ParticlesData)
			{
				Particle5750856* floatParticles = (Particle5750856*)particles;

				Layer birthLayer = layer.BirthLayer;
				Layer deathLayer = layer.DeathLayer;

				PhysicsEnvironmentContext physicsEnvironmentContext;
				physicsEnvironmentContext.ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, &physicsEnvironmentContext);

				int index;

				for (index = 0; index < layer.ParticlesCount; index++)
				{
					// False means the particle has reached its current target keyframe and needs
					// new rates or removal.
					if (!ProcessLifeTime(&floatParticles[index], layer.KeyFrames, frameTimeInSecond))
					{
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &floatParticles[index]))
						{
							// Removal relies on the birth context at this index matching the
							// particle here, because the live-particle branch reads
							// EmitterContexts[index] directly.
							birthLayer.RemoveEmitter(index);

							ref var deathContext = ref deathLayer.AddEmitter();
							deathContext.Position = floatParticles[index].RenderPosition;
							deathContext.PrevPosition = deathContext.Position;
							deathContext.Direction = floatParticles[index].Direction;
							deathContext.Color.R = floatParticles[index].ColorR;
							deathContext.Color.G = floatParticles[index].ColorG;
							deathContext.Color.B = floatParticles[index].ColorB;
							deathContext.Color.A = floatParticles[index].ColorA;
							deathContext.Size.X = floatParticles[index].RenderSizeX;
							deathContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
							deathContext.EmitCount = 0;
							deathContext.LifeTime = floatParticles[index].LifeTime;
							// A failed probability roll sets ElapsedTime to float.MinValue, which
							// keeps the context negative so timed emission skips it.
							deathContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

							// Swap-remove: the last particle moves into this slot, so order is not
							// kept.
							layer.ParticlesCount--;
							floatParticles[index] = floatParticles[layer.ParticlesCount];
						}
						else
						{
							// Undoes this frame's aging, since the retry below runs
							// ProcessLifeTime again and would otherwise add the frame time twice.
							floatParticles[index].ElapsedTime -= frameTimeInSecond;
						}

						// Reprocesses the same slot, either the swapped-in particle or this one
						// with its new keyframe. If the last particle was removed, the loop ends
						// because index now equals the count.
						index--;
						continue;
					}

					StepParticle(layer.PhysicsEnvironment, &physicsEnvironmentContext, &floatParticles[index], frameTimeInSecond);

					ref var emitterContext = ref birthLayer.EmitterContexts[index];

					// Keeping the old position in PrevPosition lets InitParticle in the birth
					// layer interpolate spawns along this particle's motion.
					emitterContext.PrevPosition = emitterContext.Position;
					emitterContext.Position = floatParticles[index].RenderPosition;
					emitterContext.Direction = floatParticles[index].Direction;
					emitterContext.Color.R = floatParticles[index].ColorR;
					emitterContext.Color.G = floatParticles[index].ColorG;
					emitterContext.Color.B = floatParticles[index].ColorB;
					emitterContext.Color.A = floatParticles[index].ColorA;
					emitterContext.Size.X = floatParticles[index].RenderSizeX;
				}

				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				var contexts = layer.EmitterContexts;

				// A negative limit wraps to a huge unsigned value and is then clamped, e.g. -1
				// becomes 4294967295 and ends up as Capacity.
				uint particlesLimit = unchecked((uint)layer.EmitterEnvironment.ParticleLimit);
				if (particlesLimit > layer.Capacity)
				{
					particlesLimit = layer.Capacity;
				}

				for (index = 0; index < layer.EmittersCount; index++)
				{
					ref var emitterContext = ref contexts[index];

					// Burst emission at delta 0; any count left when the limit is hit stays on the
					// context and is retried next frame.
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particlesLimit)
					{
						InitParticle(random, layer, ref emitterContext, origin, transform, &floatParticles[layer.ParticlesCount], 0);
						// Sets rates toward keyframe 1; the result is not checked here, so a burst
						// particle is counted even when it has no next keyframe.
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &floatParticles[layer.ParticlesCount]);

						ref var birthContext = ref birthLayer.AddEmitter();
						birthContext.Position = floatParticles[layer.ParticlesCount].RenderPosition;
						birthContext.PrevPosition = birthContext.Position;
						birthContext.Direction = floatParticles[layer.ParticlesCount].Direction;
						birthContext.Color.R = floatParticles[layer.ParticlesCount].ColorR;
						birthContext.Color.G = floatParticles[layer.ParticlesCount].ColorG;
						birthContext.Color.B = floatParticles[layer.ParticlesCount].ColorB;
						birthContext.Color.A = floatParticles[layer.ParticlesCount].ColorA;
						birthContext.Size.X = floatParticles[layer.ParticlesCount].RenderSizeX;
						birthContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
						birthContext.EmitCount = 0;
						birthContext.LifeTime = floatParticles[layer.ParticlesCount].LifeTime;
						birthContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

						layer.ParticlesCount++;

						emitterContext.EmitParticleCount--;
					}
				}

				ref var emitterEnvironment = ref layer.EmitterEnvironment;
				// EmissionRate is used as seconds between particles; zero or below disables timed
				// emission.
				float emitInterval = emitterEnvironment.EmissionRate;

				if (emitInterval > 0)
				{
					for (index = 0; index < layer.EmittersCount; index++)
					{
						ref var emitterContext = ref contexts[index];

						float timeElapse = (emitterContext.ElapsedTime += frameTimeInSecond);
						// A context that failed its probability roll never emits over time.
						if (timeElapse < 0)
						{
							continue;
						}
						// A Duration of -1 means the context emits for as long as it exists.
						if (emitterEnvironment.Duration != -1 && timeElapse > emitterEnvironment.Duration)
						{
							continue;
						}

						// The window is checked only when it differs from the full 0..1 range; for
						// example 0.25..0.75 on a 2 second LifeTime emits only between 0.5 s and
						// 1.5 s.
						if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
						{
							float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
							float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
							if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
							{
								continue;
							}
						}

						// EmitCount accumulates time owed toward the next particle across frames.
						float previousEmitCount = emitterContext.EmitCount;
						float emitCount = previousEmitCount + frameTimeInSecond;

						while (emitCount >= emitInterval && layer.ParticlesCount < particlesLimit)
						{
							// After subtraction emitCount is how long ago this particle was due.
							// With interval 0.01, carry 0.004 and frame 0.02 the total is 0.024,
							// giving spawns aged 0.014 and 0.004 with 0.004 carried over.
							emitCount -= emitInterval;

							// emitCount times the reciprocal frame time gives the fraction of the
							// frame elapsed since spawn, e.g. 0.014 / 0.02 = 0.7 of the way back
							// toward PrevPosition.
							InitParticle(random, layer, ref emitterContext, origin, transform, &floatParticles[layer.ParticlesCount], emitCount * frameTimeRateInSecond);
							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &floatParticles[layer.ParticlesCount]);

							// The new particle is aged and moved by its own leftover time, so
							// particles spawned earlier in the frame are further along. If that
							// time passes a keyframe, the particle moves on to its next keyframe as
							// a live particle does, and it is not counted only when NextKeyFrame
							// ends it.
							bool kept = ProcessLifeTime(&floatParticles[layer.ParticlesCount], layer.KeyFrames, emitCount);
							while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &floatParticles[layer.ParticlesCount]))
								kept = ProcessLifeTime(&floatParticles[layer.ParticlesCount], layer.KeyFrames, 0);
							if (kept)
							{
								ref var birthContext = ref birthLayer.AddEmitter();

								// PrevPosition is captured before the catch-up step, so the new
								// context records the movement made during its leftover time.
								birthContext.PrevPosition = floatParticles[layer.ParticlesCount].RenderPosition;

								StepParticle(layer.PhysicsEnvironment, &physicsEnvironmentContext, &floatParticles[layer.ParticlesCount], emitCount);

								birthContext.Position = floatParticles[layer.ParticlesCount].RenderPosition;
								birthContext.Direction = floatParticles[layer.ParticlesCount].Direction;
								birthContext.Color.R = floatParticles[layer.ParticlesCount].ColorR;
								birthContext.Color.G = floatParticles[layer.ParticlesCount].ColorG;
								birthContext.Color.B = floatParticles[layer.ParticlesCount].ColorB;
								birthContext.Color.A = floatParticles[layer.ParticlesCount].ColorA;
								birthContext.Size.X = floatParticles[layer.ParticlesCount].RenderSizeX;
								birthContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
								// Starts the child accumulator one frame behind the leftover age,
								// so after one frame's increment it holds exactly that age.
								birthContext.EmitCount = emitCount - frameTimeInSecond;
								birthContext.LifeTime = floatParticles[layer.ParticlesCount].LifeTime;
								birthContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

								layer.ParticlesCount++;
							}
						}

						// When the limit stopped emission early, whole intervals still owed are
						// dropped so they do not burst later, e.g. 0.035 with interval 0.01 keeps
						// 0.005.
						if (emitCount >= emitInterval)
						{
							emitCount %= emitInterval;
						}

						emitterContext.EmitCount = emitCount;
					}
				}
			}
		}

		/// <summary>
		/// Ages the particle and reports whether it is still before its target keyframe.
		/// KeyFrameIndex points at that target after NextKeyFrame, so with LifeTime 2 and
		/// StartTimePercent 0.5 the boundary is at 1 s.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;

			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Gravity and wind are scaled by the layer scale once per update rather than per particle.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
			Vector2D.Multiply(scale, environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Applies the keyframe rates, then semi-implicit Euler motion: acceleration updates the
		/// velocity first and the new velocity moves the local Position. Blend, curve and
		/// turbulence offsets change only RenderPosition, so they never feed back into later
		/// physics steps.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5750856* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D accelInONLocalized = Vector2D.Zero;

			// Radial and tangential forces need a direction from the emit point; at exactly zero
			// offset they are skipped.
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				Vector2D radialAccel;
				Vector2D.Normalize(particle->Position, out radialAccel);
				// (y, -x) is the radial unit vector rotated a quarter turn, giving the tangential
				// direction.
				Vector2D tangentialAccel = new Vector2D(radialAccel.Y, -radialAccel.X);
				radialAccel.X *= particle->RadialAccel;
				radialAccel.Y *= particle->RadialAccel;
				tangentialAccel.X *= particle->TangentialAccel;
				tangentialAccel.Y *= particle->TangentialAccel;

				accelInONLocalized.X = radialAccel.X + tangentialAccel.X;
				accelInONLocalized.Y = radialAccel.Y + tangentialAccel.Y;
			}

			accelInONLocalized.X += context->Gravity.X;
			accelInONLocalized.Y += context->Gravity.Y;

			Vector2D magneticForce;
			// The pull is proportional to the distance from the particle's unshifted world
			// position to MagneticPoint.
			magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(accelInONLocalized, magneticForce, out accelInONLocalized);

			Vector2D airResistence;
			// Drag is linear in velocity and opposes it.
			airResistence.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			airResistence.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(accelInONLocalized, airResistence, out accelInONLocalized);

			particle->Direction.X += accelInONLocalized.X * timeInSeconds;
			particle->Direction.Y += accelInONLocalized.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// Wind moves the position directly instead of adding to velocity, so its effect does
			// not build up over time.
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			{
				// The blend amount grows with the particle's age fraction, scaled by
				// BlendAlphaMultiplier.
				float blendPercent = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
				Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendPercent, out particle->RenderPosition);
			}

			{
				// The curve point at the particle's age fraction is added as an offset on top of
				// the physical position.
				float bezierInterpolater = particle->ElapsedTime / particle->LifeTime;
				Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, bezierInterpolater, out var bezierNode);
				Vector2D.Add(particle->RenderPosition, bezierNode, out particle->RenderPosition);
			}

			{
				int x, y;
				int xImageAddressCount, yImageAddressCount;
				int xImageIndex, yImageIndex;
				float fadeIn;

				// The sampling point drifts with the layer clock, and negative coordinates are
				// mirrored through zero just below.
				x = unchecked((int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime));
				y = unchecked((int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime));

				x = x < 0 ? -x : x;
				y = y < 0 ? -y : y;

				// Mirrored tiling: the index inside a tile is x modulo the width, and odd tiles
				// flip it to W-1-index. With W=4 and x=5 the tile is 1 and the index 1, flipped to
				// 2.
				xImageAddressCount = x / physicsEnvironment.TurbulenceMapImageSize.Width;
				yImageAddressCount = y / physicsEnvironment.TurbulenceMapImageSize.Height;

				xImageIndex = x - (xImageAddressCount * physicsEnvironment.TurbulenceMapImageSize.Width);
				yImageIndex = y - (yImageAddressCount * physicsEnvironment.TurbulenceMapImageSize.Height);

				xImageIndex += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (xImageIndex << 1)) * (xImageAddressCount & 1);
				yImageIndex += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (yImageIndex << 1)) * (yImageAddressCount & 1);

				// Turbulence ramps in linearly over TurbulenceFadeInTime seconds of particle age,
				// then stays at full strength.
				fadeIn = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
				if (fadeIn > 1)
				{
					fadeIn = 1;
				}

				Vector2D pixelValue;
				byte* image = (byte*)physicsEnvironment.TurbulenceMapImage;
				// Both axes read the same single-byte-per-pixel map, the Y value from the
				// vertically mirrored row.
				pixelValue.X = image[xImageIndex + (yImageIndex * physicsEnvironment.TurbulenceMapImageSize.Width)];
				pixelValue.Y = image[xImageIndex + ((physicsEnvironment.TurbulenceMapImageSize.Height - 1 - yImageIndex) * physicsEnvironment.TurbulenceMapImageSize.Width)];
				// Maps bytes 0..255 onto -1..1: 0 gives -1 and 255 gives 1.
				Vector2D.Multiply(pixelValue, 1 / 127.5f, out pixelValue);
				Vector2D.Subtract(pixelValue, 1, out pixelValue);

				Vector2D turbulence;
				Vector2D.Multiply(pixelValue, physicsEnvironment.TurbulenceAffectPosition * fadeIn, out turbulence);
				Vector2D.Add(particle->RenderPosition, turbulence, out particle->RenderPosition);

				float affectSize = physicsEnvironment.TurbulenceAffectSize * fadeIn;
				// Only the X sample changes the rendered size, and the result is clamped so it
				// never goes below zero.
				particle->RenderSizeX += pixelValue.X * affectSize;

				if (particle->RenderSizeX < 0)
				{
					particle->RenderSizeX = 0;
				}
			}
		}

		/// <summary>
		/// Advances the particle to its next keyframe and sets per-second rates that reach that
		/// keyframe's randomized values exactly at its start time. Returns false when there is no
		/// next keyframe and looping does not apply.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle)
		{
			// At the last key frame there is no segment to blend toward. Without Loopback, or with
			// no lifetime, this returns false, which the caller treats as death.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
				{
					return false;
				}

				// Looping restarts both the keyframe index and the age, which also restarts the
				// curve and blend progress in StepParticle.
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}

			ref var keyframe = ref keyframes[particle->KeyFrameIndex];
			// Flags come from the keyframe being left, so they decide which attributes animate
			// over the coming segment.
			var flags = keyframe.UpdateFlags;

			particle->KeyFrameIndex += 1;

			ref var nextKeyFrame = ref keyframes[particle->KeyFrameIndex];

			// Reciprocal of the seconds remaining until the target keyframe starts. With ColorA
			// going from 1 to 0, target start 1 s and age 0.2 s, this is 1.25 and DeltaColorA
			// becomes -1.25 per second.
			float interval = 1 / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			float variance;

			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				variance = 1 - random.NextFloat() * 2;
				float targetValue = nextKeyFrame.Color.R;
				particle->DeltaColorR = (targetValue + nextKeyFrame.ColorVariance.R * variance - particle->ColorR) * interval;
			}
			else
			{
				// A cleared flag holds the attribute at its current value for this segment.
				particle->DeltaColorR = 0;
			}

			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				variance = 1 - random.NextFloat() * 2;
				float targetValue = nextKeyFrame.Color.G;
				particle->DeltaColorG = (targetValue + nextKeyFrame.ColorVariance.G * variance - particle->ColorG) * interval;
			}
			else
			{
				particle->DeltaColorG = 0;
			}

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				variance = 1 - random.NextFloat() * 2;
				float targetValue = nextKeyFrame.Color.B;
				particle->DeltaColorB = (targetValue + nextKeyFrame.ColorVariance.B * variance - particle->ColorB) * interval;
			}
			else
			{
				particle->DeltaColorB = 0;
			}

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				variance = 1 - random.NextFloat() * 2;
				float targetValue = nextKeyFrame.Color.A;
				particle->DeltaColorA = (targetValue + nextKeyFrame.ColorVariance.A * variance - particle->ColorA) * interval;
			}
			else
			{
				particle->DeltaColorA = 0;
			}

			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				variance = 1 - random.NextFloat() * 2;

				particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * variance - particle->SizeX) * interval;
			}
			else
			{
				particle->DeltaSizeX = 0;
			}

			if ((flags & ParticlesFlags.Rotate) != 0)
			{
				variance = 1 - random.NextFloat() * 2;

				particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * variance - particle->Rotate) * interval;
			}
			else
			{
				particle->DeltaRotate = 0;
			}

			// This draw happens whether or not the Frame flag is set, unlike the draws above,
			// which happen only for flagged attributes.
			variance = 1 - random.NextFloat() * 2;

			if ((flags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * variance - particle->Frame) * interval;
			}
			else
			{
				// Without the Frame flag, frame speed is re-randomized from the emitter instead of
				// aiming at a keyframe value.
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
			}

			return true;
		}
	}
}
