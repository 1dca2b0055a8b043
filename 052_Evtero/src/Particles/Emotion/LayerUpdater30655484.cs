using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;
using static Evtero.Utils.MathHelper;

namespace Evtero.Particles.Emotion
{
	/// <summary>
	/// Updater whose particles take their start colour from a colour mask image sampled at the same
	/// random point that places them inside the emitter shape.
	/// </summary>
	public unsafe class LayerUpdater30655484 : LayerUpdater
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected void InitParticle(XorshiftRandom random, Layer layer, in Vector2D position, in Vector2D origin, in Matrix2D transform, Particle13877320 *particle)
		{
			var description = layer.Emitter;

			// Key frame index.
			particle->KeyFrameIndex = 0;

			// Emit position.
			particle->EmitPosition.X = position.X;
			particle->EmitPosition.Y = position.Y;

			// Position.
			Vector2D r;
			r.X = random.NextFloat();
			r.Y = random.NextFloat();

			Vector2D location;
			description.Function.Invoke(in r, in description.PositionVariance, out location);
			location.X += description.EmitterPosition.X - origin.X;
			location.Y += description.EmitterPosition.Y - origin.Y;

			// Only the linear part of the transform is applied, so positions stay relative to the
			// origin with no translation.
			particle->Position.X = transform.A * location.X + transform.B * location.Y;
			particle->Position.Y = transform.C * location.X + transform.D * location.Y;

			// Direction.
			var s = 1f - (random.NextFloat() * 2f);
			// s lies in [-1, 1], so the angle spreads evenly to either side of Angle.
			var cos = ToRadians(description.Angle + description.AngleVariance * s);

			CosSin(cos, out var x, out var y);
			particle->Direction.X = transform.A * x + transform.B * y;
			particle->Direction.Y = transform.C * x + transform.D * y;

			// Speed.
			s = 1f - (random.NextFloat() * 2f);

			var speed = description.Speed + description.SpeedVariance * s;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			// Radial acceleration.
			s = 1f - (random.NextFloat() * 2f);
			particle->RadialAccel = description.RadialAccel + description.RadialAccelVariance * s;

			// Tangential acceleration.
			s = 1f - (random.NextFloat() * 2f);
			particle->TangentialAccel = description.TangentialAccel + description.TangentialAccelVariance * s;

			// Life time -> reset to 0 for initialisation until NextKeyFrame gets called.
			particle->LifeTime = 0;

			// r is reused on purpose so the mask pixel matches the spawn point; r.X = 0.5 on a
			// 101-pixel-wide mask gives column 50. The size minus one keeps r values just under 1
			// inside the image.
			var lookIndex = (int)(r.X * (description.ColorMaskImageSize.Width - 1));
			var lookOffset = (int)(r.Y * (description.ColorMaskImageSize.Height - 1));
			var c = (uint*)description.ColorMaskImage;
			c += lookIndex + lookOffset * description.ColorMaskImageSize.Width;
			// The mask is read as 32-bit pixels, row-major, with Width pixels per row and no row
			// padding.
			var color = new ColorF(new Color(*c));

			// Color.
			// Color.R = base.Color.R * mask.R
			// Color.R += variance * random

			s = 1f - (random.NextFloat() * 2f);
			// The mask channel is stored so that NextKeyFrame can scale later key frame colours by
			// the same mask.
			particle->ColorMaskR = color.R;
			// Start colour is the first key frame colour times the mask, plus variance in
			// [-variance, +variance]. The mask scales only the base colour, not the variance.
			particle->ColorR = description.KeyFrames[0].Color.R * color.R + description.KeyFrames[0].ColorVariance.R * s;

			s = 1f - (random.NextFloat() * 2f);
			particle->ColorMaskG = color.G;
			particle->ColorG = description.KeyFrames[0].Color.G * color.G + description.KeyFrames[0].ColorVariance.G * s;

			s = 1f - (random.NextFloat() * 2f);
			particle->ColorMaskB = color.B;
			particle->ColorB = description.KeyFrames[0].Color.B * color.B + description.KeyFrames[0].ColorVariance.B * s;

			s = 1f - (random.NextFloat() * 2f);
			particle->ColorMaskA = color.A;
			particle->ColorA = description.KeyFrames[0].Color.A * color.A + description.KeyFrames[0].ColorVariance.A * s;

			s = 1f - (random.NextFloat() * 2f);
			particle->SizeX = description.KeyFrames[0].Size.X + description.KeyFrames[0].SizeVariance.X * s;

			s = 1f - (random.NextFloat() * 2f);
			particle->Frame = description.KeyFrames[0].Frame + description.KeyFrames[0].FrameVariance * s;

			s = 1f - (random.NextFloat() * 2f);
			particle->FrameSpeed = description.FrameSpeed + description.FrameSpeedVariance * s;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
		{
			var timeInSeconds = frameTime * 0.001f;

			fixed (byte *particlesData = layer.ParticlesData)
			{
				var beginParticle = (Particle13877320 *)particlesData;

				var description = layer.Emitter;

				for (var i = 0; i < layer.ParticlesCount; ++i)
				{
					// Particles are stored packed from 0 to ParticlesCount-1. A dead particle is
					// overwritten by the last one, so order is not kept.
					if (ProcessLifeTime(beginParticle + i, timeInSeconds))
					{
						// The life time is not over. Calculate the particle behavior.
						StepParticle(description, beginParticle + i, timeInSeconds);
					}
					else
					{
						// A particle whose key frame ran out moves on to the next key frame and is
						// processed again in the same frame.
						if (NextKeyFrame(random, layer, beginParticle + i) == false)
						{
							// Since no frame was left, kill this particle.
							--layer.ParticlesCount;
							beginParticle[i] = beginParticle[layer.ParticlesCount];
						}
						else
						{
							beginParticle[i].LifeTime += timeInSeconds;
						}
						// The loop revisits index i. That slot now holds either the swapped-in
						// last particle or the same particle with a fresh LifeTime, given back
						// the frame time above so the revisit takes it once.
						--i;
					}
				}

				// Particles emitting.
				var ec = layer.EmitterContexts;
				// The number of particles never exceeds both ParticleLimit and the buffer
				// capacity.
				var limit = (uint)description.ParticleLimit;
				if (limit > layer.Capacity) limit = layer.Capacity;

				// Create particles without emission rate.
				for (var n = 0; n < layer.EmittersCount; ++n)
				{
					// Burst requests that do not fit under the limit stay in EmitParticleCount and
					// are retried next frame.
					while (ec[n].EmitParticleCount > 0 && layer.ParticlesCount < limit)
					{
						InitParticle(
							random, layer, in ec[n].Position, in origin, in transform, beginParticle + layer.ParticlesCount
						);
						NextKeyFrame(random, layer, beginParticle + layer.ParticlesCount);

						++layer.ParticlesCount;
						--ec[n].EmitParticleCount;
					}
				}

				// Create particles with emission rate.
				// Check the field rate.
				var rate = description.EmissionRate;
				if (rate > 0)
				{
					for (var n = 0; n < layer.EmittersCount; ++n)
					{
						// Check the field duration.
						var dur = ec[n].ElapsedTime += timeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (dur < 0) continue;
						// A Duration of -1 means the emitter runs forever. Otherwise spawning
						// stops once ElapsedTime passes Duration.
						if (description.Duration == -1 ||
							description.Duration != -1 && dur <= description.Duration)
						{
							// EmitCount collects seconds. Each full rate interval spawns one
							// particle; rate 0.1 s with 0.25 s collected spawns 2 and carries 0.05
							// s over.
							var count = ec[n].EmitCount + timeInSeconds;

							while (count >= rate && layer.ParticlesCount < limit)
							{
								count -= rate;

								InitParticle(
									random, layer, in ec[n].Position, in origin, in transform, beginParticle + layer.ParticlesCount
								);
								NextKeyFrame(random, layer, beginParticle + layer.ParticlesCount);
								// The time left over after each spawn is used to advance the new
								// particle, so spawns spread out within the frame. If that
								// consumes its whole first lifetime, the slot is reused by the
								// next spawn.
								if (ProcessLifeTime(beginParticle + layer.ParticlesCount, count))
								{
									StepParticle(description, beginParticle + layer.ParticlesCount, count);

									++layer.ParticlesCount;
								}
							}

							// When the limit stops spawning, the carried time is trimmed below one
							// interval so no backlog builds up.
							if (count >= rate) count %= rate;
							ec[n].EmitCount = count;
						}
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected bool ProcessLifeTime(Particle13877320 *particle, float timeInSeconds)
		{
			// Minus the passed time, if the life time smaller than zero, the particle died.
			if ((particle->LifeTime -= timeInSeconds) >= 0)
			{
				return true;
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected void StepParticle(Emitter description, Particle13877320 *particle, float timeInSeconds)
		{
			var acceleration = Vector2D.Zero;
			// Radial and tangential acceleration need a direction from the origin, and there is
			// none at exactly zero.
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				// Calculate the gravity force of the center point.
				Vector2D radialAccel;
				Vector2D.Normalize(in particle->Position, out radialAccel);

				// The tangent is the radial direction rotated 90 degrees clockwise: (x, y) becomes
				// (y, -x).
				var tangentialAccel = new Vector2D(radialAccel.Y, -radialAccel.X);

				radialAccel.X *= particle->RadialAccel;
				radialAccel.Y *= particle->RadialAccel;

				tangentialAccel.X *= particle->TangentialAccel;
				tangentialAccel.Y *= particle->TangentialAccel;

				acceleration.X = radialAccel.X + tangentialAccel.X;
				acceleration.Y = radialAccel.Y + tangentialAccel.Y;
			}

			// Acceleration += Gravity
			acceleration.X += description.Gravity.X;
			acceleration.Y += description.Gravity.Y;

			// Get the force of the turbulence.
			var uv = new Vector2D(
				(particle->Position.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width,
				(particle->Position.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height
			);

			// uv:range(0 ~ 1)
			if (uv.X >= 0 && uv.Y >= 0 && uv.X < 1 && uv.Y < 1)
			{
				// Interpolate all image pixels in the interval from 0 to 255 to 0 to 2PI.
				var data = (byte *)description.TurbulenceMapImage;
				// Index = column + row * Width of an 8-bit single-channel map; uv (0.5, 0.25) on a
				// 64x64 map gives roughly 32 + 16*64 = 1056.
				data += (int)(uv.X * description.TurbulenceMapImageSize.Width) +
							  (int)(uv.Y * description.TurbulenceMapImageSize.Height) *
							  description.TurbulenceMapImageSize.Width;

				// A byte of 0 points along +X; a byte of 128 points roughly along -X.
				CosSin(*data / 255f * 6.2831855f, out uv.X, out uv.Y);
				Vector2D.Multiply(in uv, description.TurbulenceForce, out uv);

				// Acceleration += uv * TurbulenceForceValue
				Vector2D.Add(in acceleration, in uv, out acceleration);
			}

			// It attracts to the difference between the attracted point and the particle position.
			var pos = description.MagneticPoint - particle->Position;
			if (pos.X != 0 || pos.Y != 0)
			{
				// This works as a spring toward MagneticPoint, so the pull grows with distance.
				acceleration.X += pos.X * description.MagneticForce;
				acceleration.Y += pos.Y * description.MagneticForce;
			}

			// Velocity += Acceleration * Sec
			particle->Direction.X += acceleration.X * timeInSeconds;
			particle->Direction.Y += acceleration.Y * timeInSeconds;

			// Velocity *= Viscosity ^ Sec
			var viscosity = Power(description.Viscosity, (int)(timeInSeconds * 1000));
			particle->Direction.X *= viscosity;
			particle->Direction.Y *= viscosity;

			// Position += Velocity * Sec
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// Color += DeltaColor * Sec
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			// Size += DeltaSize * Sec
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;

			// Frame += Sec * FrameSpeed
			particle->Frame += timeInSeconds * particle->FrameSpeed;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle13877320 *particle)
		{
			// Compare total key frames with current frame, if the keyframe index equal to or larger than total count - 1, the key frame is over.
			if (particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1)
			{
				// If loopback, start first key frame again.
				if (layer.Emitter.Loopback && layer.Emitter.KeyFrames.Length >= 2)
				{
					particle->KeyFrameIndex = 0;
				}
				else
				{
					// And return false represent none of any frames left.
					return false;
				}
			}

			var inverseLifeTime = 0f;

			// Get current frame.
			ParticlesFlags updateFlags;
			fixed (KeyFrame *keyFrame = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
			{
				updateFlags = keyFrame->UpdateFlags;

				// Calculate how long the frame will last.
				particle->LifeTime = keyFrame->LifeTime + keyFrame->LifeTimeVariance * random.NextFloat();
			}

			// A zero LifeTime makes this infinite. The deltas below then assume the frame spans
			// LifeTime seconds.
			inverseLifeTime = 1f / particle->LifeTime;

			// Move next frame.
			++particle->KeyFrameIndex;

			fixed (KeyFrame *nextKeyFrame = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
			{
				// Calculate the difference between current frame and next frame of ColorR.
				if ((updateFlags & ParticlesFlags.ColorR) != 0)
				{
					var s = 1f - (random.NextFloat() * 2f);

					// Target colours are scaled by the particle's stored mask, matching how
					// InitParticle built the start colour.
					var sum = nextKeyFrame->Color.R * particle->ColorMaskR;
					// Delta per second that reaches the randomized target at the end of the frame.
					// Going from 0.2 to 1.0 over 2 s gives 0.4/s.
					particle->DeltaColorR = ((sum + nextKeyFrame->ColorVariance.R * s) - particle->ColorR) * inverseLifeTime;
				}
				else
				{
					particle->DeltaColorR = 0;
				}

				// Calculate the difference between current frame and next frame of ColorG.
				if ((updateFlags & ParticlesFlags.ColorG) != 0)
				{
					var s = 1f - (random.NextFloat() * 2f);

					var sum = nextKeyFrame->Color.G * particle->ColorMaskG;
					particle->DeltaColorG = ((sum + nextKeyFrame->ColorVariance.G * s) - particle->ColorG) * inverseLifeTime;
				}
				else
				{
					particle->DeltaColorG = 0;
				}

				// Calculate the difference between current frame and next frame of ColorB.
				if ((updateFlags & ParticlesFlags.ColorB) != 0)
				{
					var s = 1f - (random.NextFloat() * 2f);

					var sum = nextKeyFrame->Color.B * particle->ColorMaskB;
					particle->DeltaColorB = ((sum + nextKeyFrame->ColorVariance.B * s) - particle->ColorB) * inverseLifeTime;
				}
				else
				{
					particle->DeltaColorB = 0;
				}

				// Calculate the difference between current frame and next frame of ColorA.
				if ((updateFlags & ParticlesFlags.ColorA) != 0)
				{
					var s = 1f - (random.NextFloat() * 2f);

					var sum = nextKeyFrame->Color.A * particle->ColorMaskA;
					particle->DeltaColorA = ((sum + nextKeyFrame->ColorVariance.A * s) - particle->ColorA) * inverseLifeTime;
				}
				else
				{
					particle->DeltaColorA = 0;
				}

				// Calculate the difference between current frame and next frame of SizeX.
				if ((updateFlags & ParticlesFlags.SizeX) != 0)
				{
					var s = 1f - (float)(random.NextDouble() * 2);

					particle->DeltaSizeX = ((nextKeyFrame->Size.X + nextKeyFrame->SizeVariance.X * s) - particle->SizeX) *
										   inverseLifeTime;
				}
				else
				{
					particle->DeltaSizeX = 0;
				}

				// Calculate the difference between current frame and next frame of FrameSpeed.
				if ((updateFlags & ParticlesFlags.Frame) != 0)
				{
					var s = 1f - (random.NextFloat() * 2f);

					// With the Frame flag, FrameSpeed is reset so Frame lands on the next key
					// frame's value. Otherwise it falls back to the emitter speed and the
					// per-particle variance is lost.
					particle->FrameSpeed = ((nextKeyFrame->Frame + nextKeyFrame->FrameVariance * s) - particle->Frame) * inverseLifeTime;
				}
				else
				{
					particle->FrameSpeed = layer.Emitter.FrameSpeed;
				}
			}

			return true;
		}

		public override int ParticleSize => sizeof(Particle13877320);
	}
}
