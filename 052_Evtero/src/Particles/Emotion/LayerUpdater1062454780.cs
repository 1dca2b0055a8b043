/*
 * Simulates one layer of a 2D particle effect, with each particle stored as an unmanaged
 * Particle5488712 record packed into the layer's byte buffer. Each Update ages the live particles
 * with ProcessLifeTime and moves them with StepParticle. It advances them through the layer's
 * keyframes with NextKeyFrame and removes dead ones by moving the last record into their slot. It
 * then emits burst particles and time-based particles from each emitter context, capped by the
 * smaller of ParticleLimit and Capacity. InitParticle sets a new particle's starting values, and
 * NextKeyFrame must follow it to set the per-second deltas that StepParticle applies.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;
using static Evtero.Utils.MathHelper;
#pragma warning disable RECS0165
#pragma warning disable RECS0017
#pragma warning disable RECS0096
namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1062454780 : LayerUpdater
	{
		/// <summary>
		/// Byte size of one Particle5488712 record, the stride Update uses when it reads
		/// ParticlesData as an array of records.
		/// </summary>
		public override unsafe int ParticleSize
		{
			get
			{
				return sizeof(Particle5488712);
			}
		}
		/// <summary>
		/// Sets a new particle's lifetime, position, velocity, accelerations, color, size and frame
		/// from the emitter and keyframe 0, leaving the per-second deltas to NextKeyFrame. A delta
		/// from 0 to 1 places the spawn point between the context's current position (0) and its
		/// previous position (1).
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712 * particle, float delta)
		{
			/* Random source */
			float num;
			Vector2D emitterPosition;

			/* Source things */
			ref Emitter emd = ref layer.Emitter;
			/* LifeTime */
			num = 1.0f - random.NextFloat() * 2.0f;
			// Each "1 - 2r" draw turns a random value into a signed weight for a variance; for r
			// in [0,1] it spans [-1,1], so LifeTime 2 with variance 0.5 gives 1.5 to 2.5.
			particle->LifeTime = emd.LifeTime + emd.LifeTimeVariance * num;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0F;
/* Position */
			Vector2D lerpPosition = default;
			// Example: Position (10,0), PrevPosition (0,0) and delta 0.25 give EmitPosition
			// (7.5,0), spreading particles along the path the emitter moved this frame.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out lerpPosition);
			Vector2D.Multiply(in lerpPosition, delta, out lerpPosition);
			Vector2D.Add(in emitterContext.Position, in lerpPosition, out particle->EmitPosition);
			/* Emitter param */
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out emitterPosition);
			/* position variance */
			emitterPosition.X += (random.NextFloat() * 2.0F - 1.0F) * emd.PositionVariance.X;
			// The offset is taken relative to origin before the transform, so the 2x2 matrix acts
			// on the offset from origin.
			emitterPosition.X += emd.EmitterPosition.X - origin.X;
			emitterPosition.Y += (random.NextFloat() * 2.0F - 1.0F) * emd.PositionVariance.Y;
			emitterPosition.Y += emd.EmitterPosition.Y - origin.Y;
			/* Transform */
			particle->Position.X = transform.A * emitterPosition.X + transform.B * emitterPosition.Y;
			particle->Position.Y = transform.C * emitterPosition.X + transform.D * emitterPosition.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			/* Angle */
			num = 1.0F - random.NextFloat() * 2.0F;
			float an, ac;
			// The heading is turned by the same matrix as the offset and then scaled by the
			// sampled speed, so Direction is a velocity per second.
			CosSin(ToRadians(emd.Angle + emd.AngleVariance * num), out an, out ac);
			particle->Direction.X = transform.A * an + transform.B * ac;
			particle->Direction.Y = transform.C * an + transform.D * ac;
			/* Speed */
			num = 1.0F - random.NextFloat() * 2.0F;
			float sp = emd.Speed + emd.SpeedVariance * num;
			particle->Direction.X *= sp;
			particle->Direction.Y *= sp;
			/* Radial acceleration */
			num = 1.0F - random.NextFloat() * 2.0F;
			particle->RadialAccel = emd.RadialAccel + emd.RadialAccelVariance * num;
			/* Tangential acceleration */
			num = 1.0F - random.NextFloat() * 2.0F;
			particle->TangentialAccel = emd.TangentialAccel + emd.TangentialAccelVariance * num;
			/* Speed inheritance */
			particle->Direction.X += emitterContext.Direction.X * emd.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emd.SpeedInheritance;
			/* Color */
			num = 1.0F - random.NextFloat() * 2.0F;
			// Each channel mixes keyframe 0 and the emitter color by ColorInheritance, then adds
			// its own variance draw; R 1.0, emitter R 0.0 and inheritance 0.25 give 0.75 before
			// variance.
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorR = particle->ColorR * (1.0F - emd.ColorInheritance) + emitterContext.Color.R * emd.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * num;
			num = 1.0F - random.NextFloat() * 2.0F;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1.0F - emd.ColorInheritance) + emitterContext.Color.G * emd.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * num;
			num = 1.0F - random.NextFloat() * 2.0F;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1.0F - emd.ColorInheritance) + emitterContext.Color.B * emd.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * num;
			num = 1.0F - random.NextFloat() * 2.0F;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1.0F - emd.ColorInheritance) + emitterContext.Color.A * emd.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * num;
			/* Size */
			num = 1.0F - random.NextFloat() * 2.0F;
			// Only the X size is kept; RenderSizeX starts equal to it, and StepParticle later adds
			// turbulence to the render copy only.
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1.0f - emd.SizeInheritance) + emitterContext.Size.X * emd.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * num;
			particle->RenderSizeX = particle->SizeX;
			/* Frame */
			num = 1.0F - random.NextFloat() * 2.0f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * num;
			/* Frame speed */
			num = 1.0F - random.NextFloat() * 2.0F;
			// Update calls NextKeyFrame right after this, which replaces FrameSpeed whenever it
			// returns true.
			particle->FrameSpeed = emd.FrameSpeed + emd.FrameSpeedVariance * num;
		}
		/// <summary>
		/// frameTime is in milliseconds; fps is the same step in seconds, and fpi is its
		/// reciprocal, used to turn leftover emission time into a spawn fraction.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			float fps = frameTime * 0.001f;
			float fpi = 1.0F / fps;
			layer.ElapsedTime += fps;
			byte[] itemArr = layer.ParticlesData;
			// The pinned bytes are read as Particle5488712 records; writes reach index
			// localParticleLimit - 1, so the buffer must hold Capacity records.
			fixed (byte * particlesData = itemArr)
			{
				Particle5488712 * particles = (Particle5488712 *) particlesData;
				// One physics context on the stack holds the layer time and the scaled gravity and
				// wind for this frame, and every StepParticle call shares it.
				PhysicsEnvironmentContext * physicsContext = stackalloc PhysicsEnvironmentContext[1];
				physicsContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);
				for (int i = 0; i < layer.ParticlesCount; ++i)
				{
					// True while the particle has not yet reached the start of the keyframe it is
					// heading toward.
					if (ProcessLifeTime(particles + i, layer.KeyFrames, fps))
					{
						StepParticle(layer.PhysicsEnvironment, physicsContext, particles + i, fps);
					}
					else
					{
						// For a dead particle, the last live record is copied into slot i and the
						// count shrinks, so particle order is not kept.
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i))
						{
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// Subtracting fps cancels the addition ProcessLifeTime makes when slot
							// i is rerun, so a keyframe change does not age the particle twice.
							particles[i].ElapsedTime -= fps;
						}
						// Rerunning slot i handles either the record just moved in, which is not
						// yet processed this frame, or the same particle against its new keyframe,
						// so one particle can pass several keyframes in one frame.
						--i;
					}
				}
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				EmitterContext[] emitterContexts = layer.EmitterContexts;
				uint localParticleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (localParticleLimit > layer.Capacity)
				{
					localParticleLimit = layer.Capacity;
				}
				for (int i = 0; i < layer.EmittersCount; ++i)
				{
					ref EmitterContext emitterContext = ref emitterContexts[i];
					// Burst particles spawn at the context's current position (delta 0); any count
					// left when the cap is hit stays in EmitParticleCount for later frames.
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < localParticleLimit)
					{
						InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0);
						NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}
				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				// lei acts as the seconds between particles: EmitCount carries the unspent time,
				// and one particle is made each time lei fits into it.
				float lei = emitterEnvironment.EmissionRate;
				if (lei > 0.0F)
				{
					for (int i = 0; i < layer.EmittersCount; ++i)
					{
						ref EmitterContext emitterContext = ref emitterContexts[i];
						float elapsedTime = emitterContext.ElapsedTime += fps;
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0) continue;
						if (emitterEnvironment.Duration != -1.0F && elapsedTime > emitterEnvironment.Duration)
						{
							continue;/* For */
						}
						// The window check is skipped for the default range 0 to 1. Start 0.2, End
						// 0.5 and LifeTime 2 allow emission only while ElapsedTime is between 0.4
						// and 1.0, and a skipped context keeps its EmitCount.
						if (emitterEnvironment.StartEmitTimePercent != 0.0F || emitterEnvironment.EndEmitTimePercent != 1.0F)
						{
							float st = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
							float et = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
							if (emitterContext.ElapsedTime < st || emitterContext.ElapsedTime > et)
							{
								continue;
							}
						}
						// Example: EmitCount 0.01, fps 0.016 and lei 0.01 give 0.026. The first
						// particle has 0.016 left (delta 1, aged a full frame), the second has
						// 0.006 (delta 0.375), and 0.006 is stored.
						float lastLife = emitterContext.EmitCount + fps;
						while (lastLife >= lei && layer.ParticlesCount < localParticleLimit)
						{
							lastLife -= lei;
							InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, lastLife * fpi);
							NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, lastLife);
							while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
								kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
							if (kept)
							{
								// A kept particle is stepped by only its leftover time, matching
								// the age it was given.
								StepParticle(layer.PhysicsEnvironment, physicsContext, particles + layer.ParticlesCount, lastLife);
								layer.ParticlesCount++;
							}
						}
						// If the cap stopped the loop, the backlog is cut below one interval so
						// time is not saved up; 0.035 with lei 0.01 becomes 0.005.
						if (lastLife >= lei)
						{
							lastLife %= lei;
						}
						emitterContext.EmitCount = lastLife;
					}
				}
			}
		}
		/// <summary>
		/// Adds the time to the particle's age and compares it with the start of the keyframe at
		/// KeyFrameIndex, which NextKeyFrame has already moved on to the upcoming one.
		/// </summary>
		protected unsafe bool ProcessLifeTime (Particle5488712 * particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}
		/// <summary>
		/// Scales gravity and wind by scale into the context; Update calls this once before any
		/// StepParticle.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext * context)
		{
			Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
			Vector2D.Multiply(scale, environment.Wind, out context->Wind);
		}
		/// <summary>
		/// Advances one particle by timeInSeconds. Color, size and frame move by their per-second
		/// deltas, velocity takes the summed accelerations, and position then takes the new
		/// velocity plus wind.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext * context, Particle5488712 * particle, float timeInSeconds)
		{
			/* Color */
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			/* Size */
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			/* Frame */
			particle->Frame += timeInSeconds * particle->FrameSpeed;
			Vector2D overAcceleration = Vector2D.Zero, magneticForce, airResistance;
			/* Position */
			/* Acceleration */
			if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
			{
				// Radial and tangential acceleration follow the unit offset from EmitPosition and
				// its perpendicular (dir.Y, -dir.X); a zero offset has no direction, so both are
				// skipped.
				Vector2D dir = default;
				Vector2D.Normalize(particle->Position, out dir);
				Vector2D tangential = new Vector2D(dir.Y, -dir.X);
				dir.X *= particle->RadialAccel;
				dir.Y *= particle->RadialAccel;
				tangential.X *= particle->TangentialAccel;
				tangential.Y *= particle->TangentialAccel;
				overAcceleration.X = dir.X + tangential.X;
				overAcceleration.Y = dir.Y + tangential.Y;
			}
			overAcceleration.X += context->Gravity.X;
			overAcceleration.Y += context->Gravity.Y;
			// The magnetic pull grows with the distance from the particle's absolute position to
			// MagneticPoint, and air resistance opposes the current velocity.
			magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(overAcceleration, magneticForce, out overAcceleration);
			airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(overAcceleration, airResistance, out overAcceleration);
			particle->Direction.X += overAcceleration.X * timeInSeconds;
			particle->Direction.Y += overAcceleration.Y * timeInSeconds;
			// Velocity is updated before position, so position uses this step's velocity; wind
			// shifts position directly and never changes velocity.
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;
			// RenderPosition is rebuilt from EmitPosition and Position every step, so the blend
			// and turbulence offsets below change only what is drawn and never feed back into the
			// physics.
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			/* Blend position */
			float blendAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);
			/* Compute texture pos */
			int px = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
			int py = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
			px = px < 0 ? -px : px;
			py = py < 0 ? -py : py;
			/* Matrix pos */
			int mx = px / physicsEnvironment.TurbulenceMapImageSize.Width;
			int my = py / physicsEnvironment.TurbulenceMapImageSize.Height;
			/* Compute texture pos */
			px -= mx * physicsEnvironment.TurbulenceMapImageSize.Width;
			py -= my * physicsEnvironment.TurbulenceMapImageSize.Height;
			// The map is tiled with each odd tile mirrored. With width 64, coordinate 70 falls in
			// tile 1 at 6 and mirrors to 57, and the result always stays inside Width by Height.
			px += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (px << 1)) * (mx & 1);
			py += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (py << 1)) * (my & 1);
			/* Turbulence field fade-in */
			float fadeIn = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
			if (fadeIn > 1.0F)
			{
				fadeIn = 1.0F;
			}
			/* Fetch (direction select) */
			byte * map = (byte *)physicsEnvironment.TurbulenceMapImage;
			Vector2D turbulenceMapVector;
			// X comes from row py and Y from the vertically flipped row of the same map, so one
			// single-byte image yields two components.
			turbulenceMapVector.X = map[py * physicsEnvironment.TurbulenceMapImageSize.Width + px];
			turbulenceMapVector.Y = map[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - py) * physicsEnvironment.TurbulenceMapImageSize.Width + px];
			// The scale and offset map byte 0 to -1 and byte 255 to about 1.
			Vector2D.Multiply(turbulenceMapVector, 7.843138e-03f, out turbulenceMapVector);
			Vector2D.Subtract(turbulenceMapVector, 1.0F, out turbulenceMapVector);
			Vector2D turbulenceAffect = default;
			Vector2D.Multiply(turbulenceMapVector, physicsEnvironment.TurbulenceAffectPosition * fadeIn, out turbulenceAffect);
			Vector2D.Add(particle->RenderPosition, turbulenceAffect, out particle->RenderPosition);
			float turbulenceAffectSizeFade = physicsEnvironment.TurbulenceAffectSize * fadeIn;
			// This changes only RenderSizeX, which is reset from SizeX every step, and the result
			// is clamped at zero.
			particle->RenderSizeX += turbulenceMapVector.X * turbulenceAffectSizeFade;
			if (particle->RenderSizeX < 0.0f)
			{
				particle->RenderSizeX = 0.0f;
			}
		}
		/// <summary>
		/// Moves the particle to its next keyframe and sets per-second deltas so each flagged value
		/// reaches that keyframe's target, with variance, exactly when its age hits the keyframe's
		/// start time. Returns false when the particle should die.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712 * particle)
		{
			// On the last keyframe the particle dies unless the emitter loops and it has a
			// lifetime, in which case it restarts at keyframe 0 with its age reset.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0F)
				{
					return false;
				}
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0F;
			}
			ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
			// The flags of the keyframe being left choose which values change during the coming
			// interval; unflagged values get a zero delta and hold steady.
			ParticlesFlags flags = keyFrame.UpdateFlags;
			particle->KeyFrameIndex++;
			float invDeltaTime, colorR, colorG, colorB, colorA, frameSpeed;
			ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
			// Example: ColorA 1, target 0, next StartTimePercent 0.5, LifeTime 2 and ElapsedTime 0
			// give invDeltaTime 1 and DeltaColorA -1, so alpha reaches 0 at age 1.
			invDeltaTime = 1.0F / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				// A random draw is taken only for flagged channels, so the flags change how much
				// of the random sequence each call uses.
				frameSpeed = 1.0F - random.NextFloat() * 2.0F;
				colorR = nextKeyFrame.Color.R;
				particle->DeltaColorR = (colorR + nextKeyFrame.ColorVariance.R * frameSpeed - particle->ColorR) * invDeltaTime;
			}
			else
			{
				particle->DeltaColorR = 0.0F;
			}
			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				frameSpeed = 1.0F - random.NextFloat() * 2.0F;
				colorG = nextKeyFrame.Color.G;
				particle->DeltaColorG = (colorG + nextKeyFrame.ColorVariance.G * frameSpeed - particle->ColorG) * invDeltaTime;
			}
			else
			{
				particle->DeltaColorG = 0.0F;
			}
			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				frameSpeed = 1.0F - random.NextFloat() * 2.0F;
				colorB = nextKeyFrame.Color.B;
				particle->DeltaColorB = (colorB + nextKeyFrame.ColorVariance.B * frameSpeed - particle->ColorB) * invDeltaTime;
			}
			else
			{
				particle->DeltaColorB = 0.0F;
			}
			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				frameSpeed = 1.0F - random.NextFloat() * 2.0F;
				colorA = nextKeyFrame.Color.A;
				particle->DeltaColorA = (colorA + nextKeyFrame.ColorVariance.A * frameSpeed - particle->ColorA) * invDeltaTime;
			}
			else
			{
				particle->DeltaColorA = 0.0F;
			}
			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				frameSpeed = 1.0F - random.NextFloat() * 2.0F;
				particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * frameSpeed - particle->SizeX) * invDeltaTime;
			}
			else
			{
				particle->DeltaSizeX = 0.0F;
			}
			// This draw is taken whether or not Frame is flagged; without the flag, it picks a
			// fresh emitter FrameSpeed instead of aiming at a keyframe frame.
			frameSpeed = 1.0F - random.NextFloat() * 2.0F;
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = ((nextKeyFrame.Frame + nextKeyFrame.FrameVariance * frameSpeed) - particle->Frame) * invDeltaTime;
			}
			else
			{
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * frameSpeed;
			}
			return true;
		}
	}
}
