/*
 * Advances one layer's particles each frame and spawns new ones, tinting each new particle from a
 * colour mask and bouncing it off four edges. Update first runs every live particle through
 * StepParticle. When a particle's segment time runs out, NextKeyFrame either starts its next
 * keyframe segment or the particle is removed by swapping the last live particle into its slot.
 * New particles then come from each emitter context's pending burst count and from a time
 * accumulator paced by EmissionRate, capped by the smaller of ParticleLimit and Capacity.
 * Particles are raw structs in layer.ParticlesData, and ParticlesCount marks the live prefix.
 */
using System.Numerics;
using Evtero.Components;
using Evtero.Utils;
using static Evtero.Utils.MathHelper;

namespace Evtero.Particles.Emotion {
    unsafe public class LayerUpdater15990780 : LayerUpdater {
        public override int ParticleSize => sizeof(Particle15974472); 
        
        /// <summary>
        /// Builds a particle from the emitter's base values, its variances and keyframe 0. Position
        /// and velocity are offsets from origin passed through the 2x2 matrix, so the radial and
        /// tangential forces in StepParticle turn around origin. Every caller follows this with
        /// NextKeyFrame to set the rates toward keyframe 1.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref Vector2D position, ref Vector2D origin, ref Matrix2D transform, Particle15974472 *particle) {
            particle->KeyFrameIndex = 0;

			particle->EmitPosition.X = position.X;
			particle->EmitPosition.Y = position.Y;

            var description = layer.Emitter;

            // xValue and yValue are kept because the colour mask is later sampled with the same
            // draws, which ties each particle's tint to where it spawned. (xValue * 2 - 1) spreads
            // the draw to both sides: with variance 10 and a draw of 0.75, the offset is +5.
            var xValue = random.NextFloat();
            var xPosition = description.PositionVariance.X * (xValue * 2 - 1) + description.EmitterPosition.X - origin.X;
            var yValue = random.NextFloat();
            var yPosition = description.PositionVariance.Y * (yValue * 2 - 1) + description.EmitterPosition.Y - origin.Y;

            particle->Position.X = transform.A * xPosition + transform.B * yPosition;
            particle->Position.Y = transform.C * xPosition + transform.D * yPosition;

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

            // Lifetime variance only adds to the base, because the unit draw is not centred the
            // way the 1 - 2r draws are.
            particle->LifeTime = description.KeyFrames[0].LifeTime + description.KeyFrames[0].LifeTimeVariance * random.NextFloat();

            // Maps the spawn draws to a pixel of the mask, read as row-major 32-bit values. With a
            // mask 64 pixels wide and xValue 0.5, (int)(0.5 * 63) gives column 31.
            var colorMaskX = (int)(xValue * (layer.ColorMaskWidth - 1));
            var colorMaskY = (int)(yValue * (layer.ColorMaskHeight - 1));
            var colorMask = (uint*)layer.ColorMask + colorMaskX + colorMaskY * layer.ColorMaskWidth;
            var colormask = new ColorF(new Color(*colorMask));

            yPosition = 1f - random.NextFloat() * 2f;
            // Each mask component is stored so that NextKeyFrame can scale every later keyframe
            // target the same way.
            particle->ColorMaskR = colormask.R;
            particle->ColorR = description.KeyFrames[0].Color.R * colormask.R + description.KeyFrames[0].ColorVariance.R * yPosition;

            yPosition = 1f - random.NextFloat() * 2f;
            particle->ColorMaskG = colormask.G;
            particle->ColorG = description.KeyFrames[0].Color.G * colormask.G + description.KeyFrames[0].ColorVariance.G * yPosition;

            yPosition = 1f - random.NextFloat() * 2f;
            particle->ColorMaskB = colormask.B;
            particle->ColorB = description.KeyFrames[0].Color.B * colormask.B + description.KeyFrames[0].ColorVariance.B * yPosition;

            yPosition = 1f - random.NextFloat() * 2f;
            particle->ColorMaskA = colormask.A;
            particle->ColorA = description.KeyFrames[0].Color.A * colormask.A + description.KeyFrames[0].ColorVariance.A * yPosition;

            yPosition = 1f - random.NextFloat() * 2f;
            particle->SizeX = description.KeyFrames[0].Size.X + description.KeyFrames[0].SizeVariance.X * yPosition;

            yPosition = 1f - random.NextFloat() * 2f;
            particle->SizeY = description.KeyFrames[0].Size.Y + description.KeyFrames[0].SizeVariance.Y * yPosition;

            yPosition = 1f - random.NextFloat() * 2f;
            particle->Frame = description.KeyFrames[0].Frame + description.KeyFrames[0].FrameVariance * yPosition;

            yPosition = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = description.FrameSpeed + description.FrameSpeedVariance * yPosition;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, Vector2D origin, Matrix2D transform, float frameTime) {
			// frameTime is in milliseconds, and delta is the same span in seconds, which is the
			// unit of every lifetime, rate and duration below.
			var delta = frameTime * 0.001f;

			fixed (byte *data = layer.ParticlesData) {
				var particles = (Particle15974472 *)data;
				var description = layer.Emitter;

				for (var step = 0; step < layer.ParticlesCount; step++) {
					// StepParticle returns false, without moving the particle, once LifeTime has
					// gone negative. NextKeyFrame then draws a new lifetime, and the leftover
					// overshoot is dropped.
					if (StepParticle(description, &particles[step], delta)) {
						continue;
					}

					if (NextKeyFrame(random, layer, &particles[step])) {
						continue;
					}

					// Swap-with-last removal: the last live particle is copied here, and step is
					// decremented so that particle, not yet stepped this frame, is stepped next.
					// If step was already the last index, the copy lands on itself and the loop
					// ends.
					layer.ParticlesCount--;
					particles[step] = particles[layer.ParticlesCount];
					step--;
				}

				var emittersContext = layer.EmitterContexts;

				var limit = (uint)(description.ParticleLimit);

				if (limit > layer.Capacity) {
					limit = layer.Capacity;
				}

				for (var emitter = 0; emitter < layer.EmittersCount; emitter++) {
					// Burst emission spends the pending EmitParticleCount as far as the limit
					// allows, and any remainder waits in the context for a later frame.
					while (emittersContext[emitter].EmitParticleCount > 0 && layer.ParticlesCount < limit) {
						InitParticle(random, layer, ref emittersContext[emitter].Position, ref origin, ref transform, &particles[layer.ParticlesCount]);
						NextKeyFrame(random, layer, &particles[layer.ParticlesCount]);
						layer.ParticlesCount++;
						emittersContext[emitter].EmitParticleCount--;
					}
				}

				var emissionRate = description.EmissionRate;

				// EmissionRate is the number of seconds between spawns: EmitCount gathers elapsed
				// seconds, and each whole interval pays for one particle. A Duration of -1 keeps
				// emitting for good.
				if (emissionRate > 0) {
					for (var emitter = 0; emitter < layer.EmittersCount; emitter++) {
						var elapsedTime = emittersContext[emitter].ElapsedTime += delta;
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0) continue;
						if (description.Duration == -1 || elapsedTime <= description.Duration) {
							var emitCount = emittersContext[emitter].EmitCount + delta;

							// With rate 0.02, a carried EmitCount of 0.01 and delta 0.05,
							// emitCount is 0.06, so three particles spawn. They are stepped by
							// 0.04, 0.02 and 0 seconds, the time since each one's birth within the
							// frame. A particle that dies during that catch-up is not counted, and
							// the next spawn reuses its slot.
							while (emitCount >= emissionRate && layer.ParticlesCount < limit) {
								emitCount -= emissionRate;

								InitParticle(random, layer, ref emittersContext[emitter].Position, ref origin, ref transform, &particles[layer.ParticlesCount]);
								NextKeyFrame(random, layer, &particles[layer.ParticlesCount]);

								if (StepParticle(description, &particles[layer.ParticlesCount], emitCount)) {
									layer.ParticlesCount++;
								}
							}

							// Reached only when the limit stopped the loop. The backlog is cut
							// below one interval (0.09 % 0.02 = 0.01), so it does not burst out
							// once room frees up.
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
		/// Explicit Euler step: forces change Direction (the velocity), viscosity scales it, and
		/// then the new velocity moves Position. Returns false, with only LifeTime changed, once
		/// the current segment has run out.
		/// </summary>
		protected unsafe bool StepParticle(Emitter description, Particle15974472 *particle, float timeInSeconds) {
			particle->LifeTime -= timeInSeconds;

			if (particle->LifeTime < 0f) {
				return false;
			}

			var acceleration = Vector2D.Zero;

			// At exactly the origin there is no direction to normalize, so the radial and
			// tangential forces are skipped there. The tangent is the radial unit vector turned a
			// quarter: (x, y) becomes (y, -x).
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

			var magneticX = description.MagneticPoint.X - particle->Position.X;
			var magneticY = description.MagneticPoint.Y - particle->Position.Y;

			if (magneticX != 0f || magneticY != 0f) {
				acceleration.X += magneticX * description.MagneticForce;
				acceleration.Y += magneticY * description.MagneticForce;
			}

			particle->Direction.X += acceleration.X * timeInSeconds;
			particle->Direction.Y += acceleration.Y * timeInSeconds;

			// The exponent is the step's whole milliseconds, and (int) truncates, so a 16.7 ms
			// step passes 16 and a step under 1 ms passes 0.
			var power = Power(description.Viscosity, (int)(timeInSeconds * 1000));

			particle->Direction.X *= power;
			particle->Direction.Y *= power;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// Crossing an edge reflects the position back across it: with LeftEdge 0 and X at -3,
			// X becomes 3. The whole velocity is then scaled by that edge's bounce factor and the
			// crossing axis is reversed. Bottom catches larger Y and Top catches smaller Y.
			if (particle->Position.X < description.LeftEdge) {
				particle->Position.X = description.LeftEdge * 2 - particle->Position.X;

				Vector2D.Multiply(in particle->Direction, description.LeftEdgeBounce, out particle->Direction);

				particle->Direction.X = -particle->Direction.X;
			}

			if (particle->Position.X > description.RightEdge) {
				particle->Position.X = description.RightEdge * 2 - particle->Position.X;

				Vector2D.Multiply(in particle->Direction, description.RightEdgeBounce, out particle->Direction);

				particle->Direction.X = -particle->Direction.X;
			}

			if (particle->Position.Y > description.BottomEdge) {
				particle->Position.Y = description.BottomEdge * 2 - particle->Position.Y;

				Vector2D.Multiply(in particle->Direction, description.BottomEdgeBounce, out particle->Direction);

				particle->Direction.Y = -particle->Direction.Y;
			}

			if (particle->Position.Y < description.TopEdge) {
				particle->Position.Y = description.TopEdge * 2 - particle->Position.Y;

				Vector2D.Multiply(in particle->Direction, description.TopEdgeBounce, out particle->Direction);

				particle->Direction.Y = -particle->Direction.Y;
			}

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
		/// Opens the segment from KeyFrames[KeyFrameIndex] to the keyframe after it. It draws the
		/// segment lifetime and gives each property flagged on the current keyframe a per-second
		/// rate toward the next keyframe's value plus variance. Unflagged properties get rate 0 and
		/// hold their value. Returns false on the last keyframe when no loop is possible, and
		/// Update then removes the particle.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle15974472 *particle) {
			if (particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1) {
				// With Loopback and at least two keyframes, the index wraps to 0. The particle
				// then heads from its current values, those of the last keyframe, toward keyframe
				// 1.
				if (!layer.Emitter.Loopback || layer.Emitter.KeyFrames.Length < 2) {
					return false;
				}

				particle->KeyFrameIndex = 0;
			}

			ParticlesFlags updateFlags;
			float value;

			fixed (KeyFrame *currentKeyFrame = &layer.Emitter.KeyFrames[particle->KeyFrameIndex]) {
				updateFlags = currentKeyFrame->UpdateFlags;
				particle->LifeTime = currentKeyFrame->LifeTime + currentKeyFrame->LifeTimeVariance * random.NextFloat();
			}

			// The reciprocal turns a total change into a per-second rate. For example, ColorA
			// going from 1 to 0 over a 0.5 s lifetime gives value 2 and DeltaColorA -2.
			value = 1 / particle->LifeTime;

			particle->KeyFrameIndex++;

			fixed (KeyFrame *nextKeyFrame = &layer.Emitter.KeyFrames[particle->KeyFrameIndex]) {
				if ((updateFlags & ParticlesFlags.ColorR) != 0) {
					var delta = 1f - random.NextFloat() * 2f;
					// The target is scaled by the mask component stored in InitParticle, so the
					// spawn tint carries through every keyframe.
					var color = nextKeyFrame->Color.R * particle->ColorMaskR;
					particle->DeltaColorR = (color + nextKeyFrame->ColorVariance.R * delta - particle->ColorR) * value;
				} else {
					particle->DeltaColorR = 0;
                }

                if ((updateFlags & ParticlesFlags.ColorG) != 0)
                {
                    var delta = 1f - random.NextFloat() * 2f;
                    var color = nextKeyFrame->Color.G * particle->ColorMaskG;
                    particle->DeltaColorG = (color + nextKeyFrame->ColorVariance.G * delta - particle->ColorG) * value;
                }
                else
                {
                    particle->DeltaColorG = 0;
                }

				if ((updateFlags & ParticlesFlags.ColorB) != 0) {
					var delta = 1f - random.NextFloat() * 2f;
					var color = nextKeyFrame->Color.B * particle->ColorMaskB;
					particle->DeltaColorB = (color + nextKeyFrame->ColorVariance.B * delta - particle->ColorB) * value;
				} else {
					particle->DeltaColorB = 0;
                }

                if ((updateFlags & ParticlesFlags.ColorA) != 0)
                {
                    var delta = 1f - random.NextFloat() * 2f;
                    var color = nextKeyFrame->Color.A * particle->ColorMaskA;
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

				if ((updateFlags & ParticlesFlags.Frame) != 0) {
					var delta = 1f - random.NextFloat() * 2f;
					// With Frame flagged, FrameSpeed becomes the rate that lands exactly on the
					// next keyframe's frame. Otherwise it falls back to the emitter's base
					// FrameSpeed, without the variance drawn in InitParticle.
					particle->FrameSpeed = (nextKeyFrame->Frame + nextKeyFrame->FrameVariance * delta - particle->Frame) * value;
				} else {
					particle->FrameSpeed = layer.Emitter.FrameSpeed;
				}
			}

			return true;
		}
    }
}
