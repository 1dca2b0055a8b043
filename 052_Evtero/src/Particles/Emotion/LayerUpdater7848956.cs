/*
 * Advances one layer's particles each frame and spawns new ones, animating colour, size, rotation
 * and sprite frame along the emitter's keyframes. Update steps each live particle through
 * StepParticle. When a segment ends, it asks NextKeyFrame for the next one or removes the particle
 * by swapping the last live particle into its slot. Spawning then drains burst counts and an
 * EmissionRate time accumulator per emitter context, bounded by the smaller of ParticleLimit and
 * Capacity. InitParticle and NextKeyFrame always run as a pair on a new particle, and the second
 * sets the per-second rates that StepParticle applies.
 */
using System.Numerics;
using Evtero.Components;
using Evtero.Utils;
using static Evtero.Utils.MathHelper;

namespace Evtero.Particles.Emotion {
    unsafe public class LayerUpdater7848956 : LayerUpdater {
        /// <summary>
        /// Stride of one particle in layer.ParticlesData, which Update reinterprets as an array of
        /// this struct.
        /// </summary>
        public override int ParticleSize => sizeof(Particle7848008); 
        
        /// <summary>
        /// Draws a particle's starting state from the emitter's values and variances and from
        /// keyframe 0. Position is the jittered emitter position minus origin, passed through the
        /// matrix without translation, so it stays relative to origin.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref Vector2D position, ref Vector2D origin, ref Matrix2D transform, Particle7848008 *particle) {
            particle->KeyFrameIndex = 0;

			particle->EmitPosition.X = position.X;
			particle->EmitPosition.Y = position.Y;

            var description = layer.Emitter;

			// (r * 2 - 1) gives a signed factor: with PositionVariance.X 8 and a draw of 0.25, the
			// offset is -4.
			var xPosition = description.PositionVariance.X * (random.NextFloat() * 2 - 1) + description.EmitterPosition.X - origin.X;
            var yPosition = description.PositionVariance.Y * (random.NextFloat() * 2 - 1) + description.EmitterPosition.Y - origin.Y;

            particle->Position.X = transform.A * xPosition + transform.B * yPosition;
            particle->Position.Y = transform.C * xPosition + transform.D * yPosition;

            // From here on, yPosition is reused as scratch for a fresh signed draw, 1 - 2r, for
            // each property.
            yPosition = 1f - random.NextFloat() * 2f;
            CosSin(ToRadians(description.Angle + description.AngleVariance * yPosition), out var cos, out var sin);

            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            yPosition = 1f - random.NextFloat() * 2f;
            var speed = description.Speed + description.SpeedVariance * yPosition;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            yPosition = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = description.RadialAccel + description.RadialAccelVariance * yPosition;

            yPosition = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = description.TangentialAccel + description.TangentialAccelVariance * yPosition;

            // Lifetime variance is only added, because the draw is not centred.
            particle->LifeTime = description.KeyFrames[0].LifeTime + description.KeyFrames[0].LifeTimeVariance * random.NextFloat();

            yPosition = 1f - random.NextFloat() * 2f;
            particle->ColorR = description.KeyFrames[0].Color.R + description.KeyFrames[0].ColorVariance.R * yPosition;

            yPosition = 1f - random.NextFloat() * 2f;
            particle->ColorG = description.KeyFrames[0].Color.G + description.KeyFrames[0].ColorVariance.G * yPosition;

            yPosition = 1f - random.NextFloat() * 2f;
            particle->ColorB = description.KeyFrames[0].Color.B + description.KeyFrames[0].ColorVariance.B * yPosition;

            yPosition = 1f - random.NextFloat() * 2f;
            particle->ColorA = description.KeyFrames[0].Color.A + description.KeyFrames[0].ColorVariance.A * yPosition;

            yPosition = 1f - random.NextFloat() * 2f;
            particle->SizeX = description.KeyFrames[0].Size.X + description.KeyFrames[0].SizeVariance.X * yPosition;

            yPosition = 1f - random.NextFloat() * 2f;
            particle->SizeY = description.KeyFrames[0].Size.Y + description.KeyFrames[0].SizeVariance.Y * yPosition;

            yPosition = 1f - random.NextFloat() * 2f;
            // Starting rotation, which StepParticle advances at DeltaRotate once NextKeyFrame has
            // set that rate.
            particle->Rotate = description.KeyFrames[0].Rotate + description.KeyFrames[0].RotateVariance * yPosition;

            yPosition = 1f - random.NextFloat() * 2f;
            particle->Frame = description.KeyFrames[0].Frame + description.KeyFrames[0].FrameVariance * yPosition;

            yPosition = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = description.FrameSpeed + description.FrameSpeedVariance * yPosition;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, Vector2D origin, Matrix2D transform, float frameTime) {
			// Milliseconds to seconds, the unit of all lifetimes, rates and durations used below.
			var delta = frameTime * 0.001f;

			fixed (byte *data = layer.ParticlesData) {
				var particles = (Particle7848008 *)data;
				var description = layer.Emitter;

				// Expired particles get one chance to start another keyframe segment. If none is
				// left, the last live particle is copied over them and step is decremented so the
				// copied one is stepped next. Any negative overshoot is discarded when
				// NextKeyFrame redraws LifeTime.
				for (var step = 0; step < layer.ParticlesCount; step++) {
					if (StepParticle(description, &particles[step], delta)) {
						continue;
					}

					if (NextKeyFrame(random, layer, &particles[step])) {
						continue;
					}

					layer.ParticlesCount--;
					particles[step] = particles[layer.ParticlesCount];
					step--;
				}

				var emittersContext = layer.EmitterContexts;

				// The smaller of ParticleLimit and Capacity bounds every write at
				// particles[ParticlesCount] below.
				var limit = (uint)(description.ParticleLimit);

				if (limit > layer.Capacity) {
					limit = layer.Capacity;
				}

				for (var emitter = 0; emitter < layer.EmittersCount; emitter++) {
					// Pending burst particles are emitted until the limit is reached, and the rest
					// stay counted for later frames.
					while (emittersContext[emitter].EmitParticleCount > 0 && layer.ParticlesCount < limit) {
						InitParticle(random, layer, ref emittersContext[emitter].Position, ref origin, ref transform, &particles[layer.ParticlesCount]);
						NextKeyFrame(random, layer, &particles[layer.ParticlesCount]);
						layer.ParticlesCount++;
						emittersContext[emitter].EmitParticleCount--;
					}
				}

				var emissionRate = description.EmissionRate;

				if (emissionRate > 0) {
					for (var emitter = 0; emitter < layer.EmittersCount; emitter++) {
						var elapsedTime = emittersContext[emitter].ElapsedTime += delta;
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0) continue;
						if (description.Duration == -1 || elapsedTime <= description.Duration) {
							var emitCount = emittersContext[emitter].EmitCount + delta;

							// EmitCount stores seconds owed, and each EmissionRate's worth pays
							// for one particle. With rate 0.1 and 0.25 s owed, two particles
							// spawn, stepped by 0.15 and 0.05 s so they appear where they would
							// have been. A particle dying in that catch-up is not counted, and its
							// slot is reused.
							while (emitCount >= emissionRate && layer.ParticlesCount < limit) {
								emitCount -= emissionRate;

								InitParticle(random, layer, ref emittersContext[emitter].Position, ref origin, ref transform, &particles[layer.ParticlesCount]);
								NextKeyFrame(random, layer, &particles[layer.ParticlesCount]);

								if (StepParticle(description, &particles[layer.ParticlesCount], emitCount)) {
									layer.ParticlesCount++;
								}
							}

							// Only true when the limit cut the loop short. The modulo trims the
							// backlog below one interval so it does not flood out later.
							if (emitCount >= emissionRate) {
								emitCount %= emissionRate;
							}

							emittersContext[emitter].EmitCount = emitCount;
						}
					}
				}
			}
		}

		/// <summary>
		/// One explicit Euler step: LifeTime counts down, forces change Direction, viscosity scales
		/// it, and Direction moves Position. Keyframe-driven values then advance by their rates.
		/// Returns false, moving nothing, once LifeTime drops below zero.
		/// </summary>
		protected unsafe bool StepParticle(Emitter description, Particle7848008 *particle, float timeInSeconds) {
			particle->LifeTime -= timeInSeconds;

			if (particle->LifeTime < 0f) {
				return false;
			}

			var acceleration = Vector2D.Zero;

			// Radial and tangential accelerations need a direction from origin, which does not
			// exist at exactly (0, 0).
			if (particle->Position.X != 0f || particle->Position.Y != 0f) {
				Vector2D.Normalize(in particle->Position, out var radial);
				var tangential = new Vector2D(radial.Y, -radial.X);

				radial.X *= particle->RadialAccel;
				radial.Y *= particle->RadialAccel;
				tangential.X *= particle->TangentialAccel;
				tangential.Y *= particle->TangentialAccel;

				acceleration.X = radial.X + tangential.X;
				acceleration.Y = radial.Y + tangential.Y;
			}

			acceleration.X += description.Gravity.X;
			acceleration.Y += description.Gravity.Y;

			// The pull toward MagneticPoint grows linearly with distance.
			var magneticX = description.MagneticPoint.X - particle->Position.X;
			var magneticY = description.MagneticPoint.Y - particle->Position.Y;

			if (magneticX != 0f || magneticY != 0f) {
				acceleration.X += magneticX * description.MagneticForce;
				acceleration.Y += magneticY * description.MagneticForce;
			}

			particle->Direction.X += acceleration.X * timeInSeconds;
			particle->Direction.Y += acceleration.Y * timeInSeconds;

			// The damping exponent is the whole milliseconds of the step: 33.3 ms passes 33, and a
			// step under 1 ms passes 0.
			var power = Power(description.Viscosity, (int)(timeInSeconds * 1000));

			particle->Direction.X *= power;
			particle->Direction.Y *= power;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->SizeY += particle->DeltaSizeY * timeInSeconds;
			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			return true;
		}

		/// <summary>
		/// Begins the segment from KeyFrames[KeyFrameIndex] to the next keyframe. It draws the
		/// segment's lifetime and converts each flagged property's gap to the next keyframe's value
		/// into a per-second rate. Returns false, so Update removes the particle, when the last
		/// keyframe is reached without a usable loop.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle7848008 *particle) {
			if (particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1) {
				// Looping needs Loopback and at least two keyframes. The index wraps to 0, so the
				// next target is keyframe 1, reached from the particle's current values.
				if (!layer.Emitter.Loopback || layer.Emitter.KeyFrames.Length < 2) {
					return false;
				}

				particle->KeyFrameIndex = 0;
			}

			ParticlesFlags updateFlags;
			float value;

			fixed (KeyFrame *currentKeyFrame = &layer.Emitter.KeyFrames[particle->KeyFrameIndex]) {
				// Flags come from the keyframe being left, not the target. An unflagged property
				// gets rate 0 and keeps its value for the segment.
				updateFlags = currentKeyFrame->UpdateFlags;
				particle->LifeTime = currentKeyFrame->LifeTime + currentKeyFrame->LifeTimeVariance * random.NextFloat();
			}

			// Rates are change times 1/lifetime: SizeX from 32 to 16 over 2 s gives value 0.5 and
			// DeltaSizeX -8.
			value = 1 / particle->LifeTime;

			particle->KeyFrameIndex++;

			fixed (KeyFrame *nextKeyFrame = &layer.Emitter.KeyFrames[particle->KeyFrameIndex]) {
				if ((updateFlags & ParticlesFlags.ColorR) != 0) {
					var delta = 1f - random.NextFloat() * 2f;
					var color = nextKeyFrame->Color.R;
					particle->DeltaColorR = (color + nextKeyFrame->ColorVariance.R * delta - particle->ColorR) * value;
				} else {
					particle->DeltaColorR = 0;
                }

                if ((updateFlags & ParticlesFlags.ColorG) != 0)
                {
                    var delta = 1f - random.NextFloat() * 2f;
                    var color = nextKeyFrame->Color.G;
                    particle->DeltaColorG = (color + nextKeyFrame->ColorVariance.G * delta - particle->ColorG) * value;
                }
                else
                {
                    particle->DeltaColorG = 0;
                }

				if ((updateFlags & ParticlesFlags.ColorB) != 0) {
					var delta = 1f - random.NextFloat() * 2f;
					var color = nextKeyFrame->Color.B;
					particle->DeltaColorB = (color + nextKeyFrame->ColorVariance.B * delta - particle->ColorB) * value;
				} else {
					particle->DeltaColorB = 0;
                }

                if ((updateFlags & ParticlesFlags.ColorA) != 0)
                {
                    var delta = 1f - random.NextFloat() * 2f;
                    var color = nextKeyFrame->Color.A;
                    particle->DeltaColorA = (color + nextKeyFrame->ColorVariance.A * delta - particle->ColorA) * value;
                }
                else
                {
                    particle->DeltaColorA = 0;
                }

				if ((updateFlags & ParticlesFlags.SizeX) != 0) {
					var delta = 1f - (float)random.NextDouble() * 2f;
					particle->DeltaSizeX = (nextKeyFrame->Size.X + nextKeyFrame->SizeVariance.X * delta - particle->SizeX) * value;
				} else {
					particle->DeltaSizeX = 0;
                }

                if ((updateFlags & ParticlesFlags.SizeY) != 0)
                {
                    var delta = 1f - (float)random.NextDouble() * 2f;
                    particle->DeltaSizeY = (nextKeyFrame->Size.Y + nextKeyFrame->SizeVariance.Y * delta - particle->SizeY) * value;
                }
                else
                {
                    particle->DeltaSizeY = 0;
                }

				// Rotation follows the same rule as colour and size: the gap to the next
				// keyframe's Rotate plus variance, spread over the lifetime.
				if ((updateFlags & ParticlesFlags.Rotate) != 0) {
					var delta = 1f - random.NextFloat() * 2f;
					particle->DeltaRotate = (nextKeyFrame->Rotate + nextKeyFrame->RotateVariance * delta - particle->Rotate) * value;
				} else {
					particle->DeltaRotate = 0;
				}

				// A flagged Frame sets FrameSpeed to the rate that lands on the next keyframe's
				// frame. Otherwise FrameSpeed returns to the emitter's base value, without
				// InitParticle's variance.
				if ((updateFlags & ParticlesFlags.Frame) != 0) {
					var delta = 1f - random.NextFloat() * 2f;
					particle->FrameSpeed = (nextKeyFrame->Frame + nextKeyFrame->FrameVariance * delta - particle->Frame) * value;
				} else {
					particle->FrameSpeed = layer.Emitter.FrameSpeed;
				}
			}

			return true;
		}
    }
}
