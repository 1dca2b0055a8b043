/*
 * Advances one particle layer by a frame of time. Particles are raw structs in layer.ParticlesData
 * read through pointers, with live ones packed in slots 0 to ParticlesCount - 1. Each live
 * particle is first aged by ProcessLifeTime. If it has not yet reached its target keyframe it is
 * moved by StepParticle. Otherwise NextKeyFrame either aims it at the following keyframe or ends
 * it, and an ended particle leaves an emitter context in the death layer. New particles are then
 * emitted, first as bursts and then over time. InitParticle fills each new particle from keyframe
 * 0 and the emitter, and NextKeyFrame sets its per-second deltas toward keyframe 1.
 */
using Evtero.Utils;
using System;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
	//2121516526
	public class LayerUpdater2121516526 : LayerUpdater
	{
		/// <summary>
		/// Byte size of one particle record; Update treats layer.ParticlesData as an array of
		/// records of this size.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle7585864);

		/// <summary>
		/// delta is a fraction of the frame, used to place the particle between the context's
		/// current and previous positions.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7585864* particle, float delta)
		{
			float rand;
			var emitterPosition = new Vector2D();
			ref Emitter emitter = ref layer.Emitter;

			Vector2D velocity;

			// 1 - 2r maps a draw r in 0..1 to 1..-1, so each variance below is applied as a
			// symmetric plus or minus spread.
			rand = 1f - (random.NextFloat() * 2);
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rand;

			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0f;

			Vector2D particleOffset;
			// EmitPosition = Position + (PrevPosition - Position) * delta. With delta 0 the
			// particle starts at the current position; with delta 0.25 it starts a quarter of the
			// way back toward the previous one.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out particleOffset);
			Vector2D.Multiply(in particleOffset, delta, out particleOffset);
			Vector2D.Add(in emitterContext.Position, in particleOffset, out particle->EmitPosition);

			// The emitter function's vector is the starting offset, before the position spread and
			// the emitter's offset from origin are added to it.
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out velocity);

			emitterPosition.X = random.NextFloat();
			velocity.X += (emitterPosition.X * 2 - 1f) * emitter.PositionVariance.X;
			velocity.X += emitter.EmitterPosition.X - origin.X;

			emitterPosition.Y = random.NextFloat();
			velocity.Y += (emitterPosition.Y * 2 - 1f) * emitter.PositionVariance.Y;
			velocity.Y += emitter.EmitterPosition.Y - origin.Y;

			// The 2x2 matrix maps the offset into layer space, and the result is stored as
			// Position, which is always relative to EmitPosition.
			particle->Position.X = transform.A * velocity.X + transform.B * velocity.Y;
			particle->Position.Y = transform.C * velocity.X + transform.D * velocity.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// The direction is the same offset shifted by DirectionOrigin, so particles head along
			// the line from that point through their start offset.
			velocity.X += emitter.DirectionOrigin.X;
			velocity.Y += emitter.DirectionOrigin.Y;

			// A zero vector is not normalized, so the direction stays zero and the particle gets
			// only the inherited speed added below.
			if (velocity.X != 0 || velocity.Y != 0)
			{
				Vector2D.Normalize(in velocity, out velocity);
			}

			// The transform is applied after normalizing, so a transform that scales also scales
			// the speed.
			particle->Direction.X = transform.A * velocity.X + transform.B * velocity.Y;
			particle->Direction.Y = transform.C * velocity.X + transform.D * velocity.Y;

			rand = 1f - (random.NextFloat() * 2);
			var a = emitter.Speed + emitter.SpeedVariance * rand;

			particle->Direction.X *= a;
			particle->Direction.Y *= a;

			rand = 1f - (random.NextFloat() * 2);
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rand;

			rand = 1f - (random.NextFloat() * 2);
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rand;

			// Speed inheritance adds the emitting context's own direction, scaled by
			// SpeedInheritance, to the particle's velocity.
			particle->Direction.X += (emitterContext.Direction.X * emitter.SpeedInheritance);
			particle->Direction.Y += (emitterContext.Direction.Y * emitter.SpeedInheritance);

			rand = 1f - (random.NextFloat() * 2);
			particle->ColorR = layer.KeyFrames[0].Color.R;
			// Blends the keyframe color with the context color by ColorInheritance. With
			// inheritance 0.25, key 1.0 and context 0.2, this gives 0.75 + 0.05 = 0.8, before the
			// variance is added.
			particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rand;

			rand = 1f - (random.NextFloat() * 2);
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rand;

			rand = 1f - (random.NextFloat() * 2);
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rand;

			rand = 1f - (random.NextFloat() * 2);
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rand;

			rand = 1f - (random.NextFloat() * 2);
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rand;
			// Render sizes start equal to the sizes; StepParticle keeps them in step afterwards.
			particle->RenderSizeX = particle->SizeX;

			rand = 1f - (random.NextFloat() * 2);
			particle->SizeY = layer.KeyFrames[0].Size.Y;
			particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
			particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * rand;
			particle->RenderSizeY = particle->SizeY;

			rand = 1f - (random.NextFloat() * 2);
			particle->Frame =
				layer.KeyFrames[0].Frame +
				layer.KeyFrames[0].FrameVariance * rand;

			rand = 1f - (random.NextFloat() * 2);
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
		}

		public override unsafe void Update(
			Layer layer,
			XorshiftRandom random,
			in Vector2D origin,
			in Matrix2D transform,
			in Vector2D scale,
			float frameTime
		)
		{
			// frameTime arrives in milliseconds, and all particle times are in seconds.
			float timeInSeconds = frameTime * 0.001f;
			// The inverse turns a leftover time in seconds into the frame fraction that
			// InitParticle expects.
			float deltaInv = 1.0f / timeInSeconds;
			layer.ElapsedTime += timeInSeconds;
			fixed (byte* ptr = layer.ParticlesData)
			{
				var particles = (Particle7585864*)ptr;
				Layer deathLayer = layer.DeathLayer;

				// One context holds the scale-adjusted gravity and wind for the frame and is
				// shared by every StepParticle call below, including those for newly emitted
				// particles.
				PhysicsEnvironmentContext* environmentContext = stackalloc PhysicsEnvironmentContext[1];
				environmentContext->ElapsedTime = layer.ElapsedTime;

				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, environmentContext);

				for (int i = 0; i < layer.ParticlesCount; ++i)
				{
					Particle7585864* particle = &particles[i];
					// If the particle is still short of its target keyframe's start time, it just
					// moves.
					if (ProcessLifeTime(particle, layer.KeyFrames, timeInSeconds))
					{
						StepParticle(in layer.PhysicsEnvironment, environmentContext, particle, timeInSeconds);
					}
					else
					{
						// When NextKeyFrame returns false the particle is removed. In its place
						// the death layer gets an emitter context that inherits its position,
						// direction, color, size and lifetime.
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle))
						{
							ref EmitterContext context = ref deathLayer.AddEmitter();
							context.Position = particle->RenderPosition;
							// PrevPosition equals Position, so the death emitter's particles get
							// no interpolation between positions.
							context.PrevPosition = context.Position;
							context.Direction = particle->Direction;
							context.Color.R = particle->ColorR;
							context.Color.G = particle->ColorG;
							context.Color.B = particle->ColorB;
							context.Color.A = particle->ColorA;
							context.Size.X = particle->RenderSizeX;
							context.Size.Y = particle->RenderSizeY;
							context.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
							context.EmitCount = 0;
							context.LifeTime = particle->LifeTime;

							// A failed roll sets ElapsedTime to float.MinValue so the rate loop's
							// skip of a context below zero keeps the death emitter from emitting
							// by rate; its InitialParticleCount burst is still emitted.
							if (random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability)
								context.ElapsedTime = 0;
							else
								context.ElapsedTime = float.MinValue;

							// Swap-remove: the last live particle is copied into this slot.
							// Together with the --i below, the moved particle is processed in this
							// same pass.
							--layer.ParticlesCount;
							*particle = particles[layer.ParticlesCount];
						}
						else
						{
							// The time is taken back out because the --i reprocesses this
							// particle, and ProcessLifeTime adds the frame time again. The
							// particle is therefore tested against its new target without being
							// aged twice.
							particle->ElapsedTime -= timeInSeconds;
						}

						// Reprocessing the slot lets a particle cross several keyframe boundaries
						// within a single frame.
						--i;
					}
				}

				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				{
					EmitterContext[] emitterContexts = layer.EmitterContexts;
					// The cap is the smaller of the configured limit and the buffer capacity, so
					// writes never pass the end of ParticlesData.
					uint particlesLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
					if (particlesLimit > layer.Capacity)
						particlesLimit = layer.Capacity;

					for (int i = 0; i < layer.EmittersCount; ++i)
					{
						ref EmitterContext context = ref emitterContexts[i];
						// Burst particles are emitted until a context's EmitParticleCount runs out
						// or the cap is hit. Any remainder stays in the count and is tried again
						// next frame.
						while (context.EmitParticleCount > 0 && layer.ParticlesCount < particlesLimit)
						{
							Particle7585864* particle = &particles[layer.ParticlesCount];
							// Burst particles use delta 0, so they start at the context's current
							// position. They are not aged or stepped this frame.
							InitParticle(random, layer, ref context, in origin, in transform, particle, 0);
							NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle);
							++layer.ParticlesCount;
							--context.EmitParticleCount;
						}
					}
				}
				{
					ref EmitterEnvironment environment = ref layer.EmitterEnvironment;

					// The rate is used as a time interval: one particle is emitted for every rate
					// seconds that accumulate in EmitCount.
					float rate = environment.EmissionRate;
					if (rate > 0)
					{
						uint particlesLimit = (uint)environment.ParticleLimit;
						if (particlesLimit > layer.Capacity)
							particlesLimit = layer.Capacity;

						EmitterContext[] emitterContexts = layer.EmitterContexts;

						for (int i = 0; i < layer.EmittersCount; ++i)
						{
							ref EmitterContext context = ref emitterContexts[i];
							context.ElapsedTime += timeInSeconds;
							// A context that failed its probability roll never emits over time.
							if (context.ElapsedTime < 0) continue;

							// A Duration of -1 means the context can emit for its whole life.
							if ((environment.Duration != -1) &&
								(context.ElapsedTime > environment.Duration)) continue;

							// The emit window is a fraction of the context's lifetime. With
							// LifeTime 4, start 0.25 and end 0.5, emission happens only between 1
							// and 2 seconds. The check is skipped at the defaults of 0 and 1.
							if ((environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1))
							{
								var localStartEmitTimePercent = environment.StartEmitTimePercent * context.LifeTime;
								var localEndEmitTimePercent = environment.EndEmitTimePercent * context.LifeTime;
								if (context.ElapsedTime < localStartEmitTimePercent ||
									context.ElapsedTime > localEndEmitTimePercent)
								{
									continue;
								}
							}

							// EmitCount carries the time left over from earlier frames, so a rate
							// longer than one frame still emits at the right spacing.
							var emitCount = context.EmitCount + timeInSeconds;
							while (emitCount >= rate && layer.ParticlesCount < particlesLimit)
							{
								// After the subtraction, emitCount is how long ago within this
								// frame the particle was born. It sets both the interpolated start
								// position and the aging below.
								emitCount -= rate;

								Particle7585864* particle = &particles[layer.ParticlesCount];
								InitParticle(random, layer, ref context, in origin, in transform, particle, emitCount * deltaInv);
								NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle);

								// The new particle is aged by its leftover time. If that passes a
								// keyframe, it moves on to its next keyframe as a live particle
								// does, and it is not counted only when NextKeyFrame ends it.
								bool kept = ProcessLifeTime(particle, layer.KeyFrames, emitCount);
								while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle))
									kept = ProcessLifeTime(particle, layer.KeyFrames, 0);
								if (kept)
								{
									StepParticle(in layer.PhysicsEnvironment, environmentContext, particle, emitCount);
									++layer.ParticlesCount;
								}
							}

							// Reached only when the cap stopped the loop. Whole intervals are
							// dropped, so a backlog is not emitted in a burst later. With rate 0.1
							// and 0.35 pending, 0.05 is kept.
							if (emitCount >= rate)
								emitCount = emitCount % rate;

							context.EmitCount = emitCount;
						}
					}
				}
			}
		}

		/// <summary>
		/// KeyFrameIndex points at the keyframe the particle is moving toward. The particle stays
		/// in this phase until ElapsedTime reaches that keyframe's StartTimePercent times LifeTime.
		/// For example, with LifeTime 2 and a start of 0.5, the boundary is 1 second.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		protected unsafe void TransformPhysicsParameters(
			in PhysicsEnvironment environment,
			in Vector2D scale,
			PhysicsEnvironmentContext* context
		)
		{
			// Gravity and wind are scaled per axis by the layer scale once per frame, not once per
			// particle.
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}

		protected unsafe void StepParticle(
			in PhysicsEnvironment physicsEnvironment,
			PhysicsEnvironmentContext* context,
			Particle7585864* particle,
			float timeInSeconds
		)
		{
			Vector2D acceleration = Vector2D.Zero;

			// Color, size and frame change linearly, using the per-second deltas and frame speed
			// that NextKeyFrame last set.
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;

			particle->SizeY += particle->DeltaSizeY * timeInSeconds;
			particle->RenderSizeY = particle->SizeY;

			particle->Frame += timeInSeconds * particle->FrameSpeed;

			// Radial acceleration points along the particle's offset from its emit position, and
			// tangential acceleration is that direction turned a quarter turn. Both are skipped at
			// zero offset, where there is no direction.
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				Vector2D.Normalize(in particle->Position, out Vector2D radialAcceleration);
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

			var magneticPoint = new Vector2D();
			// The magnetic pull is proportional to the distance from the particle's layer-space
			// position to MagneticPoint.
			magneticPoint.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			magneticPoint.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(in acceleration, in magneticPoint, out acceleration);

			var airResistance = new Vector2D();
			// Air resistance opposes the current velocity in proportion to it.
			airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(in acceleration, in airResistance, out acceleration);

			// Velocity is updated before position, so this step's acceleration already affects
			// this step's movement.
			particle->Direction.X += acceleration.X * timeInSeconds;
			particle->Direction.Y += acceleration.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// Wind shifts the position directly and is never added to the velocity, so it does not
			// build up speed.
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			// RenderPosition is rebuilt from the physics position each step, so the blend and
			// curve offset below never accumulate across frames.
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// t is the fraction of the particle's lifetime elapsed. With Loopback, ElapsedTime is
			// reset and t starts over.
			float t = particle->ElapsedTime / particle->LifeTime;
			t *= physicsEnvironment.BlendAlphaMultiplier;

			Vector2D.Mix(
				in particle->RenderPosition,
				in physicsEnvironment.BlendPosition,
				t,
				out particle->RenderPosition
			);

			// The curve uses the unscaled fraction, so its offset follows the lifetime regardless
			// of BlendAlphaMultiplier.
			t = particle->ElapsedTime / particle->LifeTime;
			Vector2D.CubicBezierInterpolation(
				in physicsEnvironment.StartPoint,
				in physicsEnvironment.CPoint1,
				in physicsEnvironment.CPoint2,
				in physicsEnvironment.EndPoint,
				t,
				out Vector2D offset
			);

			Vector2D.Add(in particle->RenderPosition, in offset, out particle->RenderPosition);
		}

		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle)
		{
			// On the last keyframe the particle either dies (no Loopback) or restarts from
			// keyframe 0 with elapsed time reset; with fewer than two keyframes there is no
			// keyframes[1] below, so it dies either way. A particle with no lifetime dies even
			// with Loopback.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
					return false;
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}

			// The update flags come from the keyframe being left, while the target values come
			// from the next one.
			KeyFrame2 keyframe = keyframes[particle->KeyFrameIndex];
			ParticlesFlags flags = keyframe.UpdateFlags;
			++particle->KeyFrameIndex;

			float inv;
			float rand;
			float v;
			float v2;
			float v3;
			float v4;

			KeyFrame2 keyframe2 = keyframes[particle->KeyFrameIndex];
			// inv is one over the seconds remaining until the target keyframe starts. Multiplying
			// by it turns a total change into a per-second delta. For example, with LifeTime 2,
			// target start 0.5 and ElapsedTime 0.2, inv is 1/0.8, and a color rising from 0.2 to
			// 1.0 gets a delta of 1.0 per second.
			inv = 1.0f / (keyframe2.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				rand = 1.0f - (random.NextFloat() * 2);
				v = keyframe2.Color.R;
				particle->DeltaColorR = ((v + keyframe2.ColorVariance.R * rand) - particle->ColorR) * inv;
			}
			else particle->DeltaColorR = 0f;

			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				rand = 1.0f - (random.NextFloat() * 2);
				v2 = keyframe2.Color.G;
				particle->DeltaColorG = ((v2 + keyframe2.ColorVariance.G * rand) - particle->ColorG) * inv;
			}
			else particle->DeltaColorG = 0f;

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				rand = 1.0f - (random.NextFloat() * 2);
				v3 = keyframe2.Color.B;
				particle->DeltaColorB = ((v3 + keyframe2.ColorVariance.B * rand) - particle->ColorB) * inv;
			}
			else particle->DeltaColorB = 0f;

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				rand = 1.0f - (random.NextFloat() * 2);
				v4 = keyframe2.Color.A;
				particle->DeltaColorA = ((v4 + keyframe2.ColorVariance.A * rand) - particle->ColorA) * inv;
			}
			else particle->DeltaColorA = 0f;

			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				rand = 1.0f - (random.NextFloat() * 2);
				particle->DeltaSizeX = ((keyframe2.Size.X + keyframe2.SizeVariance.X * rand) - particle->SizeX) * inv;
			}
			else particle->DeltaSizeX = 0f;

			if ((flags & ParticlesFlags.SizeY) != 0)
			{
				rand = 1.0f - (random.NextFloat() * 2);
				particle->DeltaSizeY = ((keyframe2.Size.Y + keyframe2.SizeVariance.Y * rand) - particle->SizeY) * inv;
			}
			else particle->DeltaSizeY = 0f;

			// This draw happens whether or not the Frame flag is set. It varies either the target
			// frame or the emitter's frame speed.
			rand = 1.0f - (random.NextFloat() * 2);
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				// With the Frame flag set, FrameSpeed is the rate that reaches the target frame
				// exactly at the keyframe time.
				particle->FrameSpeed = ((keyframe2.Frame + keyframe2.FrameVariance * rand) - particle->Frame) * inv;
			}
			else particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;

			// True means the particle continues toward keyframes[KeyFrameIndex].
			return true;
		}
	}
}
