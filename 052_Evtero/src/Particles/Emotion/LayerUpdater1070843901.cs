/*
 * Advances one particle layer by a frame and spawns its new particles. Particles are fixed-size
 * records stored back to back in the layer's byte buffer and reached through a pinned pointer.
 * Update first ages each live particle: while its target key frame is ahead, StepParticle moves
 * it; once the target is reached, NextKeyFrame sets new per-second deltas, or the particle is
 * removed by moving the last record into its slot. Every live particle mirrors its state into the
 * emitter context with the same index in the birth layer, so a child layer can emit from it. New
 * particles then come from each emitter context's pending count and from rate-based emission, each
 * built by InitParticle, given deltas by NextKeyFrame and paired with a new birth-layer context.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion {
	/// <summary>
	/// Generated particle layer updater.
	/// </summary>
	public class LayerUpdater1070843901 : LayerUpdater {
		/// <summary>
		/// Update treats layer.ParticlesData as a packed array of these records, so each slot spans
		/// this many bytes.
		/// </summary>
		public override unsafe int ParticleSize {
			get {
				return sizeof(Particle13877320);
			}
		}

		/// <summary>
		/// Fills a fresh record in place. delta moves the emit point from the emitter's current
		/// position back toward its previous one: 0 gives the current position and 1 the previous.
		/// Each variance is scaled by rand = 1 - 2 * NextFloat(), which maps a value in [0, 1] to
		/// [-1, 1]. For example, LifeTime 2 with variance 0.5 and NextFloat 0.25 gives rand 0.5 and
		/// a life of 2.25.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta) {
			Vector2D temp = default, particlePosition;
			float rand = 1f - random.NextFloat() * 2f;

			// Init particle life time.
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rand;

			// Init first key frame.
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0f;

			// Init particle position.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out temp);
			Vector2D.Multiply(in temp, delta, out temp);
			Vector2D.Add(in emitterContext.Position, in temp, out particle->EmitPosition);
			// Position is held relative to EmitPosition. It is built from the emitter's shape
			// function, a jitter and the emitter offset from origin, and then passed through the
			// 2x2 transform, which has no translation. RenderPosition is the sum of EmitPosition
			// and Position.
			emitter.Function.Function(random, emitter, out particlePosition);
			// temp.X and temp.Y are kept as raw draws in [0, 1]. They also pick the color mask
			// pixel below, so a particle's position jitter and its mask color come from the same
			// numbers.
			temp.X = random.NextFloat();
			particlePosition.X += (temp.X * 2f - 1f) * emitter.PositionVariance.X;
			particlePosition.X += emitter.EmitterPosition.X - origin.X;
			temp.Y = random.NextFloat();
			particlePosition.Y += (temp.Y * 2f - 1f) * emitter.PositionVariance.Y;
			particlePosition.Y += emitter.EmitterPosition.Y - origin.Y;
			particle->Position.X = transform.A * particlePosition.X + transform.B * particlePosition.Y;
			particle->Position.Y = transform.C * particlePosition.X + transform.D * particlePosition.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// Init particle direction.
			rand = 1f - random.NextFloat() * 2f;
			// The angle is in degrees. The unit direction goes through the same transform as the
			// position and is then scaled by the random speed, so a scaling transform also scales
			// the speed.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rand), out float directionCos, out float directionSine);
			particle->Direction.X = transform.A * directionCos + transform.B * directionSine;
			particle->Direction.Y = transform.C * directionCos + transform.D * directionSine;
			rand = 1f - random.NextFloat() * 2f;
			float directionLength = emitter.Speed + emitter.SpeedVariance * rand;
			particle->Direction.X *= directionLength;
			particle->Direction.Y *= directionLength;
			rand = 1f - random.NextFloat() * 2f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rand;
			rand = 1f - random.NextFloat() * 2f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rand;
			// SpeedInheritance adds a share of the parent emitter's velocity; 0 ignores the
			// parent.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			// Init particle colors.
			int maskX = (int)(temp.X * (emitter.ColorMaskImageSize.Width - 1));
			int maskY = (int)(temp.Y * (emitter.ColorMaskImageSize.Height - 1));
			uint* maskPtr = (uint*)(void*)(IntPtr)emitter.ColorMaskImage;
			maskPtr += maskX + maskY * emitter.ColorMaskImageSize.Width;
			Color maskColor;
			maskColor.Argb = *maskPtr;
			ColorF maskPixel;
			maskPixel.R = maskColor.R * 0.003921569f; // 1f / 255
			maskPixel.G = maskColor.G * 0.003921569f;
			maskPixel.B = maskColor.B * 0.003921569f;
			maskPixel.A = maskColor.A * 0.003921569f;

			// For each channel, the key frame 0 color is multiplied by the mask, blended with the
			// parent color by ColorInheritance (0 keeps the particle's own color, 1 takes the
			// parent's) and then offset by an unmasked variance. Example: color 1, mask 0.5,
			// inheritance 0.25 and parent 0 give 0.375 before variance. The mask is stored so that
			// NextKeyFrame applies it to later targets.
			rand = 1f - random.NextFloat() * 2f;
			particle->ColorR = emitter.KeyFrames[0].Color.R;
			particle->ColorMaskR = maskPixel.R;
			particle->ColorR *= maskPixel.R;
			particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * rand;
			rand = 1f - random.NextFloat() * 2f;
			particle->ColorG = emitter.KeyFrames[0].Color.G;
			particle->ColorMaskG = maskPixel.G;
			particle->ColorG *= maskPixel.G;
			particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * rand;
			rand = 1f - random.NextFloat() * 2f;
			particle->ColorB = emitter.KeyFrames[0].Color.B;
			particle->ColorMaskB = maskPixel.B;
			particle->ColorB *= maskPixel.B;
			particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * rand;
			rand = 1f - random.NextFloat() * 2f;
			particle->ColorA = emitter.KeyFrames[0].Color.A;
			particle->ColorMaskA = maskPixel.A;
			particle->ColorA *= maskPixel.A;
			particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * rand;

			// Init particle size.
			rand = 1f - random.NextFloat() * 2f;
			// Only the X size is used. It is blended with the parent size like the color, without
			// a mask. RenderSizeX starts equal to it, and StepParticle later adds turbulence on
			// top.
			particle->SizeX = emitter.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * rand;
			particle->RenderSizeX = particle->SizeX;

			// Init particle frame.
			rand = 1f - random.NextFloat() * 2f;
			particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * rand;

			// Init particle frame speed.
			rand = 1f - random.NextFloat() * 2f;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
		}

		/// <summary>
		/// Runs three phases in a fixed order: step or remove existing particles, drain pending
		/// burst counts, then rate emission. New particles are appended after the step loop, so the
		/// first phase never advances them this frame.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime) {
			// frameTime is scaled by 1/1000. The inverse turns the emission time left over in this
			// frame into the delta fraction that InitParticle takes.
			float frameTimeInSeconds = frameTime * 0.001f;
			float invFrameTimeInSeconds = 1f / frameTimeInSeconds;

			// The buffer stays pinned only inside this block, so particle pointers must not be
			// kept after Update returns.
			fixed (byte* particlesPtr = layer.ParticlesData) {
				Particle13877320* particle = (Particle13877320*)particlesPtr;
				Layer birthLayer = layer.BirthLayer;
				Emitter emitter = layer.Emitter;
				EmitterContext[] emitterContexts;
				uint particleLimit;
				float emissionRate;

				// Update contexts.
				for (int i = 0; i < layer.ParticlesCount; i++) {
					// Step particle.
					if (ProcessLifeTime(particle + i, emitter.KeyFrames, frameTimeInSeconds)) {
						StepParticle(emitter, particle + i, frameTimeInSeconds);
					} else {
						// Once the target is reached, NextKeyFrame either starts the next segment
						// or returns false. On removal, the count is decremented first so that it
						// indexes the last record, which then fills slot i. The birth context at i
						// is removed at the same time to keep both sets index-aligned.
						if (!NextKeyFrame(random, emitter, particle + i)) {
							// Kill particle.
							birthLayer.RemoveEmitter(i);
							layer.ParticlesCount--;
							particle[i] = particle[layer.ParticlesCount];
						}
						else
						{
							particle[i].ElapsedTime -= frameTimeInSeconds;
						}
						// Re-run slot i. It now holds either the same particle moved to its next
						// key frame (the time taken back above is charged again, so it counts
						// once) or the swapped-in last particle, which has not been processed
						// yet this frame.
						i--;
						continue;
					}

					// Update birth layer emitter context.
					ref EmitterContext birthEmitterContext = ref birthLayer.EmitterContexts[i];
					birthEmitterContext.PrevPosition = birthEmitterContext.Position;
					birthEmitterContext.Position = particle[i].RenderPosition;
					birthEmitterContext.Direction = particle[i].Direction;
					birthEmitterContext.Color.R = particle[i].ColorR;
					birthEmitterContext.Color.G = particle[i].ColorG;
					birthEmitterContext.Color.B = particle[i].ColorB;
					birthEmitterContext.Color.A = particle[i].ColorA;
					birthEmitterContext.Size.X = particle[i].SizeX;
				}

				// Update birth layer.
				emitterContexts = layer.EmitterContexts;
				// The cast to uint turns a negative ParticleLimit into a very large value, which
				// is then clamped to Capacity.
				particleLimit = (uint)emitter.ParticleLimit;
				if (particleLimit > layer.Capacity) {
					particleLimit = layer.Capacity;
				}
				// Burst phase: each context's pending EmitParticleCount is spent with delta 0, so
				// these particles start at the current position and are not stepped this frame.
				// Any count left when the limit is hit carries over to the next frame.
				for (int i = 0; i < layer.EmittersCount; i++) {
					ref EmitterContext emitterContext = ref emitterContexts[i];
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < (long)particleLimit) {
						InitParticle(random, emitter, ref emitterContext, origin, transform, particle + (layer.ParticlesCount), 0f);
						// Sets deltas from key frame 0 toward key frame 1 and moves the index to
						// 1. The result is not checked here; with a single key frame the index
						// stays at 0 and the step loop decides the particle's fate on the next
						// frame.
						NextKeyFrame(random, emitter, particle + layer.ParticlesCount);

						// Init birth layer emitter context.
						ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();
						birthEmitterContext.Position = particle[layer.ParticlesCount].RenderPosition;
						birthEmitterContext.PrevPosition = birthEmitterContext.Position;
						birthEmitterContext.Direction = particle[layer.ParticlesCount].Direction;
						birthEmitterContext.Color.R = particle[layer.ParticlesCount].ColorR;
						birthEmitterContext.Color.G = particle[layer.ParticlesCount].ColorG;
						birthEmitterContext.Color.B = particle[layer.ParticlesCount].ColorB;
						birthEmitterContext.Color.A = particle[layer.ParticlesCount].ColorA;
						birthEmitterContext.Size.X = particle[layer.ParticlesCount].SizeX;
						birthEmitterContext.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
						birthEmitterContext.EmitCount = 0f;
						birthEmitterContext.LifeTime = particle[layer.ParticlesCount].LifeTime;
						// float.MinValue as elapsed time keeps the child emitter below zero, so it
						// emits by rate only if the EmitProbability roll passed; its initial
						// burst still fires.
						birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0f : float.MinValue;

						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}

				// Emission.
				emissionRate = emitter.EmissionRate;
				if (emissionRate > 0f) {
					for (int i = 0; i < layer.EmittersCount; i++) {
						ref EmitterContext emitterContext = ref emitterContexts[i];
						float elapsedTime = emitterContext.ElapsedTime += frameTimeInSeconds;
						// The emit window is a fraction of the context's own LifeTime.
						float startEmitTime = emitter.StartEmitTimePercent * emitterContext.LifeTime;
						float endEmitTime = emitter.EndEmitTimePercent * emitterContext.LifeTime;

						if (emitter.Duration == -1f || elapsedTime <= emitter.Duration) {
							if (emitterContext.ElapsedTime >= startEmitTime && emitterContext.ElapsedTime < endEmitTime) {
								float emitCount = emitterContext.EmitCount + frameTimeInSeconds;
								while (emitCount >= emissionRate && layer.ParticlesCount < (long)particleLimit) {
									emitCount -= emissionRate;
									InitParticle(random, emitter, ref emitterContext, origin, transform, particle + layer.ParticlesCount, emitCount * invFrameTimeInSeconds);
									NextKeyFrame(random, emitter, particle + layer.ParticlesCount);
									// The new particle is aged by its leftover time. If that
									// already carries it past its first target, ParticlesCount is
									// not incremented, so the next spawn overwrites the slot and
									// no birth context is added.
									if (ProcessLifeTime(particle + layer.ParticlesCount, emitter.KeyFrames, emitCount)) {
										// Init birth layer emitter context.
										ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();
										// Recorded before the step, so the child sees the move
										// from the spawn point to the stepped position.
										birthEmitterContext.PrevPosition = particle[layer.ParticlesCount].RenderPosition;
										StepParticle(emitter, particle + layer.ParticlesCount, emitCount);
										birthEmitterContext.Position = particle[layer.ParticlesCount].RenderPosition;
										birthEmitterContext.Direction = particle[layer.ParticlesCount].Direction;
										birthEmitterContext.Color.R = particle[layer.ParticlesCount].ColorR;
										birthEmitterContext.Color.G = particle[layer.ParticlesCount].ColorG;
										birthEmitterContext.Color.B = particle[layer.ParticlesCount].ColorB;
										birthEmitterContext.Color.A = particle[layer.ParticlesCount].ColorA;
										birthEmitterContext.Size.X = particle[layer.ParticlesCount].SizeX;
										birthEmitterContext.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
										// Starting at emitCount minus one frame means that adding
										// one frame time brings the child's accumulator back to
										// emitCount, which is this particle's age.
										birthEmitterContext.EmitCount = emitCount - frameTimeInSeconds;
										birthEmitterContext.LifeTime = particle[layer.ParticlesCount].LifeTime;
										birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0f : float.MinValue;

										layer.ParticlesCount++;
									}
								}
								// Reached when the particle limit stopped the loop. The backlog is
								// cut to less than one interval so it does not burst out later:
								// rate 0.1 and 0.35 left give 0.05.
								if (emitCount >= emissionRate) {
									emitCount %= emissionRate;
								}
								emitterContext.EmitCount = emitCount;
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Compares elapsed time with the absolute start time of the key frame at KeyFrameIndex,
		/// which after NextKeyFrame is the target. Example: life 2 and a target start of 0.5 return
		/// true until elapsed time reaches 1.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds) {
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Explicit Euler step using per-second deltas. Acceleration is the sum of radial (along
		/// the offset from the emit point), tangential (perpendicular to it), gravity, a magnetic
		/// pull proportional to the distance from MagneticPoint, and air resistance against the
		/// velocity. Velocity is updated before position.
		/// </summary>
		protected unsafe void StepParticle(Emitter description, Particle13877320* particle, float timeInSeconds) {
			// Step color.
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			// Step size.
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;

			// Step frame.
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			// Step position.
			Vector2D temp = Vector2D.Zero;

			// Radial and tangential acceleration apply only when the particle is away from its
			// emit point; at the point itself they stay zero.
			if (particle->Position.X != 0f || particle->Position.Y != 0f) {
				Vector2D.Normalize(in particle->Position, out temp);
				Vector2D pt2 = new Vector2D(temp.Y, -temp.X);
				temp.X *= particle->RadialAccel;
				temp.Y *= particle->RadialAccel;
				pt2.X *= particle->TangentialAccel;
				pt2.Y *= particle->TangentialAccel;
				temp.X = temp.X + pt2.X;
				temp.Y = temp.Y + pt2.Y;
			}

			temp.X += description.Gravity.X;
			temp.Y += description.Gravity.Y;

			Vector2D A, B;

			A.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
			A.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;
			Vector2D.Add(in temp, in A, out temp);

			B.X = -particle->Direction.X * description.AirResistance;
			B.Y = -particle->Direction.Y * description.AirResistance;
			Vector2D.Add(in temp, in B, out temp);

			particle->Direction.X += temp.X * timeInSeconds;
			particle->Direction.Y += temp.Y * timeInSeconds;

			// Time is truncated to whole milliseconds and used as the exponent, so Viscosity acts
			// as a per-millisecond damping factor. For example, 0.99 at 16.7 ms uses exponent 16.
			float viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
			particle->Direction.X *= viscosity;
			particle->Direction.Y *= viscosity;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			// Wind moves the position but is not added to the velocity, so air resistance and
			// viscosity do not act on it.
			particle->Position.X += description.Wind.X * timeInSeconds;
			particle->Position.Y += description.Wind.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			
			// blend grows with the particle's age relative to its life. Only RenderPosition is
			// pulled toward BlendPosition; Position is left alone, so neither the blend nor the
			// turbulence below builds up across frames.
			float blend = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, blend, out particle->RenderPosition);
			
			Vector2D uv;

			// Turbulence map.
			uv.X = (particle->RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
			uv.Y = (particle->RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;

			if (uv.X >= 0f && uv.Y >= 0f && uv.X < 1f && uv.Y < 1f) {
				// Ramps the turbulence in from 0 to 1 over TurbulenceFadeInTime seconds of the
				// particle's age.
				float fadeInMultiplier = particle->ElapsedTime / description.TurbulenceFadeInTime;
				if (fadeInMultiplier > 1f) {
					fadeInMultiplier = 1f;
				}

				// The map is one byte per texel, stored row by row.
				byte* ptr = (byte*)(void*)(IntPtr)description.TurbulenceMapImage;
				int offset = (int)(uv.X * description.TurbulenceMapImageSize.Width) +
					(int)(uv.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width;
				float r = ptr[offset];
				float g = ptr[(int)(uv.Y * description.TurbulenceMapImageSize.Width) +
					(int)(uv.X * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];

				// Convert to normalized ([0; 1]) floating point unsigned.
				r *= 0.003921569f; // 1f / 255
				g *= 0.003921569f;

				// Convert to floating point signed.
				uv.X = r * 2f - 1f;
				uv.Y = g * 2f - 1f;
				Vector2D.Multiply(in uv, description.TurbulenceAffectPosition * fadeInMultiplier, out uv);
				Vector2D.Add(in particle->RenderPosition, in uv, out particle->RenderPosition);

				// Color based noise affect size.
				float distanceMultiplier = description.TurbulenceAffectSize * fadeInMultiplier;
				
				// The same red sample changes the drawn size. RenderSizeX is recomputed from SizeX
				// each step, so this offset does not add up over frames; the clamp keeps the drawn
				// size from going negative.
				r = r * 2f - 1f;
				r *= distanceMultiplier;
				particle->RenderSizeX += r;

				if (particle->RenderSizeX < 0f) {
					particle->RenderSizeX = 0f;
				}
			}
		}

		/// <summary>
		/// Sets per-second deltas so that each flagged channel reaches the next key frame's value
		/// (plus variance) just as elapsed time hits that frame's start. The flags come from the
		/// key frame being left, and unflagged channels hold still. Returns false only when there
		/// is no next frame and the key frames do not loop.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle13877320* particle) {
			// On the last key frame, looping resets to frame 0 and restarts elapsed time, so the
			// lifetime repeats. A particle with no lifetime ends even with Loopback.
			if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1) {
				if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0f) {
					return false;
				}
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0f;
			}

			ref KeyFrame2 currentKeyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
			ParticlesFlags flags = currentKeyFrame.UpdateFlags;
			particle->KeyFrameIndex++;

			float rand;
			ref KeyFrame2 nextKeyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
			// Example: life 2, next start 0.5 and elapsed time 0.2 give 1 / (1 - 0.2) = 1.25, so a
			// color going from 0 to 1 changes by 1.25 per second and arrives at t = 1.
			float invTimeOffset = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			if ((flags & ParticlesFlags.ColorR) != 0) {
				rand = 1f - random.NextFloat() * 2f;
				// The target is multiplied by the particle's stored mask, while the variance is
				// added unmasked, matching InitParticle.
				float target = nextKeyFrame.Color.R * particle->ColorMaskR;
				particle->DeltaColorR = ((target + nextKeyFrame.ColorVariance.R * rand) - particle->ColorR) * invTimeOffset;
			} else {
				particle->DeltaColorR = 0f;
			}

			if ((flags & ParticlesFlags.ColorG) != 0) {
				rand = 1f - random.NextFloat() * 2f;
				float target = nextKeyFrame.Color.G * particle->ColorMaskG;
				particle->DeltaColorG = ((target + nextKeyFrame.ColorVariance.G * rand) - particle->ColorG) * invTimeOffset;
			} else {
				particle->DeltaColorG = 0f;
			}

			if ((flags & ParticlesFlags.ColorB) != 0) {
				rand = 1f - random.NextFloat() * 2f;
				float target = nextKeyFrame.Color.B * particle->ColorMaskB;
				particle->DeltaColorB = ((target + nextKeyFrame.ColorVariance.B * rand) - particle->ColorB) * invTimeOffset;
			} else {
				particle->DeltaColorB = 0f;
			}

			if ((flags & ParticlesFlags.ColorA) != 0) {
				rand = 1f - random.NextFloat() * 2f;
				float target = nextKeyFrame.Color.A * particle->ColorMaskA;
				particle->DeltaColorA = ((target + nextKeyFrame.ColorVariance.A * rand) - particle->ColorA) * invTimeOffset;
			} else {
				particle->DeltaColorA = 0f;
			}

			if ((flags & ParticlesFlags.SizeX) != 0) {
				rand = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * rand - particle->SizeX) * invTimeOffset;
			} else {
				particle->DeltaSizeX = 0f;
			}

			// Drawn before the branch because both branches use it. With the Frame flag, frame
			// speed is set to reach the target frame; without it, a fresh speed comes from the
			// emitter.
			rand = 1f - random.NextFloat() * 2f;
			if ((flags & ParticlesFlags.Frame) != 0) {
				particle->FrameSpeed = ((nextKeyFrame.Frame + nextKeyFrame.FrameVariance * rand) - particle->Frame) * invTimeOffset;
			} else {
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
			}

			return true;
		}
	}
}
