/*
 * Advances one layer's particles each frame and spawns new ones, copying every live particle's
 * absolute position into an emitter context of the layer's birth layer. Update converts the frame
 * time to seconds and ages each particle with ProcessLifeTime. A particle with time left moves
 * with StepParticle; when its keyframe segment runs out, NextKeyFrame either starts the next
 * segment or the particle is removed by swapping in the last one. Update then appends particles
 * from queued bursts and from timed emission, each built by InitParticle and given its first
 * segment by NextKeyFrame.
 */
namespace Evtero.Particles.Emotion
{
	public class LayerUpdater22266877 : LayerUpdater
	{
		/// <summary>
		/// Stride of one record in layer.ParticlesData, which Update reads as a Particle5488712
		/// array.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle5488712);

		/// <summary>
		/// Every caller follows this with NextKeyFrame, which sets the segment lifetime and the
		/// per-second deltas, so LifeTime is left at 0 here. Position is stored as an offset from
		/// EmitPosition.
		/// </summary>
		protected unsafe void InitParticle(Evtero.Utils.XorshiftRandom random, Layer layer, in Vector2D position, in Vector2D origin, in Matrix2D transform, Particle5488712* particle)
		{
			Emitter description = layer.Emitter;
			(*particle).KeyFrameIndex = 0;
			(*particle).EmitPosition.X = position.X;
			(*particle).EmitPosition.Y = position.Y;
			Vector2D rawPosition;
			rawPosition.X = random.NextFloat();
			rawPosition.Y = random.NextFloat();
			Vector2D customPosition;
			description.Function(in rawPosition, in description.PositionVariance, out customPosition);
			// Offset by the emitter position minus origin, then apply only the linear part A, B,
			// C, D of transform, with no translation added.
			customPosition.X += description.EmitterPosition.X - origin.X;
			customPosition.Y += description.EmitterPosition.Y - origin.Y;
			(*particle).Position.X = transform.A * customPosition.X + transform.B * customPosition.Y;
			(*particle).Position.Y = transform.C * customPosition.X + transform.D * customPosition.Y;
			// 1 - 2r maps a draw r from 0 to 1 onto 1 down to -1, so each value is sampled as base
			// ± variance; e.g. Angle 90, AngleVariance 10 and r 0.25 give 95 degrees.
			float tmp = 1.0f - random.NextFloat() * 2.0f;
			// The heading is rotated by the same matrix as the position and then scaled by speed,
			// so Direction is a velocity per second.
			Evtero.Utils.MathHelper.CosSin(Evtero.Utils.MathHelper.ToRadians(description.Angle + description.AngleVariance * tmp), out float co, out float si);
			(*particle).Direction.X = transform.A * co + transform.B * si;
			(*particle).Direction.Y = transform.C * co + transform.D * si;
			tmp = 1.0f - random.NextFloat() * 2.0f;
			float speed = description.Speed + description.SpeedVariance * tmp;
			(*particle).Direction.X *= speed;
			(*particle).Direction.Y *= speed;
			tmp = 1.0f - random.NextFloat() * 2.0f;
			(*particle).RadialAccel = description.RadialAccel + description.RadialAccelVariance * tmp;
			tmp = 1.0f - random.NextFloat() * 2.0f;
			(*particle).TangentialAccel = description.TangentialAccel + description.TangentialAccelVariance * tmp;
			(*particle).LifeTime = 0;
			// Starting color, size and frame come from keyframe 0; NextKeyFrame measures from
			// these values to keyframe 1.
			tmp = 1.0f - random.NextFloat() * 2.0f;
			(*particle).ColorR = description.KeyFrames[0].Color.R + description.KeyFrames[0].ColorVariance.R * tmp;
			tmp = 1.0f - random.NextFloat() * 2.0f;
			(*particle).ColorG = description.KeyFrames[0].Color.G + description.KeyFrames[0].ColorVariance.G * tmp;
			tmp = 1.0f - random.NextFloat() * 2.0f;
			(*particle).ColorB = description.KeyFrames[0].Color.B + description.KeyFrames[0].ColorVariance.B * tmp;
			tmp = 1.0f - random.NextFloat() * 2.0f;
			(*particle).ColorA = description.KeyFrames[0].Color.A + description.KeyFrames[0].ColorVariance.A * tmp;
			tmp = 1.0f - random.NextFloat() * 2.0f;
			(*particle).SizeX = description.KeyFrames[0].Size.X + description.KeyFrames[0].SizeVariance.X * tmp;
			tmp = 1.0f - random.NextFloat() * 2.0f;
			(*particle).Frame = description.KeyFrames[0].Frame + description.KeyFrames[0].FrameVariance * tmp;
			// Replaced by NextKeyFrame whenever that call gets past its end check.
			tmp = 1.0f - random.NextFloat() * 2.0f;
			(*particle).FrameSpeed = description.FrameSpeed + description.FrameSpeedVariance * tmp;
		}

		/// <summary>
		/// Existing particles age first and new ones are appended after, so newborns are not aged
		/// by the full frame.
		/// </summary>
		public override unsafe void Update(Layer layer, Evtero.Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
		{
			// Milliseconds to seconds: 16 ms becomes 0.016 s.
			float realFrameTime = frameTime * 0.001f;
			fixed (byte* data = layer.ParticlesData)
			{
				Particle5488712 * particles = (Particle5488712*)data;
				Layer birthLayer = layer.BirthLayer;
				Emitter description = layer.Emitter;
				EmitterContext[] emitters = layer.EmitterContexts;
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// Time that went below zero is dropped: 0.005 s left with a 0.016 s frame
					// loses 0.011 s.
					if (!ProcessLifeTime(&particles[i], realFrameTime))
					{
						if (!NextKeyFrame(random, layer, &particles[i]))
						{
							// Filling slot i with the last particle keeps the array dense without
							// shifting.
							birthLayer.RemoveEmitter(i);
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							particles[i].LifeTime += realFrameTime;
						}
						// After a keyframe change ProcessLifeTime takes again the frame time given
						// back above, so the particle ages once this frame; after a removal, slot i
						// now holds the former last particle.
						i--;
						continue;
					}
					else
					{
						StepParticle(description, &particles[i], realFrameTime);
					}
					// The continue above skips this, so only particles that stepped this frame
					// copy their absolute position into birth-layer context i.
					birthLayer.EmitterContexts[i].Position = particles[i].EmitPosition + particles[i].Position;
				}
				// Clamping to Capacity keeps ParticlesCount at or below Capacity while appending.
				uint limit = (uint)description.ParticleLimit;
				if (limit > layer.Capacity)
				{
					limit = layer.Capacity;
				}
				// Queued bursts are spent now; whatever the limit blocks stays in
				// EmitParticleCount for a later frame. Burst particles are not stepped this frame.
				for (int i = 0; i < layer.EmittersCount; i++)
				{
					while (emitters[i].EmitParticleCount > 0 && layer.ParticlesCount < limit)
					{
						InitParticle(random, layer, in emitters[i].Position, origin, transform, &particles[layer.ParticlesCount]);
						NextKeyFrame(random, layer, &particles[layer.ParticlesCount]);
						// Every appended particle gets a matching birth-layer emitter at its
						// starting absolute position.
						birthLayer.AddEmitter(particles[layer.ParticlesCount].EmitPosition + particles[layer.ParticlesCount].Position);
						layer.ParticlesCount++;
						emitters[i].EmitParticleCount--;
					}
				}
				// EmissionRate acts as the seconds between particles; 0 or less turns timed
				// emission off.
				float emissionRate = description.EmissionRate;
				if (emissionRate > 0)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						float cur = (emitters[i].ElapsedTime += realFrameTime);
						// A context that failed its probability roll never emits over time.
						if (cur < 0) continue;
						// Duration -1 means no end; otherwise emission stops once ElapsedTime
						// passes Duration.
						if (description.Duration == -1 || cur <= description.Duration)
						{
							// EmitCount carries unspent time: rate 0.01, carry 0.004 and a 0.016 s
							// frame give used 0.020, which makes two particles pre-aged 0.010 s
							// and 0 s and leaves a carry of 0.
							float used = emitters[i].EmitCount + realFrameTime;
							while (used >= emissionRate && layer.ParticlesCount < limit)
							{
								used -= emissionRate;
								InitParticle(random, layer, in emitters[i].Position, origin, transform, &particles[layer.ParticlesCount]);
								NextKeyFrame(random, layer, &particles[layer.ParticlesCount]);
								// Pre-aging by the rest of the frame spreads births over it. A
								// particle whose first segment is shorter than that time is not
								// appended, so the next one reuses its slot.
								if (ProcessLifeTime(&particles[layer.ParticlesCount], used))
								{
									StepParticle(description, &particles[layer.ParticlesCount], used);
									birthLayer.AddEmitter(particles[layer.ParticlesCount].EmitPosition + particles[layer.ParticlesCount].Position);
									layer.ParticlesCount++;
								}
							}
							// Reached only when the limit stopped the loop; cutting 0.035 to 0.005
							// with rate 0.01 keeps the backlog under one interval.
							if (used >= emissionRate)
							{
								used %= emissionRate;
							}
							emitters[i].EmitCount = used;
						}
					}
				}
			}
		}

		/// <summary>
		/// LifeTime is the time left in the current keyframe segment; exactly 0 still counts as
		/// alive.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle5488712* particle, float timeInSeconds)
		{
			(*particle).LifeTime -= timeInSeconds;
			return (*particle).LifeTime >= 0;
		}

		/// <summary>
		/// Sums accelerations, updates the velocity and damps it, then moves with the new velocity
		/// and advances color, size and frame by the rates NextKeyFrame set.
		/// </summary>
		protected unsafe void StepParticle(Emitter description, Particle5488712* particle, float timeInSeconds)
		{
			Vector2D force = Vector2D.Zero;
			// Radial and tangential terms need a direction from the emit point, so they are
			// skipped at a zero offset; (y, -x) is that direction turned a quarter turn.
			if ((*particle).Position.X != 0 || (*particle).Position.Y != 0)
			{
				Vector2D.Normalize(in (*particle).Position, out Vector2D accel);
				Vector2D tanAccel = new Vector2D(accel.Y, -accel.X);
				accel.X *= (*particle).RadialAccel;
				accel.Y *= (*particle).RadialAccel;
				tanAccel.X *= (*particle).TangentialAccel;
				tanAccel.Y *= (*particle).TangentialAccel;

				force.X = accel.X + tanAccel.X;
				force.Y = accel.Y + tanAccel.Y;
			}
			force.X += description.Gravity.X;
			force.Y += description.Gravity.Y;
			Vector2D normalizedPosition;
			// The offset mapped into TurbulenceArea as coordinates from 0 to 1; the map is sampled
			// only inside.
			normalizedPosition.X = ((*particle).Position.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
			normalizedPosition.Y = ((*particle).Position.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;
			if (normalizedPosition.X >= 0 && normalizedPosition.Y >= 0 && normalizedPosition.X < 1 && normalizedPosition.Y < 1)
			{
				byte* lookup = (byte*)(void*)description.TurbulenceMapImage;
				// Row-major byte lookup with truncated column and row; the byte scales to an angle
				// from 0 to 2π, and that angle's unit vector times TurbulenceForce is added.
				lookup += (int)(normalizedPosition.X * description.TurbulenceMapImageSize.Width) + (int)(normalizedPosition.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width;
				Evtero.Utils.MathHelper.CosSin(*lookup / 255.0f * 6.28318548f, out normalizedPosition.X, out normalizedPosition.Y);
				Vector2D.Multiply(in normalizedPosition, description.TurbulenceForce, out normalizedPosition);
				Vector2D.Add(in force, in normalizedPosition, out force);
			}
			float mpDeltaX = description.MagneticPoint.X - (*particle).Position.X;
			float mpDeltaY = description.MagneticPoint.Y - (*particle).Position.Y;
			if (mpDeltaX != 0 || mpDeltaY != 0)
			{
				// The pull grows linearly with distance from MagneticPoint, measured against the
				// emit-relative offset.
				force.X += mpDeltaX * description.MagneticForce;
				force.Y += mpDeltaY * description.MagneticForce;
			}
			(*particle).Direction.X += force.X * timeInSeconds;
			(*particle).Direction.Y += force.Y * timeInSeconds;
			// Viscosity is raised to the number of whole milliseconds in the step: 0.99 over 0.016
			// s gives 0.99^16, about 0.85.
			float visDelta = Evtero.Utils.MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000.0f));
			(*particle).Direction.X *= visDelta;
			(*particle).Direction.Y *= visDelta;
			(*particle).Position.X += (*particle).Direction.X * timeInSeconds;
			(*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
			(*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
			(*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
			(*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
			(*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
			(*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
			(*particle).Frame += timeInSeconds * (*particle).FrameSpeed;
		}

		/// <summary>
		/// Starts the segment from KeyFrameIndex to the next keyframe. Its length comes from the
		/// starting keyframe, and each flagged channel gets a per-second rate that reaches the
		/// target value plus variance as LifeTime runs out.
		/// </summary>
		protected unsafe bool NextKeyFrame(Evtero.Utils.XorshiftRandom random, Layer layer, Particle5488712* particle)
		{
			// Fewer than two keyframes end the particle; otherwise Loopback restarts it from
			// keyframe 0 with its current values, not fresh ones.
			if ((*particle).KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1)
			{
				if (layer.Emitter.Loopback && layer.Emitter.KeyFrames.Length >= 2)
				{
					(*particle).KeyFrameIndex = 0;
				}
				else
				{
					return false;
				}
			}
			ParticlesFlags flags;
			float inv;
			fixed (KeyFrame* original = &layer.Emitter.KeyFrames[(*particle).KeyFrameIndex])
			{
				// The starting keyframe's flags choose which channels change over this segment.
				flags = original->UpdateFlags;
				(*particle).LifeTime = (original->LifeTime + original->LifeTimeVariance* random.NextFloat());
			}
			// ColorR going from 0.2 to a target of 1.0 over 2 s gives inv 0.5 and DeltaColorR 0.4
			// per second.
			inv = 1.0f / (*particle).LifeTime;
			(*particle).KeyFrameIndex++;
			fixed (KeyFrame* target = &layer.Emitter.KeyFrames[(*particle).KeyFrameIndex])
			{
				// An unflagged channel gets rate 0 and holds its value.
				if ((flags & ParticlesFlags.ColorR) != 0)
				{
					float tvar = 1.0f - random.NextFloat() * 2.0f;
					float end = target->Color.R;
					float orig = (*particle).ColorR;
					(*particle).DeltaColorR = ( end + (target->ColorVariance.R * tvar) - orig) * inv;
				}
				else
				{
					(*particle).DeltaColorR = 0;
				}
				if ((flags & ParticlesFlags.ColorG) != 0)
				{
					float tvar = 1.0f - random.NextFloat() * 2.0f;
					float end = target->Color.G;
					float orig = (*particle).ColorG;
					(*particle).DeltaColorG = (end + (target->ColorVariance.G * tvar) - orig) * inv;
				}
				else
				{
					(*particle).DeltaColorG = 0;
				}
				if ((flags & ParticlesFlags.ColorB) != 0)
				{
					float tvar = 1.0f - random.NextFloat() * 2.0f;
					float end = target->Color.B;
					float orig = (*particle).ColorB;
					(*particle).DeltaColorB = (end + (target->ColorVariance.B * tvar) - orig) * inv;
				}
				else
				{
					(*particle).DeltaColorB = 0;
				}
				if ((flags & ParticlesFlags.ColorA) != 0)
				{
					float tvar = 1.0f - random.NextFloat() * 2.0f;
					float end = target->Color.A;
					float orig = (*particle).ColorA;
					(*particle).DeltaColorA = (end + (target->ColorVariance.A * tvar) - orig) * inv;
				}
				else
				{
					(*particle).DeltaColorA = 0;
				}
				if ((flags & ParticlesFlags.SizeX) != 0)
				{
					float tvar = 1.0f - (float)random.NextDouble() * 2.0f;
					float end = target->Size.X;
					float orig = (*particle).SizeX;
					(*particle).DeltaSizeX = ((end + (target->SizeVariance.X * tvar)) - orig) * inv;
				}
				else
				{
					(*particle).DeltaSizeX = 0;
				}
				// When unflagged, Frame still advances at the emitter's base FrameSpeed instead of
				// stopping.
				if ((flags & ParticlesFlags.Frame) != 0)
				{
					float tvar = 1.0f - random.NextFloat() * 2.0f;
					float end = target->Frame;
					float orig = (*particle).Frame;
					(*particle).FrameSpeed = (end + (target->FrameVariance * tvar) - orig) * inv;
				}
				else
				{
					(*particle).FrameSpeed = layer.Emitter.FrameSpeed;
				}
			}
			return true;
		}

		public LayerUpdater22266877() { }
	}
}
