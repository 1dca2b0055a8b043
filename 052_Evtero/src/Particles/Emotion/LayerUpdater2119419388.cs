/*
 * Runs one layer of a 2D particle system each frame. Update first ages and moves every live
 * particle, then emits queued burst particles, then emits timed particles from each emitter
 * context. Particles are unmanaged structs kept in the layer's ParticlesData bytes, packed in
 * slots 0 to ParticlesCount-1, so removal swaps the last slot in. Keyframe changes go through
 * NextKeyFrame, which sets per-second deltas that StepParticle applies. ProcessLifeTime decides
 * when a particle has reached its next keyframe.
 */
using Evtero.Utils;
using System;
namespace Evtero.Particles.Emotion {
	public class LayerUpdater2119419388 : LayerUpdater {
		/// <summary>
		/// Byte size of one particle struct, which is the stride of the ParticlesData buffer that
		/// Update reinterprets as a particle array.
		/// </summary>
		public override unsafe int ParticleSize { get => sizeof(Particle5488712); }
		/// <summary>
		/// Fills a fresh particle slot from the emitter's base values plus random variance, the
		/// emitter function's offset and the emitter context's motion, colour and size. delta is
		/// the fraction of the frame the particle was emitted before the current position.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta) {
			Vector2D r, r1;
			ref Emitter emitter = ref layer.Emitter;
			// Each variance uses f = 1 - 2u for a NextFloat result u, so u = 0.25 gives f = 0.5.
			// Each property draws its own f, and the draw order sets the random sequence.
			float f = 1.0f - random.NextFloat() * 2.0f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * f;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;
			Vector2D v = default;
			// EmitPosition is Position + (PrevPosition - Position) * delta. With Position (10,0),
			// PrevPosition (0,0) and delta 0.25, the particle starts at (7.5,0), a quarter of the
			// way back along the frame's path.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out v);
			Vector2D.Multiply(in v, delta, out v);
			Vector2D.Add(in emitterContext.Position, in v, out particle->EmitPosition);
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out r1);
			r.X = random.NextFloat();
			r1.X += (r.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			// The offset is taken relative to origin, then rotated and scaled only by the
			// transform's 2x2 part A..D, with no translation.
			r1.X += emitter.EmitterPosition.X - origin.X;
			r.Y = random.NextFloat();
			r1.Y += (r.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			r1.Y += emitter.EmitterPosition.Y - origin.Y;
			// Position stays relative to EmitPosition. Radial and tangential forces and the
			// magnetic pull in StepParticle depend on this split.
			particle->Position.X = transform.A * r1.X + transform.B * r1.Y;
			particle->Position.Y = transform.C * r1.X + transform.D * r1.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			f = 1.0f - random.NextFloat() * 2.0f;
			float cosAngle, sinAngle;
			// The angle is in degrees. The unit direction is transformed like the position and
			// then scaled by speed, so Direction holds the velocity.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * f), out cosAngle, out sinAngle);
			particle->Direction.X = transform.A * cosAngle + transform.B * sinAngle;
			particle->Direction.Y = transform.C * cosAngle + transform.D * sinAngle;
			f = 1.0f - random.NextFloat() * 2.0f;
			float speed = emitter.Speed + emitter.SpeedVariance * f;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;
			f = 1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * f;
			f = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * f;
			// Inherited context velocity is added after the transform, so it is not rotated.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
			f = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorR = layer.KeyFrames[0].Color.R;
			// ColorInheritance blends keyframe 0 towards the context colour. With inheritance
			// 0.25, a key value of 1 and a context value of 0, the result is 0.75 before variance.
			// KeyFrames must have at least one entry.
			particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR = particle->ColorR + layer.KeyFrames[0].ColorVariance.R * f;
			f = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG = particle->ColorG + layer.KeyFrames[0].ColorVariance.G * f;
			f = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB = particle->ColorB + layer.KeyFrames[0].ColorVariance.B * f;
			f = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA = particle->ColorA + layer.KeyFrames[0].ColorVariance.A * f;
			f = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX = particle->SizeX + layer.KeyFrames[0].SizeVariance.X * f;
			particle->RenderSizeX = particle->SizeX;
			f = 1.0f - random.NextFloat() * 2.0f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * f;
			f = 1.0f - random.NextFloat() * 2.0f;
			// This FrameSpeed is replaced when NextKeyFrame runs right after InitParticle.
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * f;
		}

		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime) {
			// frameTime is in milliseconds, so 16 ms becomes 0.016 s. frameTimeInv turns leftover
			// seconds into the delta fraction passed to InitParticle.
			float f2 = frameTime * .001f;
			float frameTimeInv = 1.0f / f2;
			layer.ElapsedTime += f2;
			// The byte array is pinned for the whole update, so particle pointers stay valid until
			// the end of this block.
			fixed (byte* dataRef0 = layer.ParticlesData) {
				Particle5488712* particles = (Particle5488712*)dataRef0;
				// Scaled gravity and wind are computed once per frame and shared by every
				// StepParticle call.
				PhysicsEnvironmentContext* psEnXformed = stackalloc PhysicsEnvironmentContext[1];
				psEnXformed->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, psEnXformed);
				for(int i = 0; i < layer.ParticlesCount; ++i) {
					// A particle still before its next keyframe time is integrated. Otherwise it
					// either advances a keyframe or is removed by moving the last particle into
					// its slot. The --i makes the loop process the same slot again.
					if(ProcessLifeTime(&particles[i], layer.KeyFrames, f2)) {
						StepParticle(layer.PhysicsEnvironment, psEnXformed, &particles[i], f2);
					} else {
						if(!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i])) {
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// This undoes the time that ProcessLifeTime just added, so rechecking
							// the slot against the new keyframe does not count the frame twice.
							particles[i].ElapsedTime -= f2;
						}
						--i;
					}
				}

				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
				EmitterContext[] emitters = layer.EmitterContexts;
				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				uint maxParticles = (uint)emitterEnvironment.ParticleLimit;
				// The limit is clamped to Capacity so emission never writes past the particle
				// buffer.
				if(maxParticles > layer.Capacity) { maxParticles = layer.Capacity; }
				for(int i = 0; i < layer.EmittersCount; i++) {
					ref EmitterContext e = ref emitters[i];
					// Burst particles are placed at the context's current position (delta 0) and
					// are not aged. Any count left over when the limit is reached stays queued for
					// a later frame.
					while(e.EmitParticleCount > 0 && layer.ParticlesCount < maxParticles) {
						InitParticle(random, layer, ref e, origin, transform, &particles[layer.ParticlesCount], 0);
						// This sets deltas toward keyframe 1. Its return value is ignored here.
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
						layer.ParticlesCount++;
						e.EmitParticleCount--;
					}
				}

				// EmissionRate acts as the seconds between emissions, and 0 or less turns timed
				// emission off.
				float emissionRate = emitterEnvironment.EmissionRate;
				if(emissionRate > 0) {
					for(int i = 0; i < layer.EmittersCount; i++) {
						ref EmitterContext e = ref emitters[i];
						float et = e.ElapsedTime += f2;
						// A context that failed its probability roll never emits over time.
						if(et < 0) continue;
						// A Duration of -1 means the emitter has no time limit.
						if(emitterEnvironment.Duration != -1 && et > emitterEnvironment.Duration) continue;
						// The emit window is a fraction of the context's LifeTime. With 0.2 and
						// 0.8 and a LifeTime of 5 s, emission runs only from 1 s to 4 s.
						if(emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1) {
							float startEmit = emitterEnvironment.StartEmitTimePercent * e.LifeTime;
							float endEmit = emitterEnvironment.EndEmitTimePercent * e.LifeTime;
							if(e.ElapsedTime < startEmit || e.ElapsedTime > endEmit) { continue; }
						}
						// EmitCount carries leftover seconds between frames. With 0.005 left over,
						// f2 = 0.016 and a rate of 0.01, time is 0.021. Particles are emitted with
						// 0.011 and 0.001 s of age, and 0.001 carries over.
						float time = e.EmitCount + f2;
						while(time >= emissionRate && layer.ParticlesCount < maxParticles) {
							time -= emissionRate;
							InitParticle(random, layer, ref e, origin, transform, &particles[layer.ParticlesCount], time * frameTimeInv);
							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, time);
							while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
								kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
							if(kept) {
								// The particle is integrated for its leftover time. If it is not
								// kept, its slot is not counted and the next emission overwrites
								// it.
								StepParticle(layer.PhysicsEnvironment, psEnXformed, &particles[layer.ParticlesCount], time);
								layer.ParticlesCount++;
							}
						}
						// When the limit stopped emission, whole intervals are dropped so the
						// backlog never floods out later. For example, 0.035 with a rate of 0.01
						// becomes 0.005.
						if(time >= emissionRate) { time %= emissionRate; }
						e.EmitCount = time;
					}
				}
			}
		}
		/// <summary>
		/// Adds time and returns true while the particle is before the start of the keyframe it is
		/// heading to. KeyFrameIndex already points at that keyframe, and StartTimePercent is a
		/// fraction of LifeTime, so 0.5 with a 2 s life means 1 s.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds) {
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context) {
			Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
			Vector2D.Multiply(scale, environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Applies explicit Euler integration. Colour, size and frame advance by their per-second
		/// deltas. Forces change the velocity first, and the new velocity then moves the position.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5488712* particle, float timeInSeconds) {
			particle->ColorR = particle->ColorR + particle->DeltaColorR * timeInSeconds;
			particle->ColorG = particle->ColorG + particle->DeltaColorG * timeInSeconds;
			particle->ColorB = particle->ColorB + particle->DeltaColorB * timeInSeconds;
			particle->ColorA = particle->ColorA + particle->DeltaColorA * timeInSeconds;
			particle->SizeX = particle->SizeX + particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Frame = particle->Frame + timeInSeconds * particle->FrameSpeed;
			Vector2D restForce = Vector2D.Zero;
			// At the emit point the direction outward is undefined, so radial and tangential
			// acceleration are skipped there. Tangential acceleration uses the perpendicular (y,
			// -x).
			if(particle->Position.X != 0 || particle->Position.Y != 0) {
				Vector2D xOrigin = default, xTan;
				Vector2D.Normalize(in particle->Position, out xOrigin);
				xTan = new Vector2D(xOrigin.Y, -xOrigin.X);
				xOrigin.X *= particle->RadialAccel;
				xOrigin.Y *= particle->RadialAccel;
				xTan.X *= particle->TangentialAccel;
				xTan.Y *= particle->TangentialAccel;
				restForce.X = xOrigin.X + xTan.X;
				restForce.Y = xOrigin.Y + xTan.Y;
			}
			restForce.X += context->Gravity.X;
			restForce.Y += context->Gravity.Y;
			Vector2D mforce;
			// The magnetic pull grows linearly with the distance from the particle's absolute
			// position to MagneticPoint.
			mforce.X = ((physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce);
			mforce.Y = ((physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce);
			Vector2D.Add(in restForce, in mforce, out restForce);
			Vector2D airResistanceForce;
			airResistanceForce.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			airResistanceForce.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(in restForce, in airResistanceForce, out restForce); 
			particle->Direction.X += restForce.X * timeInSeconds; 
			particle->Direction.Y += restForce.Y * timeInSeconds; 
			particle->Position.X += particle->Direction.X * timeInSeconds; 
			particle->Position.Y += particle->Direction.Y * timeInSeconds; 
			// Wind moves the position directly and is not added to the velocity.
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			// The blend toward BlendPosition and the Bezier offset change only RenderPosition, so
			// they never feed back into the physics. With ElapsedTime 1, LifeTime 4 and a
			// multiplier of 2, mixValue is 0.5.
			float mixValue = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, mixValue, out particle->RenderPosition);
			float t = particle->ElapsedTime / particle->LifeTime;
			Vector2D g = default;
			Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, t, out g);
			Vector2D.Add(in particle->RenderPosition, in g, out particle->RenderPosition);
		}

		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle) {
			// At the last keyframe, Loopback restarts the particle at keyframe 0 with its elapsed
			// time reset; otherwise false tells the caller to remove it. A particle with no
			// lifetime ends even with Loopback.
			if(particle->KeyFrameIndex >= keyframes.Length - 1) {
				if(!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0) { return false; }
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}
			// The current keyframe's UpdateFlags choose which properties interpolate toward the
			// next keyframe. Unflagged properties get a zero delta.
			ref KeyFrame2 curKey = ref keyframes[particle->KeyFrameIndex];
			ParticlesFlags flags0 = curKey.UpdateFlags;
			particle->KeyFrameIndex++;
			ref KeyFrame2 nextKey = ref keyframes[particle->KeyFrameIndex];
			// t is the reciprocal of the seconds left until the next keyframe, so each delta
			// reaches its target exactly then. With a next start of 0.5 on a 2 s life and 0.25 s
			// elapsed, t is 1/0.75. A colour moving from 0.2 to 0.8 then gets a delta of 0.8 per
			// second.
			float t = 1.0f / (nextKey.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			float r;
			if((flags0 & ParticlesFlags.ColorR) != 0) {
				r = 1.0f - random.NextFloat() * 2.0f;
				float c = nextKey.Color.R;
				particle->DeltaColorR = ((c + nextKey.ColorVariance.R * r) - particle->ColorR) * t;
			} else {
				particle->DeltaColorR = 0;
			}
			if((flags0 & ParticlesFlags.ColorG) != 0) {
				r = 1.0f - random.NextFloat() * 2.0f;
				float c = nextKey.Color.G;
				particle->DeltaColorG = ((c + nextKey.ColorVariance.G * r) - particle->ColorG) * t;
			} else {
				particle->DeltaColorG = 0;
			}
			if((flags0 & ParticlesFlags.ColorB) != 0) {
				r = 1.0f - random.NextFloat() * 2.0f;
				float c = nextKey.Color.B;
				particle->DeltaColorB = ((c + nextKey.ColorVariance.B * r) - particle->ColorB) * t;
			} else {
				particle->DeltaColorB = 0;
			}
			if((flags0 & ParticlesFlags.ColorA) != 0) {
				r = 1.0f - random.NextFloat() * 2.0f;
				float c = nextKey.Color.A;
				particle->DeltaColorA = ((c + nextKey.ColorVariance.A * r) - particle->ColorA) * t;
			} else {
				particle->DeltaColorA = 0;
			}
			if((flags0 & ParticlesFlags.SizeX) != 0) {
				r = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = ((nextKey.Size.X + nextKey.SizeVariance.X * r) - particle->SizeX) * t;
			} else {
				particle->DeltaSizeX = 0;
			}
			// This draw happens whatever the flags are. When Frame is not flagged, FrameSpeed is
			// drawn again from the emitter's values.
			r = 1.0f - random.NextFloat() * 2.0f;
			if((flags0 & ParticlesFlags.Frame) != 0) {
				particle->FrameSpeed = ((nextKey.Frame + nextKey.FrameVariance * r) - particle->Frame) * t;
			} else {
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r;
			}
			return true;
		}

	}
}
