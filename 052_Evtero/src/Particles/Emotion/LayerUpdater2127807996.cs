/*
 * Spawns, ages and moves the particles of one layer, whose records are Particle13877320 structs
 * packed into the layer's byte buffer. Update runs once per frame: it ages each live particle with
 * ProcessLifeTime, advances or removes it with NextKeyFrame, moves the rest with StepParticle, and
 * then spawns new particles. Spawning first uses the queued burst count of each emitter context
 * and then time-based emission, capped by both the particle limit and the buffer capacity.
 * InitParticle sets a new particle's start values from keyframe 0 and the emitter. NextKeyFrame,
 * called right after it, turns the following keyframe into per-second rates that StepParticle
 * applies.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion {
	public class LayerUpdater2127807996 : LayerUpdater
	{
		/// <summary>
		/// Byte size of one particle record; Update reads ParticlesData as back-to-back records of
		/// this struct.
		/// </summary>
		public override unsafe int ParticleSize
		{
			get => sizeof(Particle13877320);
		}

		/// <summary>
		/// delta is the fraction of the current frame by which this spawn lies in the past: 0
		/// places the particle at the context's current position and 1 at its previous one.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
		{
			Vector2D randomVector, position;
			ref Emitter emitter = ref layer.Emitter;
			// Maps a random draw to a signed factor around zero so each variance spreads both
			// ways; a draw of 0.25 gives 0.5, and 0.75 gives -0.5. The same pattern recurs for
			// every varied value below.
			float randomValue = 1.0f - random.NextFloat() * 2.0f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomValue;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;
			Vector2D _;
			// Interpolates back from Position toward PrevPosition by delta, so particles emitted
			// earlier in the frame start along the path the emitter moved; with delta 0.5 the
			// point is halfway.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out _);
			Vector2D.Multiply(in _, delta, out _);
			Vector2D.Add(in emitterContext.Position, in _, out particle->EmitPosition);
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);
			// These two draws also pick the color mask pixel further down, so the mask color
			// matches where inside the variance box the particle lands.
			randomVector.X = random.NextFloat();
			position.X += (randomVector.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			position.X += emitter.EmitterPosition.X - origin.X;
			randomVector.Y = random.NextFloat();
			position.Y += (randomVector.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			position.Y += emitter.EmitterPosition.Y - origin.Y;
			// Applies the 2x2 transform to the local offset; EmitPosition stays untransformed and
			// is only added back for rendering.
			particle->Position.X = transform.A * position.X + transform.B * position.Y;
			particle->Position.Y = transform.C * position.X + transform.D * position.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomValue), out float cos, out float sin);
			// The launch direction goes through the same transform as the position, then is scaled
			// by the varied speed to become a velocity.
			particle->Direction.X = transform.A * cos + transform.B * sin;
			particle->Direction.Y = transform.C * cos + transform.D * sin;
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			float speed = emitter.Speed + emitter.SpeedVariance * randomValue;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomValue;
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomValue;
			// Adds a share of the emitter context's own motion; with SpeedInheritance 0 the
			// particle ignores it.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
			// Scales the 0 to 1 draws to pixel coordinates; with a width of 101 and a draw of 0.5,
			// x is 50.
			int x = (int)(randomVector.X * (emitter.ColorMaskImageSize.Width - 1));
			int y = (int)(randomVector.Y * (emitter.ColorMaskImageSize.Height - 1));
			uint* maskPixel = (uint*)(void*)(System.IntPtr)emitter.ColorMaskImage;
			maskPixel += x + y * emitter.ColorMaskImageSize.Width;
			Color color;
			color.Argb = *maskPixel;
			ColorF floatColor;
			// Scales each byte channel into the 0 to 1 range, for example 255 to 1.0 and 128 to
			// about 0.502.
			floatColor.R = color.R * 0.00392156862745098f;
			floatColor.G = color.G * 0.00392156862745098f;
			floatColor.B = color.B * 0.00392156862745098f;
			floatColor.A = color.A * 0.00392156862745098f;
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			// Each channel starts at keyframe 0's color times the mask, is blended toward the
			// context color by ColorInheritance (0 keeps the keyframe value, 1 takes the context
			// value), then gets its variance. The mask value is stored so NextKeyFrame can apply
			// it to later keyframe colors too.
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorMaskR = floatColor.R;
			particle->ColorR *= floatColor.R;
			particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomValue;
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorMaskG = floatColor.G;
			particle->ColorG *= floatColor.G;
			particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomValue;
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorMaskB = floatColor.B;
			particle->ColorB *= floatColor.B;
			particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomValue;
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorMaskA = floatColor.A;
			particle->ColorA *= floatColor.A;
			particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomValue;
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			// Size follows the color pattern without a mask; RenderSizeX is the copy read for
			// drawing.
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomValue;
			particle->RenderSizeX = particle->SizeX;
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomValue;
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomValue;
		}

		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime is in milliseconds; 16 ms gives 0.016 s and a multiplicativeTime of 62.5,
			// used to turn leftover emission time into a frame fraction.
			float timeInSeconds = frameTime * 0.001f;
			float multiplicativeTime = 1.0f / timeInSeconds;
			layer.ElapsedTime += timeInSeconds;
			fixed (byte* particlesData = layer.ParticlesData)
			{
				Particle13877320* particles = (Particle13877320*)particlesData;
				// One physics context, scaled once per update, is shared by every particle stepped
				// in this call.
				PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
				physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);
				for (int particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++)
				{
					// Survivors of their current keyframe segment are moved. For the others, the
					// particle at this index is handled again after a keyframe change or removal,
					// which the decrement further down arranges.
					if (ProcessLifeTime(&particles[particleIndex], layer.KeyFrames, timeInSeconds))
					{
						StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + particleIndex, timeInSeconds);
					}
					else
					{
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + particleIndex))
						{
							// Removal swaps the last particle into this slot, so order is not
							// kept; that moved particle has not been processed yet and is handled
							// on the retry.
							layer.ParticlesCount--;
							particles[particleIndex] = particles[layer.ParticlesCount];
						}
						else
						{
							// Undoes this frame's time so that the retry's ProcessLifeTime adds it
							// back against the new keyframe's end, leaving the net elapsed time
							// unchanged.
							particles[particleIndex].ElapsedTime -= timeInSeconds;
						}
						particleIndex--;
					}
				}
				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
				EmitterContext[] emitterContexts = layer.EmitterContexts;
				uint maxParticles = (uint)layer.EmitterEnvironment.ParticleLimit;
				// The limit can never exceed the buffer, so the writes at index ParticlesCount
				// stay inside it.
				if (maxParticles > layer.Capacity)
				{
					maxParticles = layer.Capacity;
				}
				for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
				{
					ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];
					// Burst emission: each context spends its queued count at once until the limit
					// is reached, and the remainder stays queued for later frames. NextKeyFrame's
					// result is not checked here, so each burst particle is counted.
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < maxParticles)
					{
						InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0.0f);
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
						layer.ParticlesCount++;
						emitterContext.EmitParticleCount -= 1;
					}
				}
				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				float emissionRate = emitterEnvironment.EmissionRate;
				if (emissionRate > 0.0f)
				{
					for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];
						ref float emitterElapsedTime = ref emitterContext.ElapsedTime;
						// Adds the frame time to the context's clock through the ref and keeps the
						// new value for the checks below.
						float elapsedTime = emitterElapsedTime += timeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0)
						{
							continue;
						}
						// A Duration of -1 lets the context emit with no time limit.
						if (emitterEnvironment.Duration != -1 && elapsedTime > emitterEnvironment.Duration)
						{
							continue;
						}
						// The emission window is a fraction of the context's lifetime, checked
						// only when it differs from the full 0 to 1 range; with LifeTime 4 and
						// 0.25 to 0.5, emission happens between 1 s and 2 s.
						if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
						{
							float emitStartTimeInSeconds = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
							float emitEndTimeInSeconds = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
							if (emitterContext.ElapsedTime < emitStartTimeInSeconds || emitterContext.ElapsedTime > emitEndTimeInSeconds)
							{
								continue;
							}
						}
						// EmissionRate acts as seconds per particle. For example, a carried 0.01 s
						// plus a 0.016 s frame at a rate of 0.01 gives two particles with
						// leftovers of 0.016 and 0.006, and 0.006 carries over.
						float timeToEmit = emitterContext.EmitCount + timeInSeconds;
						while (timeToEmit >= emissionRate && layer.ParticlesCount < maxParticles)
						{
							timeToEmit -= emissionRate;
							// Leftover time times multiplicativeTime is the frame fraction
							// InitParticle uses to place the spawn along the emitter's path.
							InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, timeToEmit * multiplicativeTime);
							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, timeToEmit);
							while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
								kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
							// A particle that is not kept is not counted, so the next spawn
							// overwrites its slot.
							if (kept)
							{
								StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + layer.ParticlesCount, timeToEmit);
								layer.ParticlesCount++;
							}
						}
						// Only true when the limit stopped the loop; it drops whole missed
						// intervals so a backlog does not burst out later.
						if (timeToEmit >= emissionRate)
						{
							timeToEmit %= emissionRate;
						}
						emitterContext.EmitCount = timeToEmit;
					}
				}
			}
		}

		/// <summary>
		/// The index points at the keyframe being moved toward; with LifeTime 2 and
		/// StartTimePercent 0.5 this returns true while ElapsedTime is below 1.0.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Scales gravity and wind by the layer's scale once per update instead of once per
		/// particle.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
			Vector2D.Multiply(scale, environment.Wind, out context->Wind);
		}

		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle13877320* particle, float timeInSeconds)
		{
			// Advances the rates set by NextKeyFrame, so each value reaches its target at the next
			// keyframe's start.
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Frame += timeInSeconds * particle->FrameSpeed;
			Vector2D acceleration = Vector2D.Zero;
			// Radial and tangential forces are skipped at the emit point itself, where the offset
			// has no direction to normalize.
			if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
			{
				Vector2D.Normalize(particle->Position, out Vector2D radialAcceleration);
				// The perpendicular (y, -x) of the outward unit vector gives the tangential
				// direction.
				Vector2D tangentialAcceleration = new Vector2D(radialAcceleration.Y, -radialAcceleration.X);
				radialAcceleration.X *= particle->RadialAccel;
				radialAcceleration.Y *= particle->RadialAccel;
				tangentialAcceleration.X *= particle->TangentialAccel;
				tangentialAcceleration.Y *= particle->TangentialAccel;
				acceleration.X = radialAcceleration.X + tangentialAcceleration.X;
				acceleration.Y = radialAcceleration.Y + tangentialAcceleration.Y;
			}
			acceleration.X += context->Gravity.X;
			acceleration.Y += context->Gravity.Y;
			Vector2D magneticAcceleration;
			// The pull is proportional to the distance from the particle's absolute position to
			// MagneticPoint.
			magneticAcceleration.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			magneticAcceleration.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(acceleration, magneticAcceleration, out acceleration);
			Vector2D airResistance;
			// Drag is opposite and proportional to the current velocity.
			airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(acceleration, airResistance, out acceleration);
			// Velocity is updated before position, so this step's acceleration already moves the
			// particle; wind shifts the position without changing the velocity.
			particle->Direction.X += acceleration.X * timeInSeconds;
			particle->Direction.Y += acceleration.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			// The blend weight grows with the share of life used; at half its life with a
			// multiplier of 0.5 it is 0.25.
			float blendAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);

			// The Bezier curve is sampled at the life fraction and added as an offset on top of
			// the blended render position.
			float elapsedAlpha = particle->ElapsedTime / particle->LifeTime;
			Vector2D.CubicBezierInterpolation(
				physicsEnvironment.StartPoint,
				physicsEnvironment.CPoint1,
				physicsEnvironment.CPoint2,
				physicsEnvironment.EndPoint,
				elapsedAlpha,
				out Vector2D bezierPosition
			);
			Vector2D.Add(particle->RenderPosition, bezierPosition, out particle->RenderPosition);
		}

		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle)
		{
			// Loopback restarts the particle's keyframe sequence and its elapsed time rather than
			// removing it. A particle with no lifetime ends even with Loopback.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
				{
					return false;
				}
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0f;
			}
			// The flags of the keyframe being left decide which values animate toward the next
			// one; unflagged values get a zero rate and stay constant.
			ref KeyFrame2 prevFrame = ref keyframes[particle->KeyFrameIndex];
			ParticlesFlags updateFlags = prevFrame.UpdateFlags;
			particle->KeyFrameIndex++;
			float multiplicativeTime, randomValue;
			float value, value2, value3, value4;
			ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
			// Inverse of the seconds left until the next keyframe, so each delta is a per-second
			// rate; moving ColorR from 0.2 to 0.8 with 0.5 s left gives 1.2 per second.
			multiplicativeTime = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			if ((updateFlags & ParticlesFlags.ColorR) != 0)
			{
				randomValue = 1.0f - random.NextFloat() * 2.0f;
				value = nextKeyFrame.Color.R * particle->ColorMaskR;
				particle->DeltaColorR = (value + nextKeyFrame.ColorVariance.R * randomValue - particle->ColorR) * multiplicativeTime;
			}
			else
			{
				particle->DeltaColorR = 0.0f;
			}
			if ((updateFlags & ParticlesFlags.ColorG) != 0)
			{
				randomValue = 1.0f - random.NextFloat() * 2.0f;
				value2 = nextKeyFrame.Color.G * particle->ColorMaskG;
				particle->DeltaColorG = (value2 + nextKeyFrame.ColorVariance.G * randomValue - particle->ColorG) * multiplicativeTime;
			}
			else
			{
				particle->DeltaColorG = 0.0f;
			}
			if ((updateFlags & ParticlesFlags.ColorB) != 0)
			{
				randomValue = 1.0f - random.NextFloat() * 2.0f;
				value3 = nextKeyFrame.Color.B * particle->ColorMaskB;
				particle->DeltaColorB = (value3 + nextKeyFrame.ColorVariance.B * randomValue - particle->ColorB) * multiplicativeTime;
			}
			else
			{
				particle->DeltaColorB = 0.0f;
			}
			if ((updateFlags & ParticlesFlags.ColorA) != 0)
			{
				randomValue = 1.0f - random.NextFloat() * 2.0f;
				value4 = nextKeyFrame.Color.A * particle->ColorMaskA;
				particle->DeltaColorA = (value4 + nextKeyFrame.ColorVariance.A * randomValue - particle->ColorA) * multiplicativeTime;
			}
			else
			{
				particle->DeltaColorA = 0.0f;
			}
			if ((updateFlags & ParticlesFlags.SizeX) != 0)
			{
				randomValue = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * randomValue - particle->SizeX) * multiplicativeTime;
			}
			else
			{
				particle->DeltaSizeX = 0.0f;
			}
			// This draw happens whether or not Frame is flagged, so the number of random draws per
			// keyframe does not depend on that flag.
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			if ((updateFlags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * randomValue - particle->Frame) * multiplicativeTime;
			}
			else
			{
				// Without a Frame target, the frame advances at a fresh emitter speed instead of
				// aiming at a keyframe value.
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomValue;
			}
			return true;
		}
	}
}
