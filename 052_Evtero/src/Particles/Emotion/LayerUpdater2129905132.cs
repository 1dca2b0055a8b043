/*
 * Runs a 2D particle layer each frame: it ages and moves live particles through their keyframes,
 * then spawns new ones from burst counts and from a timed emission rate. Update drives the work.
 * It calls ProcessLifeTime to age a particle, NextKeyFrame to move it to its next keyframe and
 * compute per-second rates of change, StepParticle to apply those rates and the forces, and
 * InitParticle to fill a fresh slot. Particles are packed in layer.ParticlesData, where the first
 * ParticlesCount slots are live. A new particle goes through InitParticle and then NextKeyFrame
 * before any step, because StepParticle uses the rates NextKeyFrame sets.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater2129905132 : LayerUpdater
	{
		/// <summary>
		/// Bytes per particle; Update reads ParticlesData as packed records of this size.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle15974472);

		/// <summary>
		/// Fills one new particle slot: lifetime, birth point, offset, velocity, accelerations,
		/// masked color, size and frame, all based on the first keyframe and the emitter settings.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta)
		{
			ref Emitter emitter = ref layer.Emitter;
			// base_rand is 1 - 2r, so an r from 0 to 1 gives a factor from 1 down to -1 and lets
			// each variance push the base value either way; the same pattern repeats for every
			// randomized field below.
			float base_rand = 1.0f - random.NextFloat() * 2.0f;

			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * base_rand;

			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;
			
			// Places the birth point between this frame's emitter position and its previous one,
			// where delta 0 gives the current position and 1 the previous one. Example: a particle
			// born with 11 ms of a 16 ms frame left gets 0.6875 and sits about two thirds of the
			// way back along the emitter's path.
			Vector2D emit_delta;
			emit_delta.X = emitterContext.PrevPosition.X - emitterContext.Position.X;
			emit_delta.Y = emitterContext.PrevPosition.Y - emitterContext.Position.Y;
			emit_delta.X = emit_delta.X * delta;
			emit_delta.Y = emit_delta.Y * delta;

			particle->EmitPosition.X = emitterContext.Position.X + emit_delta.X;
			particle->EmitPosition.Y = emitterContext.Position.Y + emit_delta.Y;

			Vector2D emitter_position;
			// The emitter shape gives this particle's offset from its birth point; jitter and the
			// emitter's offset from origin are added next.
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out emitter_position);

			// rand and rand_y are also used for the color mask lookup below, so the sampled mask
			// pixel follows the position jitter.
			float rand = random.NextFloat();
			emitter_position.X += (rand * 2.0f - 1.0f) * emitter.PositionVariance.X;
			emitter_position.X += emitter.EmitterPosition.X - origin.X;

			float rand_y = random.NextFloat();
			emitter_position.Y += (rand_y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			emitter_position.Y += emitter.EmitterPosition.Y - origin.Y;

			// Position is kept relative to EmitPosition and is passed only through the 2x2 part of
			// transform; RenderPosition is the sum of the two.
			particle->Position.X = transform.A * emitter_position.X + transform.B * emitter_position.Y;
			particle->Position.Y = transform.C * emitter_position.X + transform.D * emitter_position.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// The direction starts from the same offset shifted by DirectionOrigin, so particles
			// move away from that point.
			emitter_position.X += emitter.DirectionOrigin.X;
			emitter_position.Y += emitter.DirectionOrigin.Y;

			// A zero vector is not normalized and stays zero, so the particle gets no speed-based
			// motion, only what it inherits from the emitter.
			if (emitter_position.X != 0.0f || emitter_position.Y != 0.0f)
			{
				Vector2D.Normalize(in emitter_position, out emitter_position);
			}

			particle->Direction.X = transform.A * emitter_position.X + transform.B * emitter_position.Y;
			particle->Direction.Y = transform.C * emitter_position.X + transform.D * emitter_position.Y;

			base_rand = 1.0f - random.NextFloat() * 2.0f;
			float spped = emitter.Speed + emitter.SpeedVariance * base_rand;
			particle->Direction.X *= spped;
			particle->Direction.Y *= spped;

			base_rand = 1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * base_rand;
			base_rand = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * base_rand;

			// Added after speed scaling, so the inherited emitter motion is not scaled by this
			// particle's speed.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			// Maps the jitter randoms to a pixel; truncating against Width - 1 and Height - 1
			// keeps the index inside the image, which is read as row-major 32-bit ARGB with Width
			// pixels per row.
			int mask_x = (int)(rand * (emitter.ColorMaskImageSize.Width - 1));
			int mask_y = (int)(rand_y * (emitter.ColorMaskImageSize.Height - 1));

			unsafe
			{
				uint* mask = (uint*)emitter.ColorMaskImage;
				mask += mask_x + mask_y * emitter.ColorMaskImageSize.Width;
				Color mask_color;
				mask_color.Argb = *mask;

				ColorF mask_colorF;
				// Channels go from 0..255 to 0..1.
				mask_colorF.R = mask_color.R * (1.0f / 255.0f);
				mask_colorF.G = mask_color.G * (1.0f / 255.0f);
				mask_colorF.B = mask_color.B * (1.0f / 255.0f);
				mask_colorF.A = mask_color.A * (1.0f / 255.0f);

				base_rand = 1.0f - random.NextFloat() * 2.0f;
				// Each channel is the first keyframe color times the mask, mixed with the context
				// color by ColorInheritance, then varied. Example: color 1, mask 0.5, context 0.8
				// and inheritance 0.25 give 0.5*0.75 + 0.8*0.25 = 0.575. The mask value is stored
				// so that NextKeyFrame scales later target colors the same way.
				particle->ColorR = layer.KeyFrames[0].Color.R;
				particle->ColorMaskR = mask_colorF.R;
				particle->ColorR *= mask_colorF.R;
				particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
				particle->ColorR += layer.KeyFrames[0].ColorVariance.R * base_rand;

				base_rand = 1.0f - random.NextFloat() * 2.0f;
				particle->ColorG = layer.KeyFrames[0].Color.G;
				particle->ColorMaskG = mask_colorF.G;
				particle->ColorG *= mask_colorF.G;
				particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
				particle->ColorG += layer.KeyFrames[0].ColorVariance.G * base_rand;

				base_rand = 1.0f - random.NextFloat() * 2.0f;
				particle->ColorB = layer.KeyFrames[0].Color.B;
				particle->ColorMaskB = mask_colorF.B;
				particle->ColorB *= mask_colorF.B;
				particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
				particle->ColorB += layer.KeyFrames[0].ColorVariance.B * base_rand;

				base_rand = 1.0f - random.NextFloat() * 2.0f;
				particle->ColorA = layer.KeyFrames[0].Color.A;
				particle->ColorMaskA = mask_colorF.A;
				particle->ColorA *= mask_colorF.A;
				particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
				particle->ColorA += layer.KeyFrames[0].ColorVariance.A * base_rand;

				base_rand = 1.0f - random.NextFloat() * 2.0f;
				// Size inherits from the context as color does but takes no mask.
				particle->SizeX = layer.KeyFrames[0].Size.X;
				particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
				particle->SizeX += layer.KeyFrames[0].SizeVariance.X * base_rand;

				base_rand = 1.0f - random.NextFloat() * 2.0f;
				particle->SizeY = layer.KeyFrames[0].Size.Y;
				particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
				particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * base_rand;

				base_rand = 1.0f - random.NextFloat() * 2.0f;
				particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * base_rand;

				base_rand = 1.0f - random.NextFloat() * 2.0f;
				// This FrameSpeed is replaced when NextKeyFrame runs for the particle.
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * base_rand;
			}
		}

		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime is in milliseconds; the inverse turns leftover birth time into a fraction
			// of the frame for InitParticle.
			float timeInSeconds = frameTime * 0.001f;
			float inv_timeIsSeconds = 1.0f / timeInSeconds;
			layer.ElapsedTime += timeInSeconds;

			fixed (byte* p_particlesData = layer.ParticlesData)
			{
				Particle15974472* active_particles = (Particle15974472*)p_particlesData;
				// One stack context, shared by every StepParticle call in this update, holds the
				// scaled gravity and wind and the layer's elapsed time.
				PhysicsEnvironmentContext* phyContext = stackalloc PhysicsEnvironmentContext[1];
				phyContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, phyContext);

				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// A particle still before its target keyframe is stepped; otherwise it is
					// moved to the next keyframe or removed.
					if (ProcessLifeTime(&active_particles[i], layer.KeyFrames, timeInSeconds))
					{
						StepParticle(layer.PhysicsEnvironment, phyContext, &active_particles[i], timeInSeconds);
					}
					else
					{
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &active_particles[i]))
						{
							layer.ParticlesCount--;
							// Swap-remove: the last live particle is copied into this slot, so
							// particle order is not kept.
							active_particles[i] = active_particles[layer.ParticlesCount];
						}
						else
						{
							// Takes back the time just added, because the repeat visit runs
							// ProcessLifeTime again with the same time.
							active_particles[i].ElapsedTime -= timeInSeconds;
						}

						// Revisits this slot, which now holds either the swapped-in particle or
						// the same particle checked against its new keyframe.
						i--;
						continue;
					}
				}

				// Prepare runs once per update before any Emit call for new particles.
				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] emitters = layer.EmitterContexts;
				// The unchecked cast turns a negative limit into a large unsigned value, which the
				// clamp reduces to Capacity, so emission stops at Capacity particles.
				uint particleLimit = unchecked((uint)layer.EmitterEnvironment.ParticleLimit);

				if (particleLimit > layer.Capacity)
				{
					particleLimit = layer.Capacity;
				}

				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref EmitterContext emitterContext = ref emitters[i];

					// Burst emission spends each context's pending count at once with delta 0, so
					// the particles start at the current emitter position; any count left when the
					// limit is reached stays for a later update.
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						InitParticle(random, layer, ref emitterContext, origin, transform, &active_particles[layer.ParticlesCount], 0.0f);
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &active_particles[layer.ParticlesCount]);
						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}

				ref EmitterEnvironment layerEnvironment = ref layer.EmitterEnvironment;
				// EmissionRate is the time in seconds between particles; a value of 0 or less
				// turns timed emission off.
				float emissionRate = layerEnvironment.EmissionRate;

				if (emissionRate > 0.0f)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext emitterContext = ref emitters[i];

						float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0) continue;

						if (layerEnvironment.Duration == -1.0f || elapsedTime <= layerEnvironment.Duration) // -1 for infinite duration
						{
							float src_deltaTimer;

							// With 0 and 1 the window check is skipped; otherwise the context's
							// elapsed time must lie within those fractions of its LifeTime.
							// Example: 0.2 and 0.5 with LifeTime 10 emit only from 2 to 5 seconds.
							if (layerEnvironment.StartEmitTimePercent != 0.0f || layerEnvironment.EndEmitTimePercent != 1.0f)
							{
								float scaled_elapsedTimer = layerEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
								float scaled_durationTimer = layerEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

								if (emitterContext.ElapsedTime < scaled_elapsedTimer ||
								    emitterContext.ElapsedTime > scaled_durationTimer)
								{
									continue;
								}
							}

							// EmitCount carries unspent time from earlier updates. Example: rate
							// 0.005, carry 0 and frame 0.016 emit three particles with leftovers
							// 0.011, 0.006 and 0.001, and 0.001 is kept.
							src_deltaTimer = emitterContext.EmitCount + timeInSeconds;

							while (src_deltaTimer >= emissionRate && layer.ParticlesCount < particleLimit)
							{
								src_deltaTimer -= emissionRate;

								// The time left after this birth is how long ago in the frame the
								// particle was born; as a fraction of the frame it places the
								// particle back along the emitter path.
								InitParticle(random, layer, ref emitterContext, origin, transform, &active_particles[layer.ParticlesCount], src_deltaTimer * inv_timeIsSeconds);
								NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &active_particles[layer.ParticlesCount]);

								// The new particle is aged by its leftover time. If that passes a
								// keyframe, it moves on to its next keyframe as a live particle
								// does, and it is not counted only when NextKeyFrame ends it.
								bool kept = ProcessLifeTime(&active_particles[layer.ParticlesCount], layer.KeyFrames, src_deltaTimer);
								// ProcessLifeTime with zero only rechecks the particle against the
								// start time of its new keyframe.
								while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &active_particles[layer.ParticlesCount]))
									kept = ProcessLifeTime(&active_particles[layer.ParticlesCount], layer.KeyFrames, 0);
								if (kept)
								{
									// The first step covers only the leftover time, so particles
									// born at different moments within the frame are spread apart.
									StepParticle(layer.PhysicsEnvironment, phyContext, &active_particles[layer.ParticlesCount], src_deltaTimer);
									layer.ParticlesCount++;
								}
							}

							// Reached only when the particle limit stopped the loop; the modulo
							// cuts the backlog to under one interval so that no burst is released
							// once there is room again. Example: 0.016 with rate 0.005 becomes
							// 0.001.
							if (src_deltaTimer >= emissionRate)
							{
								src_deltaTimer %= emissionRate;
							}

							emitterContext.EmitCount = src_deltaTimer;
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the time and returns true while the particle is before the start of the keyframe at
		/// KeyFrameIndex, which NextKeyFrame has already moved to the target. Example: LifeTime 2
		/// and StartTimePercent 0.5 return true until ElapsedTime reaches 1.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Writes gravity and wind, each combined with scale, into the shared context.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
			Vector2D.Multiply(scale, environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Applies the keyframe rates, then the forces, then the move; velocity is updated before
		/// position, so the move uses the new velocity.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle15974472* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->SizeY += particle->DeltaSizeY * timeInSeconds;
			particle->RenderSizeY = particle->SizeY;

			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D accel = Vector2D.Zero;

			// Radial acceleration points along the particle's offset from its birth point and
			// tangential acceleration at right angles to it; a zero offset has no direction, so
			// both are skipped there.
			if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
			{
				Vector2D posn;

				Vector2D.Normalize(particle->Position, out posn);

				Vector2D nextPosn = new Vector2D(posn.Y, -posn.X);

				posn.X *= particle->RadialAccel;
				posn.Y *= particle->RadialAccel;

				nextPosn.X *= particle->TangentialAccel;
				nextPosn.Y *= particle->TangentialAccel;

				accel.X = posn.X + nextPosn.X;
				accel.Y = posn.Y + nextPosn.Y;
			}

			accel.X += context->Gravity.X;
			accel.Y += context->Gravity.Y;

			Vector2D magneticForceDelta;

			// The magnetic pull grows with the distance from the particle's current point to
			// MagneticPoint.
			magneticForceDelta.X = physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X;
			magneticForceDelta.X *= physicsEnvironment.MagneticForce;
			magneticForceDelta.Y = physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y;
			magneticForceDelta.Y *= physicsEnvironment.MagneticForce;

			Vector2D.Add(accel, magneticForceDelta, out accel);

			Vector2D airResistance;

			// Air resistance opposes the velocity in proportion to its size.
			airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

			Vector2D.Add(accel, airResistance, out accel);

			particle->Direction.X += accel.X * timeInSeconds;
			particle->Direction.Y += accel.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// Wind moves the position directly and leaves Direction unchanged, so it builds no
			// velocity.
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			{
				// RenderPosition gets two age-based changes that Position does not keep: a mix
				// toward BlendPosition weighted by age over LifeTime times BlendAlphaMultiplier,
				// and an offset along the Bezier curve at the same age fraction. Example:
				// ElapsedTime 1, LifeTime 2 and multiplier 1 give weight 0.5.
				float blenAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

				Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blenAlpha, out particle->RenderPosition);

				float rate = particle->ElapsedTime / particle->LifeTime;
				Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, rate,
					out Vector2D bezier);
				Vector2D.Add(particle->RenderPosition, bezier, out particle->RenderPosition);
			}
		}

		/// <summary>
		/// Moves the particle to its next keyframe and sets per-second rates so that each flagged
		/// value reaches that keyframe's target, plus variance, by the keyframe's start time;
		/// returns false when the particle is to be removed.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle15974472* particle)
		{
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				// At the last keyframe the particle ends unless Loopback is on, there are at least
				// two keyframes and LifeTime is positive; a loop restarts at keyframe 0 with age
				// 0.
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
				{
					return false;
				}
				else
				{
					particle->KeyFrameIndex = 0;
					particle->ElapsedTime = 0.0f;
				}
			}

			ref KeyFrame2 currentFrame = ref keyframes[particle->KeyFrameIndex];
			// The flags come from the keyframe being left, not the one being entered.
			ParticlesFlags flags = currentFrame.UpdateFlags;
			particle->KeyFrameIndex++;
			float delta;
			float rand;

			ref KeyFrame2 nextFrame = ref keyframes[particle->KeyFrameIndex];

			// delta is one over the seconds left until the next keyframe starts. Example: LifeTime
			// 2, StartTimePercent 1 and ElapsedTime 0.5 give 1/1.5, so ColorR moving from 0.2 to
			// 0.8 changes by 0.4 per second.
			delta = 1.0f / (nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				rand = 1.0f - random.NextFloat() * 2.0f;
				// The target color is scaled by the particle's own mask channel, as in
				// InitParticle.
				float nextColor = nextFrame.Color.R * particle->ColorMaskR;
				particle->DeltaColorR = (nextColor + nextFrame.ColorVariance.R * rand - particle->ColorR) * delta;
			}
			else
			{
				// An unflagged channel keeps its current value until the next keyframe.
				particle->DeltaColorR = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				rand = 1.0f - random.NextFloat() * 2.0f;
				float nextColor = nextFrame.Color.G * particle->ColorMaskG;
				particle->DeltaColorG = (nextColor + nextFrame.ColorVariance.G * rand - particle->ColorG) * delta;
			}
			else
			{
				particle->DeltaColorG = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				rand = 1.0f - random.NextFloat() * 2.0f;
				float nextColor = nextFrame.Color.B * particle->ColorMaskB;
				particle->DeltaColorB = (nextColor + nextFrame.ColorVariance.B * rand - particle->ColorB) * delta;
			}
			else
			{
				particle->DeltaColorB = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				rand = 1.0f - random.NextFloat() * 2.0f;
				float nextColor = nextFrame.Color.A * particle->ColorMaskA;
				particle->DeltaColorA = (nextColor + nextFrame.ColorVariance.A * rand - particle->ColorA) * delta;
			}
			else
			{
				particle->DeltaColorA = 0.0f;
			}

			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				rand = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = (nextFrame.Size.X + nextFrame.SizeVariance.X * rand - particle->SizeX) * delta;
			}
			else
			{
				particle->DeltaSizeX = 0.0f;
			}

			if ((flags & ParticlesFlags.SizeY) != 0)
			{
				rand = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeY = (nextFrame.Size.Y + nextFrame.SizeVariance.Y * rand - particle->SizeY) * delta;
			}
			else
			{
				particle->DeltaSizeY = 0.0f;
			}

			// Drawn whether or not the Frame flag is set.
			rand = 1.0f - random.NextFloat() * 2.0f;

			if ((flags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (nextFrame.Frame + nextFrame.FrameVariance * rand - particle->Frame) * delta;
			}
			else
			{
				// Without the flag, the frame speed is drawn again from the emitter's settings.
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
			}

			return true;
		}

	}
}
