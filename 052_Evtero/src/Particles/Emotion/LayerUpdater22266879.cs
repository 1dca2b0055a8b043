using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;
using static Evtero.Utils.MathHelper;

namespace Evtero.Particles.Emotion
{
	/// <summary>
	/// Updater for particles that drive two linked layers. Each living particle moves one birth
	/// layer emitter, and each death adds an emitter to the death layer.
	/// </summary>
	public unsafe class LayerUpdater22266879 : LayerUpdater
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected void InitParticle(XorshiftRandom random, Layer layer, in Vector2D position, in Vector2D origin, in Matrix2D transform, Particle5488712 *particle)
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

			// Color.
			s = 1f - (random.NextFloat() * 2f);
			// Start colour is the first key frame colour plus variance in [-variance, +variance],
			// with no mask.
			particle->ColorR = description.KeyFrames[0].Color.R + description.KeyFrames[0].ColorVariance.R * s;

			s = 1f - (random.NextFloat() * 2f);
			particle->ColorG = description.KeyFrames[0].Color.G + description.KeyFrames[0].ColorVariance.G * s;

			s = 1f - (random.NextFloat() * 2f);
			particle->ColorB = description.KeyFrames[0].Color.B + description.KeyFrames[0].ColorVariance.B * s;

			s = 1f - (random.NextFloat() * 2f);
			particle->ColorA = description.KeyFrames[0].Color.A + description.KeyFrames[0].ColorVariance.A * s;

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
				var beginParticle = (Particle5488712 *)particlesData;

				var birthLayer = layer.BirthLayer;
				var deathLayer = layer.DeathLayer;

				var description = layer.Emitter;

				// Particle index i must match birth layer emitter index i. Every add, remove and
				// swap below keeps the two lists in step.
				for (var i = 0; i < layer.ParticlesCount; ++i)
				{
					if (ProcessLifeTime(beginParticle + i, timeInSeconds))
					{
						// The life time is not over. Calculate the particle behavior.
						StepParticle(description, beginParticle + i, timeInSeconds);
					}
					else
					{
						if (NextKeyFrame(random, layer, beginParticle + i) == false)
						{
							// Since no frame was left, kill this particle.
							birthLayer.RemoveEmitter(i);
							deathLayer.AddEmitter(beginParticle[i].EmitPosition + beginParticle[i].Position);
							--layer.ParticlesCount;
							beginParticle[i] = beginParticle[layer.ParticlesCount];
						}
						else
						{
							// The frame time is given back, so the revisit takes it once, from the new
							// key frame's lifetime, and steps the particle once.
							beginParticle[i].LifeTime += timeInSeconds;
						}
						// The loop revisits index i, which now holds the swapped-in last particle
						// or this particle with a new key frame.
						--i;

						// Skips the position sync, since slot i may now hold a different or
						// rescheduled particle that the revisit handles.
						continue;
					}

					// The birth emitter follows its particle at EmitPosition plus its relative
					// Position.
					birthLayer.EmitterContexts[i].Position = beginParticle[i].EmitPosition + beginParticle[i].Position;
				}

				// Particles emitting.
				var ec = layer.EmitterContexts;
				var limit = (uint)description.ParticleLimit;
				// The number of particles never exceeds both ParticleLimit and the buffer
				// capacity.
				if (limit > layer.Capacity) limit = layer.Capacity;

				// Create particles without emission rate.
				for (var n = 0; n < layer.EmittersCount; ++n)
				{
					while (ec[n].EmitParticleCount > 0 && layer.ParticlesCount < limit)
					{
						InitParticle(
							random, layer, in ec[n].Position, in origin, in transform, beginParticle + layer.ParticlesCount
						);
						NextKeyFrame(random, layer, beginParticle + layer.ParticlesCount);

						// The emitter is added before the count goes up, so its index equals the
						// new particle's slot.
						birthLayer.AddEmitter(beginParticle[layer.ParticlesCount].EmitPosition + beginParticle[layer.ParticlesCount].Position);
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
							// particle, and the rest carries into the next frame.
							var count = ec[n].EmitCount + timeInSeconds;

							while (count >= rate && layer.ParticlesCount < limit)
							{
								count -= rate;

								InitParticle(
									random, layer, in ec[n].Position, in origin, in transform, beginParticle + layer.ParticlesCount
								);
								NextKeyFrame(random, layer, beginParticle + layer.ParticlesCount);
								// A spawn whose first lifetime ends within the leftover time gets
								// no birth emitter, and its slot is reused.
								if (ProcessLifeTime(beginParticle + layer.ParticlesCount, count))
								{
									StepParticle(description, beginParticle + layer.ParticlesCount, count);
									birthLayer.AddEmitter(beginParticle[layer.ParticlesCount].EmitPosition + beginParticle[layer.ParticlesCount].Position);
									++layer.ParticlesCount;
								}
							}

							// When the limit stops spawning, the carried time is trimmed below one
							// interval.
							if (count >= rate) count %= rate;
							ec[n].EmitCount = count;
						}
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected bool ProcessLifeTime(Particle5488712 *particle, float timeInSeconds)
		{
			// Minus the passed time, if the life time smaller than zero, the particle died.
			if ((particle->LifeTime -= timeInSeconds) >= 0)
			{
				return true;
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected void StepParticle(Emitter description, Particle5488712 *particle, float timeInSeconds)
		{
			var acceleration = Vector2D.Zero;
			// Radial and tangential acceleration need a direction from the origin, and there is
			// none at exactly zero.
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				// Calculate the gravity force of the center point.
				Vector2D radialAccel;
				Vector2D.Normalize(in particle->Position, out radialAccel);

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
				// Index = column + row * Width of an 8-bit single-channel map.
				data += (int)(uv.X * description.TurbulenceMapImageSize.Width) +
						(int)(uv.Y * description.TurbulenceMapImageSize.Height) *
						description.TurbulenceMapImageSize.Width;

				CosSin(*data / 255f * 6.2831855f, out uv.X, out uv.Y);
				Vector2D.Multiply(in uv, description.TurbulenceForce, out uv);

				// Acceleration += uv * TurbulenceForceValue
				Vector2D.Add(in acceleration, in uv, out acceleration);
			}

			// It attracts to the difference between the attracted point and the particle position.
			var pos = description.MagneticPoint - particle->Position;
			if (pos.X != 0 || pos.Y != 0)
			{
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
		protected bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle5488712 *particle)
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

			// A zero LifeTime makes this infinite.
			inverseLifeTime = 1f / particle->LifeTime;

			// Move next frame.
			++particle->KeyFrameIndex;

			fixed (KeyFrame *nextKeyFrame = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
			{
				// Calculate the difference between current frame and next frame of ColorR.
				if ((updateFlags & ParticlesFlags.ColorR) != 0)
				{
					var s = 1f - (random.NextFloat() * 2f);

					var sum = nextKeyFrame->Color.R;
					// Delta per second that reaches the randomized target at the end of the frame.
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

					var sum = nextKeyFrame->Color.G;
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

					var sum = nextKeyFrame->Color.B;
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

					var sum = nextKeyFrame->Color.A;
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
					// frame. Otherwise it falls back to the emitter speed.
					particle->FrameSpeed = ((nextKeyFrame->Frame + nextKeyFrame->FrameVariance * s) - particle->Frame) * inverseLifeTime;
				}
				else
				{
					particle->FrameSpeed = layer.Emitter.FrameSpeed;
				}
			}

			return true;
		}

		public override int ParticleSize => sizeof(Particle5488712);
	}
}
