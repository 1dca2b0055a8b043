/*
 * Advances one layer of fixed-size particle records kept as raw bytes in layer.ParticlesData.
 * Update first ages every live particle. While time remains in its current key-frame segment,
 * StepParticle integrates forces and interpolated properties; when the segment runs out,
 * NextKeyFrame either starts the next segment or the particle is removed by swapping the last
 * record into its slot. New particles come next: first the counts queued on each emitter context,
 * then a time-driven stream at EmissionRate, both capped by ParticleLimit and layer.Capacity.
 * Every spawn calls InitParticle and then NextKeyFrame, which supplies the segment lifetime and
 * per-second deltas that StepParticle relies on.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater30917628 : LayerUpdater
	{
		/// <inheritdoc/>
		public override unsafe int ParticleSize
		{
			get
			{
				// Byte stride of one record in ParticlesData; it has to match the struct that
				// Update casts the buffer to.
				return sizeof(Particle14139464);
			}
		}

		/// <summary>
		/// Инициализация частицы.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer,
			in Vector2D position, in Vector2D origin, in Matrix2D transform,
			Particle14139464* particle)
		{
			var description = layer.Emitter;

			// Index 0 makes the NextKeyFrame call that follows every InitParticle time the segment
			// from key frame 0 to key frame 1.
			particle->KeyFrameIndex = 0;

			// Position below is an offset from this point, so StepParticle's radial and tangential
			// forces turn around the emit point rather than the layer origin.
			particle->EmitPosition.X = position.X;
			particle->EmitPosition.Y = position.Y;

			// The same two samples feed the spawn shape and, further down, the color mask pixel,
			// so a particle's mask color follows where in the shape it was placed.
			Vector2D rnd;
			rnd.X = random.NextFloat();
			rnd.Y = random.NextFloat();
			Vector2D local;
			// Function turns the samples and PositionVariance into a local offset, which is then
			// shifted by the emitter position relative to origin.
			description.Function.Invoke(in rnd, in description.PositionVariance, out local);
			local.X += description.EmitterPosition.X - origin.X;
			local.Y += description.EmitterPosition.Y - origin.Y;

			// Only the 2x2 part of transform is applied and no translation is added, so the offset
			// and the direction below get the same rotation and scale.
			particle->Position.X = transform.A * local.X + transform.B * local.Y;
			particle->Position.Y = transform.C * local.X + transform.D * local.Y;

			// Maps a sample r to 1 − 2r, e.g. r = 0.25 gives 0.5, so each property below becomes
			// base + spread × variance.
			var variance = 1f - (random.NextFloat() * 2);

			// Angle is in degrees: Angle 90 with AngleVariance 10 and variance 0.5 gives 95°
			// before conversion to a unit vector.
			MathHelper.CosSin(MathHelper.ToRadians(description.Angle + description.AngleVariance * variance),
				out var x, out var y);

			particle->Direction.X = transform.A * x + transform.B * y;
			particle->Direction.Y = transform.C * x + transform.D * y;

			variance = 1f - (random.NextFloat() * 2);
			var oldSpeed = description.Speed + description.SpeedVariance * variance;
			// From here Direction holds velocity, a unit vector times speed, which StepParticle
			// later changes with forces.
			particle->Direction.X *= oldSpeed;
			particle->Direction.Y *= oldSpeed;

			variance = 1f - (random.NextFloat() * 2);
			particle->RadialAccel = description.RadialAccel + description.RadialAccelVariance * variance;

			variance = 1f - (random.NextFloat() * 2);
			particle->TangentialAccel = description.TangentialAccel + description.TangentialAccelVariance * variance;

			particle->LifeTime = 0f;

			// Picks a pixel from the color mask, row-major with 32 bits per pixel: rnd.X 0.5 with
			// Width 64 gives column (int)(0.5 × 63) = 31.
			var imgX = (int)(rnd.X * (description.ColorMaskImageSize.Width - 1));
			var imgY = (int)(rnd.Y * (description.ColorMaskImageSize.Height - 1));
			var cptr = (uint*)description.ColorMaskImage;
			cptr += imgX + imgY * description.ColorMaskImageSize.Width;
			var color32 = *cptr;

			// The mask is stored per channel so NextKeyFrame can scale every later key frame's
			// color by the same factor.
			var color = new ColorF(new Color(color32));

			variance = 1f - (random.NextFloat() * 2);
			particle->ColorMaskR = color.R;
			particle->ColorR = description.KeyFrames[0].Color.R * color.R + description.KeyFrames[0].ColorVariance.R * variance;
			variance = 1f - (random.NextFloat() * 2);
			particle->ColorMaskG = color.G;
			particle->ColorG = description.KeyFrames[0].Color.G * color.G + description.KeyFrames[0].ColorVariance.G * variance;
			variance = 1f - (random.NextFloat() * 2);
			particle->ColorMaskB = color.B;
			particle->ColorB = description.KeyFrames[0].Color.B * color.B + description.KeyFrames[0].ColorVariance.B * variance;
			variance = 1f - (random.NextFloat() * 2);
			particle->ColorMaskA = color.A;
			particle->ColorA = description.KeyFrames[0].Color.A * color.A + description.KeyFrames[0].ColorVariance.A * variance;
			variance = 1f - (random.NextFloat() * 2);
			particle->SizeX = description.KeyFrames[0].Size.X + description.KeyFrames[0].SizeVariance.X * variance;
			variance = 1f - (random.NextFloat() * 2);
			particle->Rotate = description.KeyFrames[0].Rotate + description.KeyFrames[0].RotateVariance * variance;
			variance = 1f - (random.NextFloat() * 2);
			particle->Frame = description.KeyFrames[0].Frame + description.KeyFrames[0].FrameVariance * variance;
			variance = 1f - (random.NextFloat() * 2);
			// Base frame speed; NextKeyFrame replaces it with an interpolation speed when the
			// segment has the Frame flag, and otherwise with FrameSpeed without variance.
			particle->FrameSpeed = (float)(description.FrameSpeed + description.FrameSpeedVariance * variance);
		}

		/// <inheritdoc/>
		public override unsafe void Update(Layer layer, XorshiftRandom random,
			in Vector2D origin, in Matrix2D transform,
			float frameTime)
		{
			// frameTime is scaled by 0.001, so 16 becomes 0.016; lifetimes, EmissionRate and
			// Duration below are all compared in these scaled units.
			var dT = (float)(frameTime * 0.001f);
			// Pinning ParticlesData keeps every particle pointer below valid; none of them may be
			// kept after the fixed block ends.
			fixed (byte* data = layer.ParticlesData)
			{
				var particles = (Particle14139464*)data;

				var description = layer.Emitter;

				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					if (ProcessLifeTime(particles + i, dT))
					{
						StepParticle(description, particles + i, dT);
					}
					else
					{
						// With no next key frame the particle is dropped by copying the last live
						// record into slot i, so buffer order is not kept.
						if (!NextKeyFrame(random, layer, particles + i))
						{
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							particles[i].LifeTime += dT;
						}
						// Revisits slot i either for the swapped-in particle or for the same
						// particle on its new key frame, which takes the frame time given back
						// above once.
						i--;
					}
				}

				var emitterContext = layer.EmitterContexts;

				// The cap is the smaller of ParticleLimit and Capacity, e.g. 500 and 256 give 256;
				// a negative ParticleLimit wraps to a large unsigned value and so also ends at
				// Capacity.
				var limit = (uint)description.ParticleLimit;
				if (limit > layer.Capacity)
				{
					limit = layer.Capacity;
				}

				// Queued counts are spent first; whatever the cap blocks stays in
				// EmitParticleCount for a later update.
				for (int e = 0; e < layer.EmittersCount; ++e)
				{
					while (emitterContext[e].EmitParticleCount > 0 && layer.ParticlesCount < limit)
					{
						InitParticle(random, layer, emitterContext[e].Position, origin, transform,
							particles + layer.ParticlesCount);
						// Sets the first segment's lifetime and deltas; without it the particle
						// would keep LifeTime 0 and be dropped on the next update.
						NextKeyFrame(random, layer, particles + layer.ParticlesCount);
						layer.ParticlesCount++;
						emitterContext[e].EmitParticleCount--;
					}
				}
				// EmissionRate acts as time between spawns: EmitCount gathers dT and pays out one
				// particle per EmissionRate, e.g. rate 0.01 with 0.004 stored plus dT 0.016 gives
				// 0.02, two particles and 0 left.
				var emissionRate = description.EmissionRate;
				if (emissionRate > 0)
				{
					for (int e = 0; e < layer.EmittersCount; ++e)
					{
						ref var elapsedTime = ref emitterContext[e].ElapsedTime;

						var totalElapsedTime = elapsedTime += dT;
						// A context that failed its probability roll never emits over time.
						if (totalElapsedTime < 0) continue;
						// A Duration of -1 lets the context emit without end; otherwise emission
						// stops once its elapsed time passes Duration.
						if ((description.Duration == -1 || totalElapsedTime <= description.Duration))
						{
							var emitCount = emitterContext[e].EmitCount;

							emitCount += dT;

							while (emitCount >= emissionRate && layer.ParticlesCount < limit)
							{
								emitCount -= emissionRate;

								InitParticle(random, layer, emitterContext[e].Position, origin, transform,
									particles + layer.ParticlesCount);
								NextKeyFrame(random, layer, particles + layer.ParticlesCount);

								// The leftover emitCount is how long ago this particle would have
								// been emitted, so it is aged and stepped by that much; if that
								// outlasts its first segment, ParticlesCount is not raised and the
								// next spawn reuses the slot.
								if (ProcessLifeTime(particles + layer.ParticlesCount, emitCount))
								{
									StepParticle(description, particles + layer.ParticlesCount, emitCount);
									layer.ParticlesCount++;
								}
							}

							// When the cap stopped the loop, the backlog is cut below one
							// interval, e.g. 0.035 with rate 0.01 becomes 0.005, so a freed cap
							// does not release a burst.
							if (emitCount >= emissionRate)
							{
								emitCount %= emissionRate;
							}
							emitterContext[e].EmitCount = emitCount;
						}
					}
				}
			}
		}

		/// <summary>
		/// Обрабатывает время жизни частицы.
		/// </summary>
		/// <param name="particle">Частица.</param>
		/// <param name="timeInSeconds">Время в секундах.</param>
		/// <returns><see langword="true"/> - частица обновилась;<see langword="false"/> - время жизни вышло.</returns>
		protected unsafe bool ProcessLifeTime(Particle14139464* particle, float timeInSeconds)
		{
			// LifeTime counts down the time left in the current segment; exactly zero still counts
			// as alive.
			particle->LifeTime -= timeInSeconds;

			return particle->LifeTime >= 0f;
		}

		/// <summary>
		/// Обновление состояния одной частицы.
		/// </summary>
		/// <param name="description">Свойства генератора.</param>
		/// <param name="particle">Обновляемая частица.</param>
		/// <param name="timeInSeconds">Все время прошедшее с предыдущего обновления (dt).</param>
		protected unsafe void StepParticle(Emitter description, Particle14139464* particle, float timeInSeconds)
		{
			// Forces are summed and added to the velocity in Direction, then the position moves by
			// the updated velocity.
			Vector2D force = Vector2D.Zero;

			// Radial and tangential forces need a direction from the emit point, so they are
			// skipped at a zero offset where normalizing has none.
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				Vector2D radial;
				Vector2D.Normalize(in particle->Position, out radial);
				// Perpendicular to the radial unit vector: radial (1, 0) gives tangential (0, −1).
				var tangential = new Vector2D(radial.Y, -radial.X);
				radial.X *= particle->RadialAccel;
				radial.Y *= particle->RadialAccel;
				tangential.X *= particle->TangentialAccel;
				tangential.Y *= particle->TangentialAccel;
				force.X = radial.X + tangential.X;
				force.Y = radial.Y + tangential.Y;
			}

			force.X += description.Gravity.X;
			force.Y += description.Gravity.Y;

			Vector2D turb;
			// Position mapped into the turbulence area's unit square; outside [0, 1) on either
			// axis the map adds nothing.
			turb.X = (particle->Position.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
			turb.Y = (particle->Position.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;
			if (turb.X >= 0 && turb.Y >= 0 && turb.X < 1 && turb.Y < 1)
			{
				var ptr = (byte*)description.TurbulenceMapImage;
				// One byte per cell, row-major; the byte becomes a direction angle, 0 giving 0 and
				// 255 a full turn, scaled by TurbulenceForce.
				ptr += (int)(turb.X * description.TurbulenceMapImageSize.Width) + (int)(turb.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width;
				MathHelper.CosSin((*ptr / 255f) * MathHelper.TwicePI, out turb.X, out turb.Y);
				Vector2D.Multiply(in turb, description.TurbulenceForce, out turb);
				Vector2D.Add(in force, in turb, out force);
			}

			// The pull toward MagneticPoint grows linearly with distance, with strength
			// MagneticForce.
			var px = description.MagneticPoint.X - particle->Position.X;
			var py = description.MagneticPoint.Y - particle->Position.Y;
			if (px != 0 || py != 0)
			{
				force.X += px * description.MagneticForce;
				force.Y += py * description.MagneticForce;
			}

			particle->Direction.X += force.X * timeInSeconds;
			particle->Direction.Y += force.Y * timeInSeconds;

			// Damping uses whole milliseconds with fractions dropped: dt 0.016 gives exponent 16,
			// and Viscosity 0.99 then keeps about 0.85 of the velocity.
			var visc = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));

			particle->Direction.X *= visc;
			particle->Direction.Y *= visc;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// Deltas from NextKeyFrame move each property linearly so it reaches the next key
			// frame's value when the segment's LifeTime runs out.
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			particle->Frame += timeInSeconds * particle->FrameSpeed;
		}

		/// <summary>
		/// Переход к следующему ключевому кадру, выбирает случайные значения.
		/// </summary>
		/// <param name="layer">Контейнер, с которым он связан.</param>
		/// <param name="particle">Обновляемая частица.</param>
		/// <param name="random">Класс псевдослучайных чисел.</param>
		/// <returns><see langword="true"/> - ключевой кадр изменен;
		/// <see langword="false"/> - достигнут последний ключевой кадр.</returns>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle14139464* particle)
		{
			var frames = layer.Emitter.KeyFrames;

			// At or past the last key frame a particle wraps to frame 0 only with Loopback and at
			// least two frames; with a single frame it never advances.
			if (particle->KeyFrameIndex >= frames.Length - 1)
			{
				if (layer.Emitter.Loopback && frames.Length >= 2)
				{
					particle->KeyFrameIndex = 0;
				}
				else
				{
					return false;
				}
			}

			float variance;

			ParticlesFlags flag;

			fixed (KeyFrame* frame = &frames[particle->KeyFrameIndex])
			{
				flag = frame->UpdateFlags;
				particle->LifeTime = frame->LifeTime + frame->LifeTimeVariance * random.NextFloat();
			}

			// Deltas are per second: a color target 1 above the current value over a 0.5 s segment
			// gives normalTime 2 and a delta of 2.
			var normalTime = 1f / (particle->LifeTime);

			// Flags and duration came from the frame being left; target values come from frame2,
			// the frame being entered.
			particle->KeyFrameIndex++;

			fixed (KeyFrame* frame2 = &frames[particle->KeyFrameIndex])
			{
				// A cleared flag sets the delta to zero, so that property holds its value for the
				// whole segment.
				if ((flag & ParticlesFlags.ColorR) != 0)
				{
					variance = 1f - (random.NextFloat() * 2);
					// Targets are scaled by the stored color mask, the same factor InitParticle
					// applied to key frame 0.
					float x = frame2->Color.R * particle->ColorMaskR;
					particle->DeltaColorR = (((x) + frame2->ColorVariance.R * variance) - particle->ColorR) * normalTime;
				}
				else
				{
					particle->DeltaColorR = 0f;
				}
				if ((flag & ParticlesFlags.ColorG) != 0)
				{
					variance = 1f - (random.NextFloat() * 2);
					float x = frame2->Color.G * particle->ColorMaskG;
					particle->DeltaColorG = (((x) + frame2->ColorVariance.G * variance) - particle->ColorG) * normalTime;
				}
				else
				{
					particle->DeltaColorG = 0f;
				}
				if ((flag & ParticlesFlags.ColorB) != 0)
				{
					variance = 1f - (random.NextFloat() * 2);
					float x = frame2->Color.B * particle->ColorMaskB;
					particle->DeltaColorB = (((x) + frame2->ColorVariance.B * variance) - particle->ColorB) * normalTime;
				}
				else
				{
					particle->DeltaColorB = 0f;
				}
				if ((flag & ParticlesFlags.ColorA) != 0)
				{
					variance = 1f - (random.NextFloat() * 2);
					float x = frame2->Color.A * particle->ColorMaskA;
					particle->DeltaColorA = (((x) + frame2->ColorVariance.A * variance) - particle->ColorA) * normalTime;
				}
				else
				{
					particle->DeltaColorA = 0f;
				}
				if ((flag & ParticlesFlags.SizeX) != 0)
				{
					variance = 1f - (float)(random.NextDouble() * 2);
					particle->DeltaSizeX = ((frame2->Size.X + frame2->SizeVariance.X * variance) - particle->SizeX) * normalTime;
				}
				else
				{
					particle->DeltaSizeX = 0f;
				}
				if ((flag & ParticlesFlags.Rotate) != 0)
				{
					variance = 1f - (random.NextFloat() * 2);
					particle->DeltaRotate = ((frame2->Rotate + frame2->RotateVariance * variance) - particle->Rotate) * normalTime;
				}
				else
				{
					particle->DeltaRotate = 0f;
				}
				if ((flag & ParticlesFlags.Frame) != 0)
				{
					variance = 1f - (random.NextFloat() * 2);
					particle->FrameSpeed = (float)(((frame2->Frame + frame2->FrameVariance * variance) - particle->Frame) * normalTime);
				}
				else
				{
					particle->FrameSpeed = layer.Emitter.FrameSpeed;
				}
			}

			return true;
		}
	}
}
