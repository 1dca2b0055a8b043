/*
 * Advances one layer of a 2D particle system by one frame and emits new particles into it. Update
 * ages every live particle. Those still inside their keyframe span get their physics stepped, the
 * rest move on to the next keyframe, and particles that end are removed and handed to the layer's
 * DeathLayer as new emitter contexts. Each emitter context then spawns particles, first as a
 * one-time burst and then at a fixed time interval. New particles get start values from
 * InitParticle and per-second rates toward the next keyframe from NextKeyFrame, and StepParticle
 * moves them and applies color, size and turbulence.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Particles.Emotion {
	public class LayerUpdater2138293742 : LayerUpdater {
		public override unsafe int ParticleSize {
			// Update reads layer.ParticlesData as a packed array of this struct, so this size is
			// the stride of one particle.
			get => sizeof(Particle7585864);
		}
		/// <summary>
		/// Sets every start value of a new particle from the emitter's base values, a random
		/// spread, keyframe 0 and what it inherits from the emitter context. It leaves the Delta
		/// rates untouched, so callers follow it with NextKeyFrame.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7585864* particle, float delta) {
			Vector2D scratch = default, position;
			ref var emitter = ref layer.Emitter;
			float r;
			// Turns a random draw into a signed spread factor: a NextFloat of 0 gives +1, 0.5
			// gives 0, and values near 1 give nearly -1. Each base value below adds variance times
			// this factor.
			r = 1f - random.NextFloat() * 2f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * r;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0f;
			// EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 spawns at
			// the context's current position and delta 1 at its previous one. With delta 0.5 the
			// particle starts halfway along the context's last move.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out scratch);
			Vector2D.Multiply(in scratch, delta, out scratch);
			Vector2D.Add(in emitterContext.Position, in scratch, out particle->EmitPosition);
			// The offset is built in emitter space relative to origin and then rotated or scaled
			// by the 2x2 part of transform, with no translation. Position therefore stays an
			// offset from EmitPosition.
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);
			scratch.X = random.NextFloat();
			position.X += (scratch.X * 2f - 1f) * emitter.PositionVariance.X;
			position.X += emitter.EmitterPosition.X - origin.X;
			scratch.Y = random.NextFloat();
			position.Y += (scratch.Y * 2f - 1f) * emitter.PositionVariance.Y;
			position.Y += emitter.EmitterPosition.Y - origin.Y;
			particle->Position.X = transform.A * position.X + transform.B * position.Y;
			particle->Position.Y = transform.C * position.X + transform.D * position.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			// Moving the offset by DirectionOrigin before normalizing means particles head away
			// from the point at -DirectionOrigin instead of from the spawn center.
			position.X += emitter.DirectionOrigin.X;
			position.Y += emitter.DirectionOrigin.Y;
			// A zero vector is left at zero rather than normalized, so such a particle gets no
			// speed from Speed and moves only by what it inherits and by later accelerations.
			if (position.X != 0f || position.Y != 0f) Vector2D.Normalize(in position, out position);
			particle->Direction.X = transform.A * position.X + transform.B * position.Y;
			particle->Direction.Y = transform.C * position.X + transform.D * position.Y;
			r = 1f - random.NextFloat() * 2f;
			var speed = emitter.Speed + emitter.SpeedVariance * r;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;
			r = 1f - random.NextFloat() * 2f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * r;
			r = 1f - random.NextFloat() * 2f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * r;
			// The inherited velocity is added after the speed scaling, so SpeedInheritance is not
			// multiplied by the random speed.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
			r = 1f - random.NextFloat() * 2f;
			// Each channel is a linear blend of keyframe 0 and the context's color, then spread.
			// For example, Color.R 1, context R 0 and ColorInheritance 0.25 give 0.75 before the
			// variance is added.
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * r;
			r = 1f - random.NextFloat() * 2f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * r;
			r = 1f - random.NextFloat() * 2f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * r;
			r = 1f - random.NextFloat() * 2f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * r;
			r = 1f - random.NextFloat() * 2f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * r;
			// RenderSize starts equal to Size; StepParticle later adds turbulence to RenderSize
			// only.
			particle->RenderSizeX = particle->SizeX;
			r = 1f - random.NextFloat() * 2f;
			particle->SizeY = layer.KeyFrames[0].Size.Y;
			particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
			particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * r;
			particle->RenderSizeY = particle->SizeY;
			r = 1f - random.NextFloat() * 2f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * r;
			r = 1f - random.NextFloat() * 2f;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r;
		}
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime) {
			// frameTime is in milliseconds; 16 becomes 0.016 s. The reciprocal below (62.5 here)
			// turns leftover seconds into a fraction of this frame for InitParticle.
			var frameTimeInSeconds = frameTime * 0.001f;
			float frameRateMaxInterval = 1f / frameTimeInSeconds;
			layer.ElapsedTime += frameTimeInSeconds;
			fixed (byte* particlesVoidPointer = layer.ParticlesData) {
				var particlesPointer = (Particle7585864*)particlesVoidPointer;
				var deadLayer = layer.DeathLayer;
				// One stack context holds the scaled gravity and wind and the layer time. Every
				// StepParticle call this frame shares it.
				var physicsEnvironmentContextPointer = stackalloc PhysicsEnvironmentContext[1];
				physicsEnvironmentContextPointer->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContextPointer);
				for (var i = 0; i < layer.ParticlesCount; i++) {
					// A true result means the particle is still before its next keyframe's start
					// time, so it only needs its physics stepped.
					if (ProcessLifeTime(particlesPointer + i, layer.KeyFrames, frameTimeInSeconds)) {
						StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContextPointer, particlesPointer + i, frameTimeInSeconds);
					}
					else {
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particlesPointer + i)) {
							// The ending particle becomes an emitter for DeathLayer at its render
							// position, with its velocity, color, render size and lifetime.
							// PrevPosition equals Position, so its spawns do not interpolate along
							// a path.
							ref var deadEmitterContextItem = ref deadLayer.AddEmitter();
							deadEmitterContextItem.Position = particlesPointer[i].RenderPosition;
							deadEmitterContextItem.PrevPosition = deadEmitterContextItem.Position;
							deadEmitterContextItem.Direction = particlesPointer[i].Direction;
							deadEmitterContextItem.Color.R = particlesPointer[i].ColorR;
							deadEmitterContextItem.Color.G = particlesPointer[i].ColorG;
							deadEmitterContextItem.Color.B = particlesPointer[i].ColorB;
							deadEmitterContextItem.Color.A = particlesPointer[i].ColorA;
							deadEmitterContextItem.Size.X = particlesPointer[i].RenderSizeX;
							deadEmitterContextItem.Size.Y = particlesPointer[i].RenderSizeY;
							deadEmitterContextItem.EmitParticleCount = deadLayer.EmitterEnvironment.InitialParticleCount;
							deadEmitterContextItem.EmitCount = 0f;
							deadEmitterContextItem.LifeTime = particlesPointer[i].LifeTime;
							// A failed probability roll sets ElapsedTime to float.MinValue. The
							// rate loop then skips this context because its time stays negative,
							// while its initial burst still happens.
							deadEmitterContextItem.ElapsedTime = random.NextFloat() <= deadLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
							// Swap-remove: the last particle is copied into slot i. The decrement
							// of i below makes the loop process that moved particle next, and
							// particle order is not kept.
							layer.ParticlesCount -= 1;
							particlesPointer[i] = particlesPointer[(int)layer.ParticlesCount];
						}
						else
						{
							// The particle is processed again with its new keyframe, and
							// ProcessLifeTime will add frameTimeInSeconds once more. Subtracting
							// it here keeps the particle from aging twice.
							particlesPointer[i].ElapsedTime -= frameTimeInSeconds;
						}
						i -= 1; // No sense to get i++ here.
					}
				}
				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
				var emitterContexts = layer.EmitterContexts;
				var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				// Clamping to Capacity keeps ParticlesCount, and so every write through
				// particlesPointer + ParticlesCount, within the layer's capacity even if
				// ParticleLimit is set higher.
				if (particleLimit > layer.Capacity) particleLimit = layer.Capacity;
				// Process initial emissions.
				for (var i = 0; i < layer.EmittersCount; i++) {
					ref var emitterContext = ref emitterContexts[i];
					// Spawns the context's remaining burst at delta 0. When the limit is hit, the
					// rest of EmitParticleCount is kept and tried again next frame.
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit) {
						InitParticle(random, layer, ref emitterContext, origin, transform, particlesPointer + layer.ParticlesCount, 0f);
						// The result is ignored here, so a burst particle is kept even if it has
						// no next keyframe; it ends on the next Update.
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particlesPointer + layer.ParticlesCount);
						layer.ParticlesCount += 1;
						emitterContext.EmitParticleCount -= 1;
					}
				}
				ref var environment = ref layer.EmitterEnvironment;
				// EmissionRate is used as seconds between spawns. With 0.005 and a 0.016 s frame
				// starting from zero, three particles spawn and 0.001 s carries over to the next
				// frame.
				var emitRateInterval = environment.EmissionRate;
				if (emitRateInterval > 0f) {
					var emitterDuration = environment.Duration;
					for (var i = 0; i < layer.EmittersCount; i++) {
						ref var emitterContext = ref emitterContexts[i];
						var emitterElapsedTime = emitterContext.ElapsedTime += frameTimeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (emitterElapsedTime < 0) continue;
						// A Duration of -1 means the context emits with no time limit.
						if (emitterDuration != -1f && emitterElapsedTime > emitterDuration) continue;
						// The window is only checked when it differs from the full 0..1 span of
						// the context's LifeTime, which for death-layer contexts is the dead
						// particle's lifetime.
						if (environment.StartEmitTimePercent != 0f || environment.EndEmitTimePercent != 1f) {
							var startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
							var endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;
							// Skip emitters outside their emission window.
							if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime) continue;
						}
						var emitCount = emitterContext.EmitCount += frameTimeInSeconds;
						// This cycle creates additional particles if emission would be too slow. It's to prevent frame dependency.
						while (emitCount >= emitRateInterval && layer.ParticlesCount < particleLimit) {
							emitCount -= emitRateInterval;
							// emitCount at this point is how long ago this spawn was due.
							// Converted to a fraction of the frame, it places the spawn back along
							// the context's path, so fast-moving emitters leave evenly spaced
							// particles.
							InitParticle(random, layer, ref emitterContext, origin, transform, particlesPointer + layer.ParticlesCount, emitCount * frameRateMaxInterval);
							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particlesPointer + layer.ParticlesCount);
							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(particlesPointer + layer.ParticlesCount, layer.KeyFrames, emitCount);
							while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particlesPointer + layer.ParticlesCount))
								kept = ProcessLifeTime(particlesPointer + layer.ParticlesCount, layer.KeyFrames, 0);
							if (kept) {
								StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContextPointer, particlesPointer + layer.ParticlesCount, emitCount);
								layer.ParticlesCount += 1;
							}
						}
						// If the particle limit stopped the loop early, the backlog is cut to less
						// than one interval so later frames do not spawn a burst to catch up.
						if (emitCount >= emitRateInterval) emitCount %= emitRateInterval;
						emitterContext.EmitCount = emitCount;
					}
				}
			}
		}
		/// <summary>
		/// KeyFrameIndex already points at the keyframe being moved toward, so this is true while
		/// the particle is before that keyframe's start. With LifeTime 2 and StartTimePercent 0.5,
		/// it stays true until 1 s has passed.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds) {
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}
		/// <summary>
		/// Gravity and wind are multiplied by scale once per Update, before any particle is
		/// stepped.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context) {
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}
		/// <summary>
		/// Advances one particle by timeInSeconds. Color, size and frame move linearly by the rates
		/// NextKeyFrame set, velocity and position follow the summed accelerations, and
		/// RenderPosition gets the blend, curve and turbulence offsets without changing Position.
		/// </summary>
		protected unsafe void StepParticle(PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7585864* particle, float timeInSeconds) {
			Vector2D acceleration = Vector2D.Zero, scratch = default, position;
			float blendAlphaChannel;
			Vector2D curvePointValue = default;
			int turbulencePositionX, turbulencePositionY;
			int turbulenceMapImageArrayX, turbulenceMapImageArrayY;
			float turbulenceAffectRate, turbulenceAffectTime;
			byte* turbulenceMapImageData;
			Vector2D r = default, turbulenceScratch = default;
			float turbulenceAdditionalSize;
			// Color
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			// Size
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->SizeY += particle->DeltaSizeY * timeInSeconds;
			particle->RenderSizeY = particle->SizeY;
			// Frame animation
			particle->Frame += timeInSeconds * particle->FrameSpeed;
			// Physics
			if (particle->Position.X != 0f || particle->Position.Y != 0f) {
				// Radial acceleration points along the unit offset from EmitPosition, and
				// tangential acceleration along its perpendicular (y, -x). Neither applies while
				// the particle sits exactly on its emit point.
				Vector2D.Normalize(in particle->Position, out scratch);
				Vector2D normalizedTworad = new Vector2D(scratch.Y, -scratch.X);
				scratch.X *= particle->RadialAccel;
				scratch.Y *= particle->RadialAccel;
				normalizedTworad.X *= particle->TangentialAccel;
				normalizedTworad.Y *= particle->TangentialAccel;
				acceleration.X = scratch.X + normalizedTworad.X;
				acceleration.Y = scratch.Y + normalizedTworad.Y;
			}
			acceleration.X += context->Gravity.X;
			acceleration.Y += context->Gravity.Y;
			// Magnetic pull grows linearly with the distance from the particle's world position to
			// MagneticPoint.
			position.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			position.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(in acceleration, in position, out acceleration);
			// Air resistance opposes the current velocity in proportion to it.
			scratch.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			scratch.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(in acceleration, in scratch, out acceleration);
			// Velocity is updated before position, so the position step uses the new velocity.
			particle->Direction.X += acceleration.X * timeInSeconds;
			particle->Direction.Y += acceleration.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			// Wind shifts position directly and never becomes part of Direction, so it neither
			// builds up over time nor is slowed by air resistance.
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			// RenderPosition is pulled toward BlendPosition by the life fraction times
			// BlendAlphaMultiplier. With a multiplier of 1 it reaches BlendPosition at the end of
			// the lifetime.
			blendAlphaChannel = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlphaChannel, out particle->RenderPosition);
			var percent = particle->ElapsedTime / particle->LifeTime;
			// The Bezier curve, sampled at the life fraction, is added as an offset to the render
			// position.
			Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2,
				in physicsEnvironment.EndPoint, percent, out curvePointValue);
			Vector2D.Add(in particle->RenderPosition, in curvePointValue, out particle->RenderPosition);
			// Turbulence
			turbulencePositionX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
			turbulencePositionY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
			turbulencePositionX = turbulencePositionX < 0 ? -turbulencePositionX : turbulencePositionX;
			turbulencePositionY = turbulencePositionY < 0 ? -turbulencePositionY : turbulencePositionY;
			turbulenceMapImageArrayX = turbulencePositionX / physicsEnvironment.TurbulenceMapImageSize.Width;
			turbulenceMapImageArrayY = turbulencePositionY / physicsEnvironment.TurbulenceMapImageSize.Height;
			turbulencePositionX -= turbulenceMapImageArrayX * physicsEnvironment.TurbulenceMapImageSize.Width;
			turbulencePositionY -= turbulenceMapImageArrayY * physicsEnvironment.TurbulenceMapImageSize.Height;
			// Odd-numbered tiles are mirrored so the map repeats without seams. With Width 64, x
			// 70 gives tile 1 and remainder 6, which mirrors to 63 - 6 = 57.
			turbulencePositionX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (turbulencePositionX << 1)) * (turbulenceMapImageArrayX & 1);
			turbulencePositionY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (turbulencePositionY << 1)) * (turbulenceMapImageArrayY & 1);
			// Turbulence ramps in linearly over TurbulenceFadeInTime seconds of particle age and
			// then stays at full strength.
			turbulenceAffectTime = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
			turbulenceAffectRate = turbulenceAffectTime > 1f ? 1f : turbulenceAffectTime;
			turbulenceMapImageData = (byte*)(void*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
			turbulenceScratch.X = turbulenceMapImageData[turbulencePositionX + turbulencePositionY * physicsEnvironment.TurbulenceMapImageSize.Width];
			// The Y sample reads the same image in the vertically flipped row, so one map yields
			// two different offsets.
			turbulenceScratch.Y = turbulenceMapImageData[turbulencePositionX +
				(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - turbulencePositionY) * physicsEnvironment.TurbulenceMapImageSize.Width];
			// Maps a byte from 0..255 to -1..1: 0 gives -1, 255 gives 1, and 127.5 would give 0.
			Vector2D.Multiply(in turbulenceScratch, 1f / 127.5f, out turbulenceScratch);
			Vector2D.Subtract(in turbulenceScratch, 1f, out turbulenceScratch);
			Vector2D.Multiply(in turbulenceScratch, physicsEnvironment.TurbulenceAffectPosition * turbulenceAffectRate, out r);
			Vector2D.Add(in particle->RenderPosition, in r, out particle->RenderPosition);
			turbulenceAdditionalSize = physicsEnvironment.TurbulenceAffectSize * turbulenceAffectRate;
			particle->RenderSizeX += turbulenceScratch.X * turbulenceAdditionalSize;
			// Negative turbulence can shrink the render size, which is clamped at zero.
			if (particle->RenderSizeX < 0f) particle->RenderSizeX = 0f;
			particle->RenderSizeY += turbulenceScratch.Y * turbulenceAdditionalSize;
			if (particle->RenderSizeY < 0f) particle->RenderSizeY = 0f;
		}
		/// <summary>
		/// Moves the particle to its next keyframe and sets per-second rates for the enabled
		/// properties so they reach that keyframe's values at its start time. It returns false when
		/// the particle has nowhere to go.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle) {
			// Past the last keyframe, a looping particle restarts its clock at keyframe 0. A
			// particle with no lifetime ends even with Loopback.
			if (particle->KeyFrameIndex >= keyframes.Length - 1) {
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f) return false;
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0f;
			}
			ref var currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
			var flags = currentKeyFrame.UpdateFlags;
			// After this increment the index names the target keyframe, which is the one
			// ProcessLifeTime compares against.
			particle->KeyFrameIndex += 1;
			ref var nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
			float r;
			// timeRate is one over the seconds left until the target keyframe. For example, ColorR
			// 0.2 and a target of 1.0 with the keyframe at 1 s and 0 s elapsed give a rate of 0.8
			// per second.
			var timeRate = 1f / ((nextKeyFrame.StartTimePercent * particle->LifeTime) - particle->ElapsedTime);
			if ((flags & ParticlesFlags.ColorR) != 0) {
				r = 1f - random.NextFloat() * 2f; // Dupping for a new keyframe. If ElapsedTime == 0.0 then dupping makes no sense 'cause equal to Start values.
				var color = nextKeyFrame.Color.R;
				particle->DeltaColorR = (color + nextKeyFrame.ColorVariance.R * r - particle->ColorR) * timeRate;
			}
			else particle->DeltaColorR = 0f;
			if ((flags & ParticlesFlags.ColorG) != 0) {
				r = 1f - random.NextFloat() * 2f; // Dupping for a new keyframe. If ElapsedTime == 0.0 then dupping makes no sense 'cause equal to Start values.
				var color = nextKeyFrame.Color.G;
				particle->DeltaColorG = (color + nextKeyFrame.ColorVariance.G * r - particle->ColorG) * timeRate;
			}
			else particle->DeltaColorG = 0f;
			if ((flags & ParticlesFlags.ColorB) != 0) {
				r = 1f - random.NextFloat() * 2f; // Dupping for a new keyframe. If ElapsedTime == 0.0 then dupping makes no sense 'cause equal to Start values.
				var color = nextKeyFrame.Color.B;
				particle->DeltaColorB = (color + nextKeyFrame.ColorVariance.B * r - particle->ColorB) * timeRate;
			}
			else particle->DeltaColorB = 0f;
			if ((flags & ParticlesFlags.ColorA) != 0) {
				r = 1f - random.NextFloat() * 2f; // Dupping for a new keyframe. If ElapsedTime == 0.0 then dupping makes no sense 'cause equal to Start values.
				var color = nextKeyFrame.Color.A;
				particle->DeltaColorA = (color + nextKeyFrame.ColorVariance.A * r - particle->ColorA) * timeRate;
			}
			else particle->DeltaColorA = 0f;
			if ((flags & ParticlesFlags.SizeX) != 0) {
				r = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * r - particle->SizeX) * timeRate;
			}
			else particle->DeltaSizeX = 0f;
			if ((flags & ParticlesFlags.SizeY) != 0) {
				r = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * r - particle->SizeY) * timeRate;
			}
			else particle->DeltaSizeY = 0f;
			// This draw happens whether or not the Frame flag is set. It serves either as the
			// target frame's spread or as the spread of the emitter's fixed frame speed.
			r = 1f - random.NextFloat() * 2f;
			if ((flags & ParticlesFlags.Frame) != 0) {
				// With the flag set, FrameSpeed is chosen so Frame reaches the target keyframe's
				// frame exactly at its start time.
				particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * r - particle->Frame) * timeRate;
			}
			else particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r;
			return true;
		}
	}
}
