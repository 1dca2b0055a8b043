/*
 * Advances one particle layer by a frame: it ages and moves live particles, turns dead ones into
 * emitters on a death layer, then spawns new particles from the layer's emitter contexts.
 * Particles are fixed-size structs packed into the layer's byte buffer. The first ParticlesCount
 * slots are live, and removal fills a hole with the last live slot. ProcessLifeTime tells whether
 * a particle is still short of its target keyframe's start time. StepParticle then integrates it,
 * or NextKeyFrame retargets it and sets per-second rates toward the following keyframe.
 * InitParticle fills a new slot from the emitter and keyframe 0, and every spawn path calls
 * NextKeyFrame on the new slot so its rates are set.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	/// <summary>
	/// Declares no fields; all state lives in the Layer, its byte buffer and the random source
	/// passed in, so one instance can update any layer whose buffer holds this particle type.
	/// </summary>
	public class LayerUpdater2138555886 : LayerUpdater
	{
		/// <summary>
		/// Update reinterprets the layer's byte buffer as an array of this struct, so this size
		/// fixes the stride of every slot.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle7848008);

		/// <summary>
		/// Initialize a new particle
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
		{
			ref Emitter emitter = ref layer.Emitter;
		
			// For NextFloat in [0,1] this factor runs from 1 down to -1, giving base ± variance;
			// e.g. LifeTime 2, variance 0.5, draw 0.25 gives factor 0.5 and lifetime 2.25.
			float varianceFactor = (1F - random.NextFloat() * 2);
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * varianceFactor;

			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;
			
			Vector2D difference = default;
			// EmitPosition = Position + (PrevPosition - Position) * delta, so 0 spawns at the
			// current emitter position and 1 at last frame's; a fraction 0.25 lands a quarter of
			// the way back.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out difference);
			Vector2D.Multiply(in difference, delta, out difference);
			Vector2D.Add(in emitterContext.Position, in difference, out particle->EmitPosition);

			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out Vector2D position);

			float varianceRandom = random.NextFloat();
			position.X += (varianceRandom * 2F - 1F) * emitter.PositionVariance.X;
			// The shape offset plus jitter is made relative to origin, and the 2x2 transform below
			// rotates or scales it into the particle's Position, which stays relative to
			// EmitPosition.
			position.X += emitter.EmitterPosition.X - origin.X;
			varianceRandom = random.NextFloat();
			position.Y += (varianceRandom * 2F - 1F) * emitter.PositionVariance.Y;
			position.Y += emitter.EmitterPosition.Y - origin.Y;

			particle->Position.X = transform.A * position.X + transform.B * position.Y;
			particle->Position.Y = transform.C * position.X + transform.D * position.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// Direction comes from the untransformed local offset shifted by DirectionOrigin, so
			// particles fly along that shifted offset. A zero vector is left unnormalized and then
			// gives no launch speed.
			position.X += emitter.DirectionOrigin.X;
			position.Y += emitter.DirectionOrigin.Y;

			if (position.X != 0 || position.Y != 0)
			{
				Vector2D.Normalize(in position, out position);
			}

			// The transform is applied after normalizing, so a scaling transform also scales
			// launch speed.
			particle->Direction.X = transform.A * position.X + transform.B * position.Y;
			particle->Direction.Y = transform.C * position.X + transform.D * position.Y;

			varianceFactor = (1F - random.NextFloat() * 2);
			float speed = emitter.Speed + emitter.SpeedVariance * varianceFactor;

			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			varianceFactor = (1F - random.NextFloat() * 2);
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * varianceFactor;
			varianceFactor = (1F - random.NextFloat() * 2);
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * varianceFactor;

			// SpeedInheritance adds a share of the context's own velocity; death-layer contexts
			// carry the dying particle's Direction here.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			varianceFactor = (1F - random.NextFloat() * 2F);
			particle->ColorR = layer.KeyFrames[0].Color.R;
			// Blends keyframe 0 with the context colour by ColorInheritance before adding
			// variance: keyframe R 1, context R 0.2 and inheritance 0.5 give 0.6.
			particle->ColorR = particle->ColorR * (1F - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * varianceFactor;

			varianceFactor = (1F - random.NextFloat() * 2F);
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1F - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * varianceFactor;

			varianceFactor = (1F - random.NextFloat() * 2F);
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1F - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * varianceFactor;

			varianceFactor = (1F - random.NextFloat() * 2F);
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1F - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * varianceFactor;

			varianceFactor = (1F - random.NextFloat() * 2F);
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1F - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * varianceFactor;
			// RenderSize starts equal to Size, but later only RenderSize receives turbulence, so
			// Size stays the keyframe-driven base.
			particle->RenderSizeX = particle->SizeX;

			varianceFactor = (1F - random.NextFloat() * 2F);
			particle->SizeY = layer.KeyFrames[0].Size.Y;
			particle->SizeY = particle->SizeY * (1F - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
			particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * varianceFactor;
			particle->RenderSizeY = particle->SizeY;

			varianceFactor = (1F - random.NextFloat() * 2F);
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * varianceFactor;

			varianceFactor = (1F - random.NextFloat() * 2F);
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * varianceFactor;

			varianceFactor = (1F - random.NextFloat() * 2F);
			// NextKeyFrame, called right after this, may replace FrameSpeed when the first
			// keyframe animates Frame.
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * varianceFactor;
		}

		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime is in milliseconds; delta is seconds. invDelta turns leftover emission
			// time into a fraction of this frame.
			float delta = frameTime * 0.001F;
			float invDelta = 1 / delta;
			layer.ElapsedTime += delta;

			// Pinning keeps the particle pointer valid for the whole update, including both spawn
			// loops that write new slots.
			fixed (byte* particlesPtr = layer.ParticlesData)
			{
				Particle7848008* particles = (Particle7848008*)particlesPtr;
				Layer deathLayer = layer.DeathLayer;

				// One stack context holds the scaled gravity and wind and the layer age shared by
				// every StepParticle call this frame.
				var physicsContext = stackalloc PhysicsEnvironmentContext[1];
				physicsContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);
				
				// Process particles
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// ProcessLifeTime has already added delta to the age. While the age is below
					// the target keyframe's start, the particle just integrates.
					if (ProcessLifeTime(particles + i, layer.KeyFrames, delta))
					{
						StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + i, delta);
					}
					else
					{
						// When NextKeyFrame returns false the particle ends and becomes an emitter
						// on the death layer, handing over its render position, velocity, colour
						// and render size.
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i))
						{
							ref EmitterContext context = ref deathLayer.AddEmitter();

							context.Position = particles[i].RenderPosition;
							// Equal previous and current positions make InitParticle's
							// interpolation spawn exactly at the death point.
							context.PrevPosition = context.Position;
							context.Direction = particles[i].Direction;

							context.Color.R = particles[i].ColorR;
							context.Color.G = particles[i].ColorG;
							context.Color.B = particles[i].ColorB;
							context.Color.A = particles[i].ColorA;

							context.Size.X = particles[i].RenderSizeX;
							context.Size.Y = particles[i].RenderSizeY;

							context.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
							context.EmitCount = 0;

							context.LifeTime = particles[i].LifeTime;
							// A failed roll sets MinValue so the emit-over-time loop skips the
							// context. The initial burst still spawns, because the burst loop does
							// not check ElapsedTime.
							context.ElapsedTime = (random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability) ? 0 : float.MinValue;

							// Remove this particle 
							layer.ParticlesCount--;
							// Swap-remove: the last live particle fills slot i and order is not
							// kept. The --i below makes the loop process that moved particle in
							// this slot.
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// Undoes the delta ProcessLifeTime added, so the retry adds it once
							// against the new keyframe boundary. After a loopback the age goes 0,
							// then -delta, then back to 0 on retry.
							particles[i].ElapsedTime -= delta;
						}
						
						// Go back particle and process at once
						--i;
					}
				}

				// Called once per frame before either spawn loop, so all Emit calls this frame
				// share its setup.
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
			
				EmitterContext[] contexts = layer.EmitterContexts;
				// The spawn cap is the smaller of the configured limit and the layer's capacity.
				uint maxParticle = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (maxParticle > layer.Capacity)
				{
					maxParticle = (uint)layer.Capacity;
				}
			
				// Initiate particle on emit
				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref EmitterContext context = ref contexts[i];

					while (context.EmitParticleCount > 0 && layer.ParticlesCount < maxParticle)
					{
						// Burst particles use delta 0, so they spawn at the context's current
						// position with no extra ageing, and they are counted whatever
						// NextKeyFrame returns.
						InitParticle(random, layer, ref context, in origin, in transform, particles + layer.ParticlesCount, 0);

						NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

						layer.ParticlesCount++;
						// If the cap stops the loop, the remaining burst count stays on the
						// context for later frames.
						context.EmitParticleCount--;
					}
				}
				
				ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
				// EmissionRate acts as seconds between spawns: rate 0.01, carry 0.004 and delta
				// 0.016 give delay 0.02, spawning two particles aged 0.01 and 0.
				float emitRate = environment.EmissionRate;
				
				// Emit particles
				if (emitRate > 0)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext context = ref contexts[i];

						context.ElapsedTime += delta;
						// A context that failed its probability roll never emits over time.
						if (context.ElapsedTime < 0)
						{
							continue;
						}

						// Check emitter time
						if (environment.Duration != -1 && context.ElapsedTime > environment.Duration)
						{
							continue;
						}

						// The window is a fraction of the context's lifetime: start 0.2, end 0.5
						// and lifetime 2 allow emission only from 1.0 s through 1.0 s...
						// [continues below]
						if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
						{
							// With start 0.2, end 0.5 and context lifetime 2, emission is allowed
							// only between 0.4 s and 1.0 s of the context's age.
							float emitStart = environment.StartEmitTimePercent * context.LifeTime;
							float emitEnd = environment.EndEmitTimePercent * context.LifeTime;

							if (context.ElapsedTime < emitStart || context.ElapsedTime > emitEnd)
							{
								continue;
							}
						}

						// EmitCount holds leftover seconds from the last frame, not a count, so
						// emission keeps an even rhythm across frames.
						float delay = context.EmitCount + delta;
						while (delay >= emitRate && layer.ParticlesCount < maxParticle)
						{
							delay -= emitRate;

							// delay * invDelta is how far back in this frame this particle was
							// due, so earlier particles spawn nearer the emitter's previous
							// position and are aged by delay below.
							InitParticle(random, layer, ref context, in origin, in transform, particles + layer.ParticlesCount, delay * invDelta);

							NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
							// The new particle is aged by its leftover delay. If that time passes a
							// keyframe, the particle moves on to its next keyframe as a live
							// particle does, and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, delay);
							while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
								kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
							if (kept)
							{
								// Integrating by delay moves the particle as if it had been alive
								// since its due time within this frame.
								StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + layer.ParticlesCount, delay);

								// A particle that ended is not counted, so its slot is overwritten
								// by the next spawn.
								layer.ParticlesCount++;
							}
						}

						if (delay >= emitRate)
						{
							// Reached only when the cap cut spawning short; whole missed intervals
							// are dropped instead of kept as a backlog, e.g. delay 0.035 with rate
							// 0.01 keeps 0.005.
							delay %= emitRate;
						}
						context.EmitCount = delay;
					}
				}
			}
		}

		/// <summary>
		/// KeyFrameIndex names the keyframe being moved toward. Returns true while the updated age
		/// is below its start time; lifetime 2 and start 0.5 keep it true until age 1.0.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Gravity and wind are scaled component by component once per frame, not once per
		/// particle.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D scaleValue = scale;
			Vector2D gravity = environment.Gravity;
			Vector2D wind = environment.Wind;
			Vector2D.Multiply(in scaleValue, in gravity, out context->Gravity);
			Vector2D.Multiply(in scaleValue, in wind, out context->Wind);
		}

		/// <summary>
		/// Step particle with delta time
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7848008* particle, float timeInSeconds)
		{
			// Each property moves linearly at the per-second rate NextKeyFrame set for the current
			// segment.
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

			Vector2D external = Vector2D.Zero;
			// Radial acceleration points along Position, away from the emit point, and tangential
			// uses it turned to (y, -x). Both are skipped at the emit point, where no direction
			// exists.
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				Vector2D normPos = default;
				Vector2D.Normalize(in particle->Position, out normPos);
				Vector2D radialAccel = new Vector2D(normPos.Y, -normPos.X);

				normPos.X *= particle->RadialAccel;
				normPos.Y *= particle->RadialAccel;
				radialAccel.X *= particle->TangentialAccel;
				radialAccel.Y *= particle->TangentialAccel;

				external.X = normPos.X + radialAccel.X;
				external.Y = normPos.Y + radialAccel.Y;
			}

			external.X += context->Gravity.X;
			external.Y += context->Gravity.Y;

			Vector2D magnetic;
			// A spring-like pull proportional to the distance from the particle's absolute
			// position to MagneticPoint.
			magnetic.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			magnetic.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(in external, in magnetic, out external);

			Vector2D airResistance;
			// Drag proportional to velocity and opposite to it.
			airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(in external, in airResistance, out external);

			// Velocity is updated before position, so position uses the new velocity. Wind shifts
			// position directly and does not build up in velocity.
			particle->Direction.X += external.X * timeInSeconds;
			particle->Direction.Y += external.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			// RenderPosition is rebuilt from physics each step, and the blend, curve and
			// turbulence offsets below go only into it, so they never feed back into Position or
			// Direction.
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// The blend weight is the age fraction times BlendAlphaMultiplier: halfway through
			// life with multiplier 0.5 gives 0.25.
			float horizontalPercent = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D blendPosition = physicsEnvironment.BlendPosition;
			Vector2D.Mix(in particle->RenderPosition, in blendPosition, horizontalPercent, out particle->RenderPosition);

			float percent = particle->ElapsedTime / particle->LifeTime;
			Vector2D startPoint = physicsEnvironment.StartPoint;
			Vector2D controlPoint1 = physicsEnvironment.CPoint1;
			Vector2D controlPoint2 = physicsEnvironment.CPoint2;
			Vector2D endPoint = physicsEnvironment.EndPoint;
			Vector2D bezierPos = default;
			// Adds a curve offset evaluated at the particle's age fraction, from 0 at birth to 1
			// at LifeTime.
			Vector2D.CubicBezierInterpolation(in startPoint, in controlPoint1, in controlPoint2, in endPoint, percent, out bezierPos);
			Vector2D.Add(in particle->RenderPosition, in bezierPos, out particle->RenderPosition);

			// Apply turbulence
			int u = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
			int v = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

			u = u < 0 ? -u : u;
			v = v < 0 ? -v : v;

			int tileU = u / physicsEnvironment.TurbulenceMapImageSize.Width;
			int tileV = v / physicsEnvironment.TurbulenceMapImageSize.Height;

			int offsetU = u - tileU * physicsEnvironment.TurbulenceMapImageSize.Width;
			int offsetV = v - tileV * physicsEnvironment.TurbulenceMapImageSize.Height;

			// Odd tiles are mirrored, so offset becomes Width-1-offset: with Width 64 and u 70,
			// the tile is 1 and offset 6 becomes 57, giving a seamlessly mirrored repeat.
			offsetU += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (offsetU<<1)) * (tileU & 1);
			offsetV += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (offsetV<<1)) * (tileV & 1);

			// Turbulence ramps in linearly over TurbulenceFadeInTime seconds of particle age, then
			// stays at full strength.
			float fade = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
			if (fade > 1)
			{
				fade = 1;
			}

			byte* prtr = (byte*)physicsEnvironment.TurbulenceMapImage;
			// One byte per pixel with a row stride of Width. X reads row offsetV and Y reads the
			// vertically mirrored row, then both map from 0..255 to -1..1.
			var coords = new Vector2D((prtr + offsetU)[offsetV * physicsEnvironment.TurbulenceMapImageSize.Width], 
				(prtr + offsetU)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - offsetV) * physicsEnvironment.TurbulenceMapImageSize.Width]);
			Vector2D.Multiply(in coords, 2F / 255F, out coords);
			Vector2D.Subtract(in coords, 1F, out coords);
			
			Vector2D affectPositionVec = default;
			Vector2D.Multiply(in coords, physicsEnvironment.TurbulenceAffectPosition * fade, out affectPositionVec);
			Vector2D.Add(in particle->RenderPosition, in affectPositionVec, out particle->RenderPosition);

			float affectSize = physicsEnvironment.TurbulenceAffectSize * fade;
			particle->RenderSizeX += coords.X * affectSize;
			// Turbulence can shrink the rendered size, but it is clamped at zero and the base Size
			// is untouched.
			if (particle->RenderSizeX < 0)
			{
				particle->RenderSizeX = 0;
			}
			particle->RenderSizeY += coords.Y * affectSize;
			if (particle->RenderSizeY < 0)
			{
				particle->RenderSizeY = 0;
			}
		}

		/// <summary>
		/// Next key frame of particle
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
		{
			// At the last key frame a particle dies unless Loopback is set and it has a lifetime,
			// in which case it restarts from frame 0 with its age reset.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
				{
					return false;
				}

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}
			// The keyframe being left supplies the UpdateFlags that decide which properties
			// animate over this segment.
			ref KeyFrame2 prevKeyframe = ref keyframes[particle->KeyFrameIndex];

			// The index is advanced first, and diffTime is the inverse of the time left until that
			// keyframe starts: lifetime 2, start 0.5 and age 0.2 give 1/0.8 = 1.25.
			float diffTime = 1F / (keyframes[++particle->KeyFrameIndex].StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			ParticlesFlags flags = prevKeyframe.UpdateFlags;

			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				float varianceFactor = 1F - random.NextFloat() * 2;
				float endValue = keyframes[particle->KeyFrameIndex].Color.R;
				endValue += keyframes[particle->KeyFrameIndex].ColorVariance.R * varianceFactor;
				// The rate runs from the particle's current value, so earlier drift or variance is
				// absorbed: going from 1 to 0 at diffTime 1.25 gives -1.25 per second.
				particle->DeltaColorR = (endValue - particle->ColorR) * diffTime;
			}
			else
			{
				// An unflagged property holds its current value through this segment.
				particle->DeltaColorR = 0;
			}

			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				float varianceFactor = 1F - random.NextFloat() * 2;
				float endValue = keyframes[particle->KeyFrameIndex].Color.G;
				endValue += keyframes[particle->KeyFrameIndex].ColorVariance.G * varianceFactor;
				particle->DeltaColorG = (endValue - particle->ColorG) * diffTime;
			}
			else
			{
				particle->DeltaColorG = 0;
			}

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				float varianceFactor = 1F - random.NextFloat() * 2;
				float endValue = keyframes[particle->KeyFrameIndex].Color.B;
				endValue += keyframes[particle->KeyFrameIndex].ColorVariance.B * varianceFactor;
				particle->DeltaColorB = (endValue - particle->ColorB) * diffTime;
			}
			else
			{
				particle->DeltaColorB = 0;
			}

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				float varianceFactor = 1F - random.NextFloat() * 2;
				float endValue = keyframes[particle->KeyFrameIndex].Color.A;
				endValue += keyframes[particle->KeyFrameIndex].ColorVariance.A * varianceFactor;
				particle->DeltaColorA = (endValue - particle->ColorA) * diffTime;
			}
			else
			{
				particle->DeltaColorA = 0;
			}

			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				float varianceFactor = 1F - random.NextFloat() * 2;
				particle->DeltaSizeX = (keyframes[particle->KeyFrameIndex].Size.X + keyframes[particle->KeyFrameIndex].SizeVariance.X * varianceFactor - particle->SizeX) * diffTime;
			}
			else
			{
				particle->DeltaSizeX = 0;
			}

			if ((flags & ParticlesFlags.SizeY) != 0)
			{
				float varianceFactor = 1F - random.NextFloat() * 2;
				particle->DeltaSizeY = (keyframes[particle->KeyFrameIndex].Size.Y + keyframes[particle->KeyFrameIndex].SizeVariance.Y * varianceFactor - particle->SizeY) * diffTime;
			}
			else
			{
				particle->DeltaSizeY = 0;
			}

			if ((flags & ParticlesFlags.Rotate) != 0)
			{
				float varianceFactor = 1F - random.NextFloat() * 2;
				particle->DeltaRotate = (keyframes[particle->KeyFrameIndex].Rotate + keyframes[particle->KeyFrameIndex].RotateVariance * varianceFactor - particle->Rotate) * diffTime;
			}
			else
			{
				particle->DeltaRotate = 0;
			}

			// This draw happens whether or not Frame is flagged. Unflagged, FrameSpeed is redrawn
			// from the emitter's base speed and variance instead of targeting a keyframe frame.
			float frameVarianceFactor = 1F - random.NextFloat() * 2;
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (keyframes[particle->KeyFrameIndex].Frame + keyframes[particle->KeyFrameIndex].FrameVariance * frameVarianceFactor - particle->Frame) * diffTime;
			}
			else
			{
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * frameVarianceFactor;
			}

			// The particle continues toward its new target keyframe with fresh per-second rates.
			return true;
		}
	}
}
