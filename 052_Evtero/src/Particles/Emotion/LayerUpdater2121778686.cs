/*
 * Advances one particle layer per frame over a byte buffer read as Particle7848008 records. Update
 * ages and moves live particles, retires finished ones (and may start death-layer emitters for
 * them), then emits burst and timed particles from each emitter context. Particles move linearly
 * between keyframes: NextKeyFrame turns the gap to the target keyframe into per-second deltas,
 * ProcessLifeTime reports whether that target is still ahead, and StepParticle applies the deltas
 * plus physics. InitParticle seeds a particle from keyframe 0, the emitter's variances and its
 * context, and NextKeyFrame must follow it so the deltas are set before any stepping.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;
namespace Evtero.Particles.Emotion {
	public class LayerUpdater2121778686 : LayerUpdater {
		/// <summary>
		/// Byte size of one particle record; Update casts layer.ParticlesData to this struct and
		/// writes up to index Capacity - 1, so the buffer must hold Capacity records of this size.
		/// </summary>
		public override unsafe int ParticleSize { get {
			return sizeof(Particle7848008);
		} }
		/// <summary>
		/// Each `test = 1 - 2r` draw turns a random r into a signed factor (r = 0 gives +1, r = 0.5
		/// gives 0, r = 1 gives -1), so every "base + variance * test" spreads around the base. The
		/// delta argument places EmitPosition between the context's Position and PrevPosition:
		/// bursts pass 0, and timed emission passes the part of the frame left after spawning, e.g.
		/// 0.008 s of 0.016 s gives 0.5, halfway back along the emitter's path.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta) {
			float test;
			ref Emitter emitter = ref layer.Emitter;
			test = 1.0f - (float)((random.NextFloat() * 2.0));
			particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * test);
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;
			Vector2D delta2 = new Vector2D();
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta2);
			Vector2D.Multiply(in delta2, delta, out delta2);
			Vector2D.Add(in emitterContext.Position, in delta2, out particle->EmitPosition);
			Vector2D emitPosition;
			// The emitter function gives a shape offset, to which position variance and the
			// emitter position relative to origin are added per axis.
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out emitPosition);
			Vector2D origPos = new Vector2D();
			origPos.X = random.NextFloat();
			emitPosition.X += ((origPos.X * 2) - 1) * emitter.PositionVariance.X;
			emitPosition.X += emitter.EmitterPosition.X - origin.X;
			origPos.Y = random.NextFloat();
			emitPosition.Y += ((origPos.Y * 2) - 1) * emitter.PositionVariance.Y;
			emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;
			// Position is the offset from EmitPosition, mapped through the 2x2 transform (A B / C
			// D), so RenderPosition starts as EmitPosition + Position.
			particle->Position.X = (transform.A * emitPosition.X) + (transform.B * emitPosition.Y);
			particle->Position.Y = (transform.C * emitPosition.X) + (transform.D * emitPosition.Y);
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			test = 1.0f - (float)((random.NextFloat() * 2.0));
			// The angle in degrees becomes a unit vector, goes through the same transform, and is
			// then scaled by speed, so Direction holds a velocity.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + (emitter.AngleVariance * test)), out float cos, out float sin);
			particle->Direction.X = (transform.A * cos) + (transform.B * sin);
			particle->Direction.Y = (transform.C * cos) + (transform.D * sin);
			test = 1.0f - (float)((random.NextFloat() * 2.0));
			float speed = emitter.Speed + (emitter.SpeedVariance * test);
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;
			test = 1.0f - (float)((random.NextFloat() * 2.0));
			particle->RadialAccel = emitter.RadialAccel + (emitter.RadialAccelVariance * test);
			test = 1.0f - (float)((random.NextFloat() * 2.0));
			particle->TangentialAccel = emitter.TangentialAccel + (emitter.TangentialAccelVariance * test);
			// Inherited emitter velocity is added after the transform and speed scaling, so it is
			// not transformed.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
			test = 1.0f - (float)((random.NextFloat() * 2.0));
			particle->ColorR = layer.KeyFrames[0].Color.R;
			// Inheritance blends keyframe 0 with the context: ColorInheritance 0.25, keyframe R 1
			// and context R 0 give 0.75, then variance is added; the other channels and both sizes
			// work the same way.
			particle->ColorR = (particle->ColorR * (1 - emitter.ColorInheritance)) + (emitterContext.Color.R * emitter.ColorInheritance);
			particle->ColorR += (layer.KeyFrames[0].ColorVariance.R * test);
			test = 1.0f - (float)((random.NextFloat() * 2.0));
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = (particle->ColorG * (1 - emitter.ColorInheritance)) + (emitterContext.Color.G * emitter.ColorInheritance);
			particle->ColorG += (layer.KeyFrames[0].ColorVariance.G * test);
			test = 1.0f - (float)((random.NextFloat() * 2.0));
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = (particle->ColorB * (1 - emitter.ColorInheritance)) + (emitterContext.Color.B * emitter.ColorInheritance);
			particle->ColorB += (layer.KeyFrames[0].ColorVariance.B * test);
			test = 1.0f - (float)((random.NextFloat() * 2.0));
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = (particle->ColorA * (1 - emitter.ColorInheritance)) + (emitterContext.Color.A * emitter.ColorInheritance);
			particle->ColorA += (layer.KeyFrames[0].ColorVariance.A * test);
			test = 1.0f - (float)((random.NextFloat() * 2.0));
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = (particle->SizeX * (1 - emitter.SizeInheritance)) + (emitterContext.Size.X * emitter.SizeInheritance);
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * test;
			particle->RenderSizeX = particle->SizeX;
			test = 1.0f - (float)((random.NextFloat() * 2.0));
			particle->SizeY = layer.KeyFrames[0].Size.Y;
			particle->SizeY = (particle->SizeY * (1 - emitter.SizeInheritance)) + (emitterContext.Size.Y * emitter.SizeInheritance);
			particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * test;
			particle->RenderSizeY = particle->SizeY;
			test = 1.0f - (float)((random.NextFloat() * 2.0));
			particle->Rotate = layer.KeyFrames[0].Rotate + (layer.KeyFrames[0].RotateVariance * test);
			test = 1.0f - (float)((random.NextFloat() * 2.0));
			particle->Frame = layer.KeyFrames[0].Frame + (layer.KeyFrames[0].FrameVariance * test);
			test = 1.0f - (float)((random.NextFloat() * 2.0));
			// NextKeyFrame, called right after InitParticle, sets FrameSpeed again.
			particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * test);
		}
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime) {
			// frameTime is in milliseconds: 16 gives 0.016 s, and deltaMilliseconds is its
			// reciprocal (62.5), used to turn leftover seconds into a fraction of the frame.
			float deltaSeconds = frameTime * 0.001f;
			float deltaMilliseconds = 1.0f / deltaSeconds;
			layer.ElapsedTime += deltaSeconds;
			fixed (byte* data = layer.ParticlesData) {
				Particle7848008* particles = (Particle7848008*)data;
				Layer deathLayer = layer.DeathLayer;
				// One stack physics context is shared by every StepParticle call this frame, with
				// gravity and wind scaled once.
				PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
				physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);
				// lifeStep is the time ProcessLifeTime adds; it drops to 0 when the same particle
				// is revisited after a keyframe change, so the frame's time is not counted twice.
				float lifeStep = deltaSeconds;
				for (int i = 0; i < layer.ParticlesCount; i++) {
					// Still before the target keyframe: step physics by the full frame time.
					if (ProcessLifeTime(&particles[i], layer.KeyFrames, lifeStep)) {
						lifeStep = deltaSeconds;
						StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], deltaSeconds);
					} else {
						// Target reached: true means the particle now heads for the following
						// keyframe; false means it has finished.
						bool next = NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]);
						lifeStep = next ? 0.0f : deltaSeconds;
						if (!next) {
							if (random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability) {
								ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
								emitterContext.Position = particles[i].RenderPosition;
								// PrevPosition equals Position, so InitParticle places every death
								// particle exactly at the dying particle's render position.
								emitterContext.PrevPosition = emitterContext.Position;
								emitterContext.Direction = particles[i].Direction;
								emitterContext.Color.R = particles[i].ColorR;
								emitterContext.Color.G = particles[i].ColorG;
								emitterContext.Color.B = particles[i].ColorB;
								emitterContext.Color.A = particles[i].ColorA;
								emitterContext.Size.X = particles[i].RenderSizeX;
								emitterContext.Size.Y = particles[i].RenderSizeY;
								// This burst count is emitted by the death layer's own burst loop
								// when that layer updates.
								emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
								emitterContext.EmitCount = 0.0f;
								emitterContext.LifeTime = particles[i].LifeTime;
								// The emitter is only added when the EmitProbability roll succeeds, so
								// a failed roll leaves the death layer silent for this particle.
								emitterContext.ElapsedTime = 0.0f;
							}
							// Swap-remove: the last particle moves into slot i, so particle order
							// is not kept.
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						// Revisits slot i: either the same particle on its new keyframe with
						// lifeStep 0, or the swapped-in particle with a full step.
						i--;
					}
				}
				// Prepare runs once before any InitParticle call emits.
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// The cap is the smaller of ParticleLimit and Capacity, which keeps writes inside
				// the buffer.
				uint maxParticles = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (maxParticles > layer.Capacity) maxParticles = layer.Capacity;
				for (int i = 0; i < layer.EmittersCount; i++) {
					ref EmitterContext emitterContext = ref emitterContexts[i];
					// Burst particles start at the context's Position with no aging this frame; if
					// the cap is hit, the rest of EmitParticleCount stays pending for later
					// frames.
					while ((emitterContext.EmitParticleCount > 0) && (layer.ParticlesCount < maxParticles)) {
						InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0.0f);
						NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}
				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				float emissionRate = emitterEnvironment.EmissionRate;
				if (emissionRate > 0) {
					for (int i = 0; i < layer.EmittersCount; i++) {
						ref EmitterContext emitterContext = ref emitterContexts[i];
						// ElapsedTime advances inside the condition, so it counts even for skipped
						// contexts; a Duration of -1 never stops emission.
						if (((emitterContext.ElapsedTime += deltaSeconds) > emitterEnvironment.Duration) && (emitterEnvironment.Duration != -1)) continue;
						// A context that failed its probability roll never emits over time.
						if (emitterContext.ElapsedTime < 0) continue;
						// The window is a fraction of the context's LifeTime: 0.2 and 0.8 with
						// LifeTime 5 emit between 1 s and 4 s; the defaults 0 and 1 skip the
						// check.
						if ((emitterEnvironment.StartEmitTimePercent != 0) || (emitterEnvironment.EndEmitTimePercent != 1)) {
							float start = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
							float end = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
							if ((emitterContext.ElapsedTime < start) || (emitterContext.ElapsedTime > end)) continue;
						}
						// EmitCount carries seconds, and emissionRate is seconds per particle:
						// rate 0.005, carry 0.002 and frame 0.016 give 0.018, so three particles
						// with leftovers 0.013, 0.008 and 0.003, and 0.003 is carried.
						float emitCount = emitterContext.EmitCount + deltaSeconds;
						while ((emitCount >= emissionRate) && (layer.ParticlesCount < maxParticles)) {
							emitCount -= emissionRate;
							InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * deltaMilliseconds);
							NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
							// The new particle is advanced by the time left after its spawn, so
							// particles spawned earlier in the frame have moved further. If that
							// time passes a keyframe, the particle moves on to its next keyframe as
							// a live particle does, and it is not counted only when NextKeyFrame
							// ends it.
							bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
							while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
								kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
							if (kept) {
								StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], emitCount);
								layer.ParticlesCount++;
							}
						}
						// Only true when the cap stopped the loop; the modulo drops whole missed
						// intervals so no backlog builds, e.g. 0.018 % 0.005 = 0.003.
						if (emitCount >= emissionRate) emitCount %= emissionRate;
						emitterContext.EmitCount = emitCount;
					}
				}
			}
		}
		/// <summary>
		/// KeyFrameIndex is the target keyframe once NextKeyFrame has run; with LifeTime 2 and
		/// StartTimePercent 0.5 this returns true while ElapsedTime is below 1 s.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds) {
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < (keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
		}
		/// <summary>
		/// Gravity and wind are combined with the layer scale once per frame, not per particle.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context) {
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7848008* particle, float timeInSeconds) {
			// Linear keyframe animation: each per-second delta times the time step.
			particle->ColorR += (particle->DeltaColorR * timeInSeconds);
			particle->ColorG += (particle->DeltaColorG * timeInSeconds);
			particle->ColorB += (particle->DeltaColorB * timeInSeconds);
			particle->ColorA += (particle->DeltaColorA * timeInSeconds);
			particle->SizeX += (particle->DeltaSizeX * timeInSeconds);
			particle->RenderSizeX = particle->SizeX;
			particle->SizeY += (particle->DeltaSizeY * timeInSeconds);
			particle->RenderSizeY = particle->SizeY;
			particle->Rotate += (particle->DeltaRotate * timeInSeconds);
			particle->Frame += timeInSeconds * particle->FrameSpeed;
			Vector2D delta = Vector2D.Zero;
			// Radial and tangential forces need a nonzero offset to normalize; the tangent (y, -x)
			// is perpendicular to the radial direction.
			if ((particle->Position.X != 0) || (particle->Position.Y != 0)) {
				Vector2D radialDir = new Vector2D();
				Vector2D.Normalize(in particle->Position, out radialDir);
				Vector2D tangentialDir = new Vector2D(radialDir.Y, -radialDir.X);
				radialDir.X *= particle->RadialAccel;
				radialDir.Y *= particle->RadialAccel;
				tangentialDir.X *= particle->TangentialAccel;
				tangentialDir.Y *= particle->TangentialAccel;
				delta.X = radialDir.X + tangentialDir.X;
				delta.Y = radialDir.Y + tangentialDir.Y;
			}
			Vector2D gravity;
			delta.X += context->Gravity.X;
			delta.Y += context->Gravity.Y;
			// Magnetic pull grows with the vector from the world position (EmitPosition +
			// Position) to MagneticPoint.
			gravity.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			gravity.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(in delta, in gravity, out delta);
			Vector2D airDelta;
			// Air resistance opposes the current velocity in proportion to it.
			airDelta.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			airDelta.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(in delta, in airDelta, out delta);
			// Velocity is updated first and position uses the new velocity; wind moves the
			// position directly and does not build up in velocity.
			particle->Direction.X += delta.X * timeInSeconds;
			particle->Direction.Y += delta.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;
			// The steps below change only RenderPosition, so blending and spline offsets never
			// feed back into the physics.
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			// Blend weight grows with life fraction: halfway through life with multiplier 0.4
			// gives 0.2.
			float delta2 = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, delta2, out particle->RenderPosition);
			float delta3 = particle->ElapsedTime / particle->LifeTime;
			Vector2D spline = new Vector2D();
			// The Bezier curve is sampled at the life fraction and added as an offset.
			Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, delta3, out spline);
			Vector2D.Add(in particle->RenderPosition, in spline, out particle->RenderPosition);
		}
		/// <summary>
		/// Returns false when the particle has passed its last keyframe and does not loop;
		/// otherwise moves to the next keyframe and sets the per-second deltas toward it.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle) {
			// At the last keyframe, Loopback restarts from keyframe 0 with the elapsed time reset.
			// A looping layer therefore releases only particles with no lifetime to the death
			// layer.
			if (particle->KeyFrameIndex >= (keyframes.Length - 1))
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
					return false;
				else {
					particle->KeyFrameIndex = 0;
					particle->ElapsedTime = 0.0f;
				}
			ParticlesFlags test;
			float delta;
			float delta2;
			float delta3;
			float delta4;
			float testReal;
			ref readonly KeyFrame2 currentFrame = ref keyframes[particle->KeyFrameIndex];
			// Flags of the keyframe being left decide which properties move toward the target; the
			// others get a zero delta and hold their value.
			test = currentFrame.UpdateFlags;
			particle->KeyFrameIndex++;
			ref readonly KeyFrame2 targetFrame = ref keyframes[particle->KeyFrameIndex];
			// Reciprocal of the seconds left until the target starts: LifeTime 2, StartTimePercent
			// 0.5 and ElapsedTime 0 give 1 s, so ColorA going from 1 to 0 gets DeltaColorA -1 per
			// second.
			float delta5 = 1.0f / (targetFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			if ((test & ParticlesFlags.ColorR) != 0) {
				delta = 1.0f - (float)((random.NextFloat() * 2.0));
				testReal = targetFrame.Color.R;
				particle->DeltaColorR = (testReal + (targetFrame.ColorVariance.R * delta) - particle->ColorR) * delta5;
			} else particle->DeltaColorR = 0.0f;
			if ((test & ParticlesFlags.ColorG) != 0) {
				delta = 1.0f - (float)((random.NextFloat() * 2.0));
				delta2 = targetFrame.Color.G;
				particle->DeltaColorG = (delta2 + (targetFrame.ColorVariance.G * delta) - particle->ColorG) * delta5;
			} else particle->DeltaColorG = 0.0f;
			if ((test & ParticlesFlags.ColorB) != 0) {
				delta = 1.0f - (float)((random.NextFloat() * 2.0));
				delta3 = targetFrame.Color.B;
				particle->DeltaColorB = (delta3 + (targetFrame.ColorVariance.B * delta) - particle->ColorB) * delta5;
			} else particle->DeltaColorB = 0.0f;
			if ((test & ParticlesFlags.ColorA) != 0) {
				delta = 1.0f - (float)((random.NextFloat() * 2.0));
				delta4 = targetFrame.Color.A;
				particle->DeltaColorA = (delta4 + (targetFrame.ColorVariance.A * delta) - particle->ColorA) * delta5;
			} else particle->DeltaColorA = 0.0f;
			if ((test & ParticlesFlags.SizeX) != 0) {
				delta = 1.0f - (float)((random.NextFloat() * 2.0));
				particle->DeltaSizeX = (targetFrame.Size.X + (targetFrame.SizeVariance.X * delta) - particle->SizeX) * delta5;
			} else particle->DeltaSizeX = 0.0f;
			if ((test & ParticlesFlags.SizeY) != 0) {
				delta = 1.0f - (float)((random.NextFloat() * 2.0));
				particle->DeltaSizeY = (targetFrame.Size.Y + (targetFrame.SizeVariance.Y * delta) - particle->SizeY) * delta5;
			} else particle->DeltaSizeY = 0.0f;
			if ((test & ParticlesFlags.Rotate) != 0) {
				delta = 1.0f - (float)((random.NextFloat() * 2.0));
				particle->DeltaRotate = (targetFrame.Rotate + (targetFrame.RotateVariance * delta) - particle->Rotate) * delta5;
			} else particle->DeltaRotate = 0.0f;
			// This draw happens whether or not the Frame flag is set, so the number of random
			// draws does not depend on it.
			delta = 1.0f - (float)((random.NextFloat() * 2.0));
			if ((test & ParticlesFlags.Frame) != 0) {
				particle->FrameSpeed = (targetFrame.Frame + (targetFrame.FrameVariance * delta) - particle->Frame) * delta5;
			} else {
				// Without the Frame flag, FrameSpeed is drawn again from the emitter at each
				// keyframe.
				particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * delta);
			}
			return true;
		}
	}
}
