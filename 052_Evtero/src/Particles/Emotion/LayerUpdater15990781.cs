/*
 * Advances one layer of particles per frame and spawns new ones, reading and writing the layer's
 * raw ParticlesData bytes as an array of Particle15974472 records. Update first steps every live
 * particle with StepParticle. When a particle's current keyframe segment runs out, NextKeyFrame
 * starts the next segment; if there is none, the particle is removed by copying the last record
 * into its slot. New particles come from per-emitter bursts and from a time-based rate, each built
 * by InitParticle followed by NextKeyFrame. Each particle's world position is mirrored into the
 * birth layer's emitter at the same index, which is added or removed together with the particle.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public unsafe class LayerUpdater15990781 : LayerUpdater
	{
		/// <summary>
		/// Byte size of one particle record; Update treats layer.ParticlesData as a packed array of
		/// records of this size.
		/// </summary>
		public override int ParticleSize{
			get { return sizeof(Particle15974472); }
		}

		/// <summary>
		/// Builds a new particle from keyframe 0 of the layer's emitter. Most properties are base +
		/// variance * r with r = 1 - 2 * NextFloat, which spreads them on both sides of the base;
		/// lifetime instead adds variance * NextFloat, so it can only lengthen. Position is stored
		/// relative to EmitPosition.
		/// </summary>
		protected void InitParticle (XorshiftRandom random, Layer layer, ref Vector2D position, ref Vector2D origin, ref Matrix2D transform, Particle15974472* particle) {
			particle->KeyFrameIndex = 0;
			particle->EmitPosition.X = position.X;
			particle->EmitPosition.Y = position.Y;

			Emitter emitter = layer.Emitter;
			float r1 = random.NextFloat ();
			// The offset lies within ±PositionVariance around EmitterPosition, minus origin, and
			// then passes through the 2x2 transform (A B / C D). The same draws r1 and r2 are
			// reused below to pick the color-mask pixel.
			float x1 = emitter.PositionVariance.X * (r1 * 2 - 1) + emitter.EmitterPosition.X - origin.X;
			float r2 = random.NextFloat ();
			float y1 = emitter.PositionVariance.Y * (r2 * 2 - 1) + emitter.EmitterPosition.Y - origin.Y;
			particle->Position.X = transform.A * x1 + transform.B * y1;
			particle->Position.Y = transform.C * x1 + transform.D * y1;

			float r = 1 - random.NextFloat () * 2;
			float sin, cos;
			// The angle in degrees, ± AngleVariance, becomes a unit vector that goes through the
			// same transform as the position. It is then scaled by the sampled speed, so Direction
			// holds a velocity.
			MathHelper.CosSin (MathHelper.ToRadians (emitter.Angle + emitter.AngleVariance * r), out sin, out cos);
			particle->Direction.X = transform.A * sin + transform.B * cos;
			particle->Direction.Y = transform.C * sin + transform.D * cos;

			r = 1 - random.NextFloat () * 2;
			float speed = emitter.Speed + emitter.SpeedVariance * r;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			r = 1 - random.NextFloat () * 2;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * r;

			r = 1 - random.NextFloat () * 2;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * r;

			// In Update, NextKeyFrame runs right after this and recomputes LifeTime and
			// FrameSpeed. This value only survives when the emitter has a single keyframe, because
			// then NextKeyFrame returns early.
			particle->LifeTime = emitter.KeyFrames [0].LifeTime +
					emitter.KeyFrames [0].LifeTimeVariance * random.NextFloat ();

			// For example, r1 = 0.5 with ColorMaskWidth 64 gives x = (int)(0.5 * 63) = 31. Scaling
			// by width - 1 keeps x inside the row, and spawn offset and mask pixel move together.
			int x = (int)(r1 * (layer.ColorMaskWidth - 1));
			int y = (int)(r2 * (layer.ColorMaskHeight - 1));
			uint *ptr = (uint *)(void *) layer.ColorMask;
			// Row-major pixel index: skip y whole rows of ColorMaskWidth pixels, then x pixels.
			ptr += x + y * layer.ColorMaskWidth;
			var colorMask = new ColorF (new Color (*ptr));

			r = 1 - random.NextFloat () * 2;
			// The mask channel is kept so NextKeyFrame can scale later target colors by the same
			// factor.
			particle->ColorMaskR = colorMask.R;
			particle->ColorR = emitter.KeyFrames [0].Color.R * colorMask.R + emitter.KeyFrames [0].ColorVariance.R * r;

			r = 1 - random.NextFloat () * 2;
			particle->ColorMaskG = colorMask.G;
			particle->ColorG = emitter.KeyFrames [0].Color.G * colorMask.G + emitter.KeyFrames [0].ColorVariance.G * r;

			r = 1 - random.NextFloat () * 2;
			particle->ColorMaskB = colorMask.B;
			particle->ColorB = emitter.KeyFrames [0].Color.B * colorMask.B + emitter.KeyFrames [0].ColorVariance.B * r;

			r = 1 - random.NextFloat () * 2;
			particle->ColorMaskA = colorMask.A;
			particle->ColorA = emitter.KeyFrames [0].Color.A * colorMask.A + emitter.KeyFrames [0].ColorVariance.A * r;

			r = 1 - random.NextFloat () * 2;
			particle->SizeX = emitter.KeyFrames [0].Size.X + emitter.KeyFrames [0].SizeVariance.X * r;

			r = 1 - random.NextFloat () * 2;
			particle->SizeY = emitter.KeyFrames [0].Size.Y + emitter.KeyFrames [0].SizeVariance.Y * r;

			r = 1 - random.NextFloat () * 2;
			particle->Frame = emitter.KeyFrames [0].Frame + emitter.KeyFrames [0].FrameVariance * r;

			r = 1 - random.NextFloat () * 2;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r;
		}

		/// <summary>
		/// frameTime is in milliseconds. Existing particles are stepped before any new ones are
		/// spawned, so burst particles are not moved this frame, and rate particles are stepped
		/// only by their leftover time.
		/// </summary>
		public override void Update (Layer layer, XorshiftRandom random, Vector2D origin, Matrix2D transform, float frameTime) {

			float elapsed = frameTime * 0.001f;//millisec to sec
			// The pointer is valid only while the array is pinned, so all particle access stays
			// inside this block.
			fixed(byte* pb = layer.ParticlesData){
				Particle15974472 *particles = (Particle15974472 *) pb;
				Layer birthLayer = layer.BirthLayer;

				// first update all particles
				Emitter description = layer.Emitter;
				for (int i = 0; i < layer.ParticlesCount; ++i) {
					// A false result means the current segment's lifetime is used up, not that the
					// particle is gone. It is removed only when NextKeyFrame finds no further
					// segment.
					if (StepParticle (description, &particles [i], elapsed)) {
					}
					else {
                                            if (NextKeyFrame(random, layer, &particles[i]))
                                            {

                                            }
                                            else
                                            {
                                                // The birth-layer emitter at index i belongs to this
                                                // particle, so it is removed before the slot is
                                                // overwritten.
                                                birthLayer.RemoveEmitter(i);

                                                // if particle is dead, than move last valid to the dead place
                                                --layer.ParticlesCount;
                                                // Swap-remove keeps the array dense without
                                                // shifting. Example: with 5 particles, removing
                                                // index 1 copies particle 4 into slot 1 and sets the
                                                // count to 4.
                                                particles[i] = particles[layer.ParticlesCount];

                                                // after this move currentIndex should be reexamined, so decrease it
                                                --i;
                                                continue;
                                            }
					}
					// Places the birth-layer emitter at index i at this particle's world position,
					// its EmitPosition plus its relative Position.
					birthLayer.EmitterContexts [i].Position = particles[i].EmitPosition + particles[i].Position;
				}

				EmitterContext[] context = layer.EmitterContexts;

				// then generate new particles
				uint count = (uint)description.ParticleLimit;
				// Spawned particles are written at index ParticlesCount, so the cap is
				// ParticleLimit but never more than Capacity.
				if (count > layer.Capacity) count = layer.Capacity;

				for (int k = 0; k < layer.EmittersCount; k++) {
					// EmitParticleCount is a pending burst. It is spent one particle per loop
					// until it is used up or the cap is hit, and any remainder stays in the
					// context for a later frame.
					while (context [k].EmitParticleCount > 0 && layer.ParticlesCount < (uint)count) {
						InitParticle (random, layer, ref context [k].Position, ref origin, ref transform, &particles [layer.ParticlesCount]);
						NextKeyFrame (random, layer, &particles [layer.ParticlesCount]);
						birthLayer.AddEmitter (particles [layer.ParticlesCount].EmitPosition + particles [layer.ParticlesCount].Position);
						++layer.ParticlesCount;
						--context [k].EmitParticleCount;
					}
				}

				// update emission rate for the next frame
				float emissionFreq = description.EmissionRate;
				if (emissionFreq > 0) {
					for (int k = 0; k < layer.EmittersCount; k++) {
						// The accumulated time is written back to the context. A Duration of -1
						// means no time limit; otherwise emission stops once ElapsedTime passes
						// Duration.
						float elapsedTime = context [k].ElapsedTime += elapsed;
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0) continue;
						if ((description.Duration == -1.0f || elapsedTime <= description.Duration)) {
							// EmitCount carries leftover seconds, and one particle is released per
							// EmissionRate seconds. Example with exact arithmetic: EmitCount 0.01
							// plus elapsed 0.05 gives 0.06 at a rate of 0.02, which releases three
							// particles pre-stepped by 0.04, 0.02 and 0 seconds.
							float emitCount = context [k].EmitCount + elapsed;
							while (emitCount >= emissionFreq && layer.ParticlesCount < (uint)count) {
								emitCount -= emissionFreq;
								InitParticle (random, layer, ref context [k].Position, ref origin, ref transform, &particles [layer.ParticlesCount]);
								NextKeyFrame (random, layer, &particles [layer.ParticlesCount]);

								// new emitter will be added only when particle is alive
								if (StepParticle (description, &particles [layer.ParticlesCount], emitCount)) {
									birthLayer.AddEmitter (particles [layer.ParticlesCount].EmitPosition + particles [layer.ParticlesCount].Position);
									// The slot is kept only here. A particle that dies within its
									// leftover time leaves the count unchanged, so the next spawn
									// overwrites that slot.
									++layer.ParticlesCount;
								}
							}
							// If the cap stopped the loop early, the whole periods are dropped and
							// only the fraction is kept, so a full layer builds no backlog.
							if (emitCount >= emissionFreq) emitCount %= emissionFreq;
							context [k].EmitCount = emitCount;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns false, without moving the particle, once the segment lifetime goes negative.
		/// Otherwise it adds acceleration to the velocity, applies damping, moves the position,
		/// bounces it off the emitter box, and advances color, size and frame by their per-second
		/// deltas.
		/// </summary>
		protected bool StepParticle(Emitter description, Particle15974472* particle, float timeInSeconds) {
			particle->LifeTime -= timeInSeconds;
			if (particle->LifeTime < 0) return false;

			// direction.
			Vector2D acceleration = Vector2D.Zero;
			// Position is relative to the emit point, so the radial direction points away from it
			// and is undefined at it. The tangent (y, -x) is the radial unit vector turned a
			// quarter turn.
			if (particle->Position.X != 0 || particle->Position.Y != 0) {
				Vector2D radial;
				Vector2D.Normalize (in particle->Position, out radial);
				Vector2D tangential = new Vector2D (radial.Y, -radial.X);
				radial.X *= particle->RadialAccel;
				radial.Y *= particle->RadialAccel;
				tangential.X *= particle->TangentialAccel;
				tangential.Y *= particle->TangentialAccel;
				acceleration.X = radial.X + tangential.X;
				acceleration.Y = radial.Y + tangential.Y;
			}
			acceleration.X += description.Gravity.X;
			acceleration.Y += description.Gravity.Y;

			// Magnetic force
			float dirXToMagneticPoint = description.MagneticPoint.X - particle->Position.X;
			float dirYToMagneticPoint = description.MagneticPoint.Y - particle->Position.Y;
			if (dirXToMagneticPoint != 0 || dirYToMagneticPoint != 0) {
				// The pull grows linearly with distance from MagneticPoint, measured in the same
				// relative coordinates as Position.
				acceleration.X += dirXToMagneticPoint * description.MagneticForce;
				acceleration.Y += dirYToMagneticPoint * description.MagneticForce;
			}

			// Ataching force
			particle->Direction.X += acceleration.X * timeInSeconds;
			particle->Direction.Y += acceleration.Y * timeInSeconds;

			// Viscosity
			float v = MathHelper.Power (description.Viscosity, (int)(timeInSeconds * 1000));
			particle->Direction.X *= v;
			particle->Direction.Y *= v;

			// position
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// check box
			// left-right
			if (particle->Position.X < description.LeftEdge) {
				// The overshoot is mirrored back inside the box: with LeftEdge 0, X = -3 becomes
				// 3. The whole velocity is scaled by the bounce factor and its X component is
				// reversed.
				particle->Position.X = description.LeftEdge * 2 - particle->Position.X;
				Vector2D.Multiply (in particle->Direction, description.LeftEdgeBounce,
				out particle->Direction);
				particle->Direction.X = - particle->Direction.X;
			}
			if (particle->Position.X > description.RightEdge) {
				particle->Position.X = description.RightEdge * 2 - particle->Position.X;
				Vector2D.Multiply (in particle->Direction, description.RightEdgeBounce,
				out particle->Direction);
				particle->Direction.X = - particle->Direction.X;
			}

			// top-bottom
			if (particle->Position.Y > description.BottomEdge) {
				// BottomEdge is the largest allowed Y and TopEdge the smallest.
				particle->Position.Y = description.BottomEdge * 2 - particle->Position.Y;
				Vector2D.Multiply(in particle->Direction, description.BottomEdgeBounce,
					out particle->Direction);
				particle->Direction.Y = - particle->Direction.Y;
			}
			if (particle->Position.Y < description.TopEdge) {
				particle->Position.Y = description.TopEdge * 2 - particle->Position.Y;
				Vector2D.Multiply(in particle->Direction, description.TopEdgeBounce,
					out particle->Direction);
				particle->Direction.Y = - particle->Direction.Y;
			}

			// Linear interpolation: NextKeyFrame sized these deltas so each value reaches its
			// target as the segment lifetime reaches zero.
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->SizeY += particle->DeltaSizeY * timeInSeconds;
			particle->Frame += timeInSeconds * particle->FrameSpeed;
			return true;
		}

		/// <summary>
		/// Starts the particle's next keyframe segment. It reads the flags and a new lifetime from
		/// the keyframe at KeyFrameIndex, advances the index, and sets per-second deltas that move
		/// each flagged property from its current value to a randomized target on the following
		/// keyframe. A false result tells Update to remove the particle.
		/// </summary>
		protected bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle15974472* particle) {
			// With one keyframe there is no index 1 below, so the particle ends even with Loopback.
			if (particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1) {
				// After looping, the segment from keyframe 0 to 1 starts from the particle's
				// current values, not from keyframe 0's values.
				if (layer.Emitter.Loopback && layer.Emitter.KeyFrames.Length >= 2) {
					particle->KeyFrameIndex = 0;
				} else return false;
			}

			ParticlesFlags updatesFlags;
			float inv;
			fixed(KeyFrame * keyPtr1 = &layer.Emitter.KeyFrames[particle->KeyFrameIndex]){
				KeyFrame *keyFramePtr1 = keyPtr1;

				// The flags of the segment's starting keyframe decide which properties move. A
				// cleared flag sets that delta to zero, so the property holds still.
				updatesFlags = keyFramePtr1->UpdateFlags;
				particle->LifeTime = keyFramePtr1->LifeTime + keyFramePtr1->LifeTimeVariance * (float) random.NextFloat ();;
			}
			// Turns a total change into a per-second rate. Example: ColorA at 1, a target of 0 and
			// a LifeTime of 2 s give DeltaColorA = (0 - 1) * 0.5 = -0.5.
			inv = 1.0f / particle->LifeTime;
			++particle->KeyFrameIndex;

			fixed(KeyFrame * keyPtr2 = &layer.Emitter.KeyFrames[particle->KeyFrameIndex]) {
				KeyFrame *nextKeyFramePtr2 = keyPtr2;
				float r;

				if ((updatesFlags & ParticlesFlags.ColorR) != 0) {
					r = 1 - (float) random.NextFloat () * 2;
					// The target is scaled by the stored mask channel, as the start color was in
					// InitParticle, then offset by ± ColorVariance.
					float color = nextKeyFramePtr2->Color.R * particle->ColorMaskR;
					particle->DeltaColorR = (color + nextKeyFramePtr2->ColorVariance.R * r - particle->ColorR) * inv;
				} else particle->DeltaColorR = 0;

				if ((updatesFlags & ParticlesFlags.ColorG) != 0) {
					r = 1 - (float) random.NextFloat () * 2;
					float color = nextKeyFramePtr2->Color.G * particle->ColorMaskG;
					particle->DeltaColorG = (color + nextKeyFramePtr2->ColorVariance.G * r - particle->ColorG) * inv;
				} else particle->DeltaColorG = 0;

				if ((updatesFlags & ParticlesFlags.ColorB) != 0) {
					r = 1 - (float) random.NextFloat () * 2;
					float color = nextKeyFramePtr2->Color.B * particle->ColorMaskB;
					particle->DeltaColorB = (color + nextKeyFramePtr2->ColorVariance.B * r - particle->ColorB) * inv;
				} else particle->DeltaColorB = 0;

				if ((updatesFlags & ParticlesFlags.ColorA) != 0) {
					r = 1 - (float) random.NextFloat () * 2;
					float color = nextKeyFramePtr2->Color.A * particle->ColorMaskA;
					particle->DeltaColorA = (color + nextKeyFramePtr2->ColorVariance.A * r - particle->ColorA) * inv;
				} else particle->DeltaColorA = 0;

				if ((updatesFlags & ParticlesFlags.SizeX) != 0) {
					r = 1 - (float) random.NextDouble () * 2;
					particle->DeltaSizeX = (nextKeyFramePtr2->Size.X + nextKeyFramePtr2->SizeVariance.X * r - particle->SizeX) * inv;
				} else particle->DeltaSizeX = 0;

				if ((updatesFlags & ParticlesFlags.SizeY) != 0) {
					r = 1 - (float)random.NextDouble () * 2;
					particle->DeltaSizeY = (nextKeyFramePtr2->Size.Y + nextKeyFramePtr2->SizeVariance.Y * r - particle->SizeY) * inv;
				} else particle->DeltaSizeY = 0;

				if ((updatesFlags & ParticlesFlags.Frame) != 0) {
					r = 1 - random.NextFloat() * 2;
					// With the flag set, FrameSpeed becomes the rate that reaches the target frame
					// within this segment. Otherwise it falls back to the emitter's base
					// FrameSpeed, without variance.
					particle->FrameSpeed = (nextKeyFramePtr2->Frame + nextKeyFramePtr2->FrameVariance * r - particle->Frame) * inv;
				} else particle->FrameSpeed = layer.Emitter.FrameSpeed;
			}
			return true;
		}
	};
}
