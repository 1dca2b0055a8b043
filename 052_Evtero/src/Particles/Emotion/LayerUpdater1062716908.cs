/*
 * Simulates one layer of 2D particles that are stored as packed Particle5750856 records in the
 * layer's byte buffer, moving live particles forward each frame and spawning new ones. Update
 * first steps or retires every live particle. It then emits the queued burst particles for each
 * emitter context, and after that emits continuous particles at a fixed time interval, carrying
 * leftover time in EmitCount. InitParticle samples start values from the emitter and keyframe 0,
 * NextKeyFrame turns the gap to the following keyframe into per-second rates, and ProcessLifeTime
 * reports when that keyframe is reached. StepParticle applies those rates, the forces and a
 * mirrored-tile turbulence lookup, while live particles stay packed at the front of the buffer, up
 * to ParticlesCount.
 */
using Evtero.Utils;
using System;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1062716908 : LayerUpdater
	{
		/// <summary>
		/// Byte size of one particle record; Update reads ParticlesData as a contiguous array of
		/// these records.
		/// </summary>
		public unsafe override int ParticleSize => sizeof(Particle5750856);

		/// <summary>
		/// Fills a new particle's start state. The random draws happen in a fixed order, so
		/// reordering them changes every particle produced from the same seed. Needs
		/// layer.KeyFrames to hold at least one keyframe. Leaves the rates to NextKeyFrame, which
		/// Update calls right after each InitParticle.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
			in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
		{
			var importPosition = new Vector2D();
			ref var emitter = ref layer.Emitter;

			float variance;

			// Maps NextFloat to a signed factor: 0 gives 1, 0.5 gives 0, and values near 1 give
			// values near -1.
			variance = 1.0f - random.NextFloat() * 2.0f;

			particle->LifeTime = emitter.LifeTime +
				emitter.LifeTimeVariance * variance;

			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;

			// Compute delta from emitter difference
			var emitter1 = new Vector2D(
				(emitterContext.PrevPosition.X - emitterContext.Position.X) * delta,
				(emitterContext.PrevPosition.Y - emitterContext.Position.Y) * delta);

			// delta is the fraction of the frame that passed since this particle's emission, so
			// EmitPosition moves that far back toward PrevPosition. Example: Position.X 10,
			// PrevPosition.X 0, delta 0.75 gives 10 + (0 - 10) * 0.75 = 2.5. Burst emission passes
			// 0, which keeps the current position.
			particle->EmitPosition.X = emitterContext.Position.X + emitter1.X;
			particle->EmitPosition.Y = emitterContext.Position.Y + emitter1.Y;

			// The emitter function gives a local offset within the emitter shape; jitter and the
			// emitter position relative to origin are added next.
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out importPosition);

			float i = random.NextFloat();
			importPosition.X += (i * 2.0f - 1.0f) * emitter.PositionVariance.X;
			importPosition.X += emitter.EmitterPosition.X - origin.X;

			i = random.NextFloat();
			importPosition.Y += (i * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			importPosition.Y += emitter.EmitterPosition.Y - origin.Y;

			// Only the 2x2 part of the transform is applied, with no translation, so Position
			// stays an offset from EmitPosition.
			particle->Position.X = (transform.A * importPosition.X) + (transform.B * importPosition.Y);
			particle->Position.Y = (transform.C * importPosition.X) + (transform.D * importPosition.Y);

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// The direction comes from the offset shifted by DirectionOrigin. A zero vector is
			// left unnormalized, which avoids a division by zero, and it then gets no speed from
			// Speed below.
			importPosition.X += emitter.DirectionOrigin.X;
			importPosition.Y += emitter.DirectionOrigin.Y;

			if (importPosition.X != 0 || importPosition.Y != 0)
				Vector2D.Normalize(in importPosition, out importPosition);

			// The transform is applied after normalizing, so a transform that scales also scales
			// the launch speed.
			particle->Direction.X = (transform.A * importPosition.X) + (transform.B * importPosition.Y);
			particle->Direction.Y = (transform.C * importPosition.X) + (transform.D * importPosition.Y);

			//----

			variance = 1.0f - random.NextFloat() * 2.0f;

			float r = emitter.Speed + emitter.SpeedVariance * variance;

			particle->Direction.X *= r;
			particle->Direction.Y *= r;

			//----

			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;

			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;

			// Added after the speed scaling, so SpeedInheritance is not multiplied by Speed.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			//----

			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorR = layer.KeyFrames[0].Color.R;
			// Mixes the keyframe color with the emitter context's color. Example: key R 200,
			// context R 100 and ColorInheritance 0.25 give 200 * 0.75 + 100 * 0.25 = 175, before
			// the variance is added.
			particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR = particle->ColorR + (layer.KeyFrames[0].ColorVariance.R * variance);

			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG = particle->ColorG + (layer.KeyFrames[0].ColorVariance.G * variance);

			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB = particle->ColorB + (layer.KeyFrames[0].ColorVariance.B * variance);

			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA = particle->ColorA + (layer.KeyFrames[0].ColorVariance.A * variance);

			//----

			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX = particle->SizeX + (layer.KeyFrames[0].SizeVariance.X * variance);
			// RenderSizeX starts equal to SizeX, and StepParticle later adds turbulence to it.
			particle->RenderSizeX = particle->SizeX;

			//----

			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->Rotate = layer.KeyFrames[0].Rotate + (layer.KeyFrames[0].RotateVariance * variance);

			//----

			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->Frame = layer.KeyFrames[0].Frame + (layer.KeyFrames[0].FrameVariance * variance);

			//----

			variance = 1.0f - random.NextFloat() * 2.0f;
			// Provisional only, since NextKeyFrame overwrites FrameSpeed when it sets the rates
			// toward keyframe 1.
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
		}

		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin,
			in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime is in milliseconds; every rate and lifetime below works in seconds.
			var timeInSeconds = (float)frameTime * 0.001f;
			// Used to turn leftover emission time into a fraction of this frame for InitParticle.
			var irpart = 1.0f / timeInSeconds;

			layer.ElapsedTime += timeInSeconds;
			// Pinning keeps the particle pointers valid for the whole block.
			fixed (byte* ptr = layer.ParticlesData)
			{
				var particles = (Particle5750856*)ptr;
				// Holds the per-frame values shared by every StepParticle call: the layer's
				// elapsed time and the scaled gravity and wind.
				var context = stackalloc PhysicsEnvironmentContext[1];
				context->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);
				var emitterContexts = layer.EmitterContexts;
				var maxParticles = (uint)layer.EmitterEnvironment.ParticleLimit;

				// The emission cap is the smaller of the configured limit and the buffer capacity.
				if (maxParticles > layer.Capacity)
					maxParticles = layer.Capacity;

				for (var i = 0; i < layer.ParticlesCount; i++)
				{
					// ProcessLifeTime is true while the particle is still before its target
					// keyframe, and it then steps a full frame.
					if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
						StepParticle(in layer.PhysicsEnvironment, context, particles + i, timeInSeconds);
					else
					{
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i))
						{
							// Swap-remove: the last particle fills this slot, so particle order is
							// not kept. The i-- below makes the moved particle get processed this
							// frame.
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// Takes back the frame time that ProcessLifeTime added, because the
							// retry adds it again. The particle then steps the whole frame with
							// its new rates, or moves on again if the next keyframe is also
							// passed.
							particles[i].ElapsedTime -= timeInSeconds;
						}

						// Retries the same slot, which now holds either the swapped-in particle or
						// this particle aimed at a new keyframe.
						i--;
					}
				}

				// Runs once per frame, before any particle is emitted.
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

				for (var i = 0; i < layer.EmittersCount; i++)
				{
					ref var emitterContext = ref emitterContexts[i];

					// Burst particles still queued when the cap is reached stay in
					// EmitParticleCount for later frames.
					while (emitterContext.EmitParticleCount > 0 &&
						layer.ParticlesCount < maxParticles)
					{
						InitParticle(random, layer, ref emitterContext, in origin,
							in transform, particles + layer.ParticlesCount, 0);
						// Sets the rates from keyframe 0 toward keyframe 1 for the new particle.
						NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

						layer.ParticlesCount++;
						emitterContext.EmitParticleCount -= 1;
					}
				}

				ref var emitterEnvironemtn = ref layer.EmitterEnvironment;
				var emissionRate = emitterEnvironemtn.EmissionRate;

				// EmissionRate is the number of seconds between particles; zero or less turns
				// continuous emission off.
				if (emissionRate > 0)
				{
					for (var i = 0; i < layer.EmittersCount; i++)
					{
						ref var emitterContext = ref emitterContexts[i];
						// Time is added before the checks, so a context keeps aging while it is
						// outside its emission window.
						var elapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0)
							continue;

						// A Duration of -1 means there is no time limit.
						if (emitterEnvironemtn.Duration != -1.0f && elapsedTime > emitterEnvironemtn.Duration)
							continue;

						// The window is checked only when it is narrower than the full lifetime.
						// Example: Start 0.2, End 0.5 and LifeTime 4 allow emission from 0.8 s to
						// 2 s.
						if (emitterEnvironemtn.StartEmitTimePercent != 0.0f ||
							emitterEnvironemtn.EndEmitTimePercent != 1.0f)
						{
							var startEmitTime = emitterEnvironemtn.StartEmitTimePercent * emitterContext.LifeTime;
							var endEmitTime = emitterEnvironemtn.EndEmitTimePercent * emitterContext.LifeTime;

							if (emitterContext.ElapsedTime < startEmitTime ||
								emitterContext.ElapsedTime > endEmitTime)
								continue;
						}

						// "Continuous" emission
						// Random time creation relative to time interval
						var dt = emitterContext.EmitCount + timeInSeconds;

						// Example: rate 0.1, carried 0.05 and frame 0.2 give dt 0.25, which emits
						// particles aged 0.15 and 0.05 and carries 0.05 forward.
						while (dt >= emissionRate && layer.ParticlesCount < maxParticles)
						{
							dt -= (float)emissionRate;

							// dt * irpart is the emitted particle's age as a fraction of the
							// frame. Example: 0.15 / 0.2 places it 75% of the way back toward
							// PrevPosition.
							InitParticle(random, layer, ref emitterContext, in origin,
								in transform, particles + layer.ParticlesCount, dt * irpart);

							NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, dt);
							while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
								kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
							if (kept)
							{
								// Stepping by its age puts a particle emitted earlier in the frame
								// further along its path. A particle that is not kept leaves the
								// slot free for the next emission to overwrite.
								StepParticle(in layer.PhysicsEnvironment, context, particles + layer.ParticlesCount, dt);
								layer.ParticlesCount++;
							}
						}

						// When the cap stops the loop, this drops the backlog so it does not build
						// up. Example: 0.35 with rate 0.1 leaves about 0.05.
						if (dt >= emissionRate)
							dt %= (float)emissionRate;

						// Contexts skipped above keep their old EmitCount.
						emitterContext.EmitCount = dt;
					}
				}
			}
		}

		/// <summary>
		/// KeyFrameIndex points at the keyframe the particle is moving toward. Example: LifeTime 2
		/// and a target StartTimePercent of 0.5 give a boundary at 1 s.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += (float)timeInSeconds;

			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Gravity and wind are multiplied by scale once per frame instead of once per particle.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
			PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Velocity is updated before position in each step. RenderPosition and RenderSizeX are
		/// rebuilt from Position and SizeX on every call, so the blend and turbulence offsets never
		/// build up across frames.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context,
			Particle5750856* particle, float timeInSeconds)
		{
			// Linear rates toward the target keyframe, set by NextKeyFrame.
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			var acceleration = Vector2D.Zero;

			// Radial and tangential force
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				// Radial force acts along Position, which is the offset from EmitPosition, so it
				// pushes away from or toward the emit point. It is skipped at zero offset, where
				// there is no direction.
				Vector2D.Normalize(in particle->Position, out acceleration);

				// The perpendicular (y, -x) carries the tangential force.
				var normal = new Vector2D(acceleration.Y, -acceleration.X);

				acceleration.X *= particle->RadialAccel;
				acceleration.Y *= particle->RadialAccel;
				normal.X *= particle->TangentialAccel;
				normal.Y *= particle->TangentialAccel;

				// straight acceleration
				acceleration.X += normal.X;
				acceleration.Y += normal.Y;
			}

			// Gravity
			acceleration.X += context->Gravity.X;
			acceleration.Y += context->Gravity.Y;

			// Magnetic point attraction
			var magneticAttraction = new Vector2D(
				(physicsEnvironment.MagneticPoint.X -
					particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce,
				(physicsEnvironment.MagneticPoint.Y -
					particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce);

			// The magnetic pull grows with the distance from the particle's world position to
			// MagneticPoint, like a spring.
			Vector2D.Add(in acceleration, in magneticAttraction, out acceleration);

			// Air resistance
			var airResistance = new Vector2D(
				-particle->Direction.X * physicsEnvironment.AirResistance,
				-particle->Direction.Y * physicsEnvironment.AirResistance);

			// Air resistance opposes the current velocity in proportion to it.
			Vector2D.Add(in acceleration, in airResistance, out acceleration);

			//----

			particle->Direction.X += (acceleration.X * timeInSeconds);
			// The position step below uses this updated velocity.
			particle->Direction.Y += (acceleration.Y * timeInSeconds);

			//----

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			//----

			particle->Position.X += context->Wind.X * timeInSeconds;
			// Wind moves the position directly instead of the velocity, so air resistance does not
			// slow it.
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			//----

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			//----

			var currentBlendAlpha = (float)(particle->ElapsedTime / particle->LifeTime) *
				physicsEnvironment.BlendAlphaMultiplier;

			// The blend weight grows with age. Example: elapsed 1, LifeTime 2 and multiplier 0.5
			// give 0.25.
			Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition,
				currentBlendAlpha, out particle->RenderPosition);

			// The lookup point scrolls over time by TurbulenceEvolution times the layer's elapsed
			// time, and the cast to int truncates it toward zero.
			var texelX = (int)(particle->RenderPosition.X +
				physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);

			var texelY = (int)(particle->RenderPosition.Y +
				physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

			// Reflect values below 0 to make surfaces more randomized
			texelX = texelX < 0 ? -texelX : texelX;
			texelY = texelY < 0 ? -texelY : texelY;

			// Alternate next tile in x and y
			var tileX = texelX / physicsEnvironment.TurbulenceMapImageSize.Width;
			var tileY = texelY / physicsEnvironment.TurbulenceMapImageSize.Height;

			// Compute texel U and V position 
			var texelU = texelX - (tileX * physicsEnvironment.TurbulenceMapImageSize.Width);
			var texelV = texelY - (tileY * physicsEnvironment.TurbulenceMapImageSize.Height);

			// Mirror texel if tile is alternated (so there remains no obvious hard seam) 
			texelU += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (texelU << 1)) * (tileX & 1);
			// On odd tiles u becomes Width - 1 - u. Example: Width 64 and texelX 70 give tile 1
			// and u 6, which is mirrored to 57.
			texelV += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (texelV << 1)) * (tileY & 1);

			// fade over time since emitting
			var iTZ = (float)particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

			// Example: a FadeInTime of 0.5 and an age of 0.25 give half strength; the factor stops
			// at 1.
			if (iTZ > 1.0f)
				iTZ = 1.0f;

			//-----

			var colors = (byte*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
			// Reads two values from a map of one byte per texel, stored in rows of Width bytes: X
			// at (u, v) and Y at (u, Height - 1 - v), the row flipped vertically.
			var noise = new Vector2D(
				(colors + texelU)[texelV * physicsEnvironment.TurbulenceMapImageSize.Width],
				(colors + texelU)[
						(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - texelV) *
						physicsEnvironment.TurbulenceMapImageSize.Width]
				);

			// Maps bytes to about -1..1: 0 gives -1 and 255 gives 1.
			Vector2D.Multiply(in noise, 1.0f / 255.0f * 2.0f, out noise);
			Vector2D.Subtract(in noise, 1.0f, out noise);

			var turbulence = new Vector2D();

			Vector2D.Multiply(in noise, physicsEnvironment.TurbulenceAffectPosition * iTZ, out turbulence);
			Vector2D.Add(in particle->RenderPosition, in turbulence, out particle->RenderPosition);

			var iTSZ = physicsEnvironment.TurbulenceAffectSize * iTZ;
			// Only the noise X component changes the size.
			particle->RenderSizeX += noise.X * iTSZ;

			if (particle->RenderSizeX < 0)
				particle->RenderSizeX = 0;
		}

		/// <summary>
		/// Aims the particle at the next keyframe and sets per-second rates so that each flagged
		/// value reaches its sampled target when that keyframe's time arrives. Returns false only
		/// from the last-keyframe case below.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter,
			KeyFrame2[] keyframes, Particle5750856* particle)
		{
			// At the last keyframe there is no target to move toward. With loopback the particle
			// restarts from keyframe 0 with elapsed time reset, keeping its current values as the
			// start. A particle with no lifetime ends even with Loopback.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
					return false;

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0f;
			}

			ref var keyFrame = ref keyframes[particle->KeyFrameIndex];

			// The flags come from the keyframe being left and decide which values change on the
			// way to the next one.
			var flags = keyFrame.UpdateFlags;

			particle->KeyFrameIndex++;

			float variance;
			float ir;
			float newValue;

			ref var nextKeyFrame = ref keyframes[particle->KeyFrameIndex];

			// ir is one over the time left. Example: StartTimePercent 1, LifeTime 2 and elapsed
			// 0.5 give 1 / 1.5, so ColorA moving from 1 to 0 changes at about -0.667 per second.
			ir = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				newValue = (float)nextKeyFrame.Color.R;
				particle->DeltaColorR = ((newValue + nextKeyFrame.ColorVariance.R * variance) - particle->ColorR) * ir;
			}
			else
				particle->DeltaColorR = 0.0f;

			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				newValue = (float)nextKeyFrame.Color.G;
				particle->DeltaColorG = ((newValue + nextKeyFrame.ColorVariance.G * variance) - particle->ColorG) * ir;
			}
			else
				particle->DeltaColorG = 0.0f;

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				newValue = (float)nextKeyFrame.Color.B;
				particle->DeltaColorB = ((newValue + nextKeyFrame.ColorVariance.B * variance) - particle->ColorB) * ir;
			}
			else
				particle->DeltaColorB = 0.0f;

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				newValue = (float)nextKeyFrame.Color.A;
				particle->DeltaColorA = ((newValue + nextKeyFrame.ColorVariance.A * variance) - particle->ColorA) * ir;
			}
			else
				particle->DeltaColorA = 0.0f;

			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				newValue = nextKeyFrame.Size.X;
				particle->DeltaSizeX = ((newValue + nextKeyFrame.SizeVariance.X * variance) - particle->SizeX) * ir;
			}
			else
				particle->DeltaSizeX = 0.0f;

			if ((flags & ParticlesFlags.Rotate) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				newValue = nextKeyFrame.Rotate;
				particle->DeltaRotate = ((newValue + nextKeyFrame.RotateVariance * variance) - particle->Rotate) * ir;
			}
			else
				particle->DeltaRotate = 0.0f;

			// This draw is used by both branches below, so it is taken whether or not the Frame
			// flag is set.
			variance = 1.0f - random.NextFloat() * 2.0f;

			// Without the Frame flag, FrameSpeed is sampled again from the emitter instead of
			// being aimed at the keyframe's Frame.
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				newValue = nextKeyFrame.Frame;
				particle->FrameSpeed = ((newValue + nextKeyFrame.FrameVariance * variance) - particle->Frame) * ir;
			}
			else
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;

			return true;
		}
	}
}
