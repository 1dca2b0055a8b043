/*
 * Advances one layer's particles with per-frame aging, keyframe segments, physics and emission,
 * and hands each particle that ends to the layer's death layer. When NextKeyFrame finds no next
 * keyframe, Update adds an emitter to deathLayer at that particle's final absolute position and
 * fills its slot with the last particle. New particles come from queued bursts and from timed
 * emission; InitParticle builds each one and NextKeyFrame gives it its first segment. Nothing is
 * added to another layer at birth or while a particle lives.
 */
namespace Evtero.Particles.Emotion
{
	public class LayerUpdater22266878 : LayerUpdater
	{
		/// <summary>
		/// Bytes per record in layer.ParticlesData.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle5488712);

		/// <summary>
		/// Builds a particle at an emit point with LifeTime 0; the caller's NextKeyFrame call then
		/// gives it its first segment.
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
			// Function shapes the two raw draws, using PositionVariance, into the spawn offset.
			description.Function(in rawPosition, in description.PositionVariance, out customPosition);
			customPosition.X += description.EmitterPosition.X - origin.X;
			customPosition.Y += description.EmitterPosition.Y - origin.Y;
			(*particle).Position.X = transform.A * customPosition.X + transform.B * customPosition.Y;
			(*particle).Position.Y = transform.C * customPosition.X + transform.D * customPosition.Y;
			// The heading angle in degrees is sampled as Angle ± AngleVariance and turned by the
			// transform's linear part, like the position.
			float tmp = 1.0f - random.NextFloat() * 2.0f;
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
			// Each channel starts at keyframe 0's value ± its variance, with its own draw.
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
			tmp = 1.0f - random.NextFloat() * 2.0f;
			(*particle).FrameSpeed = description.FrameSpeed + description.FrameSpeedVariance * tmp;
		}

		/// <summary>
		/// Existing particles are aged and stepped before any emission, so this frame's newborns
		/// are not aged by the whole frame time.
		/// </summary>
		public override unsafe void Update(Layer layer, Evtero.Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
		{
			// frameTime arrives in milliseconds.
			float realFrameTime = frameTime * 0.001f;
			fixed (byte* data = layer.ParticlesData)
			{
				Particle5488712 * particles = (Particle5488712*)data;
				// Particles that end are handed to deathLayer.
				Layer deathLayer = layer.DeathLayer;
				Emitter description = layer.Emitter;
				EmitterContext[] emitters = layer.EmitterContexts;
				// The bound is re-read on every pass because removals shrink ParticlesCount.
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					if (!ProcessLifeTime(&particles[i], realFrameTime))
					{
						if (!NextKeyFrame(random, layer, &particles[i]))
						{
							// The death-layer emitter is placed at the absolute position,
							// EmitPosition plus offset, before the last particle overwrites the
							// slot.
							deathLayer.AddEmitter(particles[i].EmitPosition + particles[i].Position);
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// The negative remainder, e.g. -0.004 s, is lost, and the new segment
							// starts at its full length.
							particles[i].LifeTime += realFrameTime;
						}
						// Revisits slot i: either the same particle on its new keyframe, which is
						// given back the frame time above so it ages by it once, or the particle
						// swapped in from the end.
						i--;
					}
					else
					{
						StepParticle(description, &particles[i], realFrameTime);
					}
				}
				// The limit is ParticleLimit clamped to Capacity, and both emission paths stop at
				// it.
				uint limit = (uint)description.ParticleLimit;
				if (limit > layer.Capacity)
				{
					limit = layer.Capacity;
				}
				for (int i = 0; i < layer.EmittersCount; i++)
				{
					// Bursts ignore EmissionRate and Duration and are spent now up to the limit;
					// the rest stays queued.
					while (emitters[i].EmitParticleCount > 0 && layer.ParticlesCount < limit)
					{
						InitParticle(random, layer, in emitters[i].Position, origin, transform, &particles[layer.ParticlesCount]);
						NextKeyFrame(random, layer, &particles[layer.ParticlesCount]);
						// Burst particles start unstepped, at their spawn offset.
						layer.ParticlesCount++;
						emitters[i].EmitParticleCount--;
					}
				}
				float emissionRate = description.EmissionRate;
				if (emissionRate > 0)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						// ElapsedTime counts up per context; a Duration of -1 never stops
						// emission.
						float cur = (emitters[i].ElapsedTime += realFrameTime);
						// A context that failed its probability roll never emits over time.
						if (cur < 0) continue;
						if (description.Duration == -1 || cur <= description.Duration)
						{
							// Carry example: rate 0.05 and a carry of 0.03 with a 0.016 s frame
							// give 0.046, which is under the rate, so no particle is made and the
							// carry becomes 0.046.
							float used = emitters[i].EmitCount + realFrameTime;
							while (used >= emissionRate && layer.ParticlesCount < limit)
							{
								used -= emissionRate;
								InitParticle(random, layer, in emitters[i].Position, origin, transform, &particles[layer.ParticlesCount]);
								NextKeyFrame(random, layer, &particles[layer.ParticlesCount]);
								// A newborn whose first segment is shorter than the leftover time
								// is never counted, and the next one overwrites its slot.
								if (ProcessLifeTime(&particles[layer.ParticlesCount], used))
								{
									StepParticle(description, &particles[layer.ParticlesCount], used);
									layer.ParticlesCount++;
								}
							}
							// True only when the limit ended the loop; taking the remainder modulo
							// the rate keeps the backlog under one interval.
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
		/// Counts the segment down; a negative result means the segment is over.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle5488712* particle, float timeInSeconds)
		{
			(*particle).LifeTime -= timeInSeconds;
			return (*particle).LifeTime >= 0;
		}

		/// <summary>
		/// Order of integration: forces, then velocity, then viscosity, then position with the
		/// updated velocity; color, size and frame move linearly.
		/// </summary>
		protected unsafe void StepParticle(Emitter description, Particle5488712* particle, float timeInSeconds)
		{
			Vector2D force = Vector2D.Zero;
			// An offset of (0, 0) has no direction, so the radial and tangential pulls are skipped
			// there.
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
			// Both coordinates must fall in [0, 1) for a map lookup to happen.
			normalizedPosition.X = ((*particle).Position.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
			normalizedPosition.Y = ((*particle).Position.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;
			if (normalizedPosition.X >= 0 && normalizedPosition.Y >= 0 && normalizedPosition.X < 1 && normalizedPosition.Y < 1)
			{
				byte* lookup = (byte*)(void*)description.TurbulenceMapImage;
				lookup += (int)(normalizedPosition.X * description.TurbulenceMapImageSize.Width) + (int)(normalizedPosition.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width;
				// The angle grows by 2π/255 per byte step, so 0 points along +x.
				Evtero.Utils.MathHelper.CosSin(*lookup / 255.0f * 6.28318548f, out normalizedPosition.X, out normalizedPosition.Y);
				Vector2D.Multiply(in normalizedPosition, description.TurbulenceForce, out normalizedPosition);
				Vector2D.Add(in force, in normalizedPosition, out force);
			}
			float mpDeltaX = description.MagneticPoint.X - (*particle).Position.X;
			float mpDeltaY = description.MagneticPoint.Y - (*particle).Position.Y;
			if (mpDeltaX != 0 || mpDeltaY != 0)
			{
				// The force is the offset to MagneticPoint times MagneticForce, so it is zero at
				// the point.
				force.X += mpDeltaX * description.MagneticForce;
				force.Y += mpDeltaY * description.MagneticForce;
			}
			(*particle).Direction.X += force.X * timeInSeconds;
			(*particle).Direction.Y += force.Y * timeInSeconds;
			// Damping counts whole milliseconds, truncated: 0.0155 s counts as 15.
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
		/// Returns false when the particle is on the last keyframe and Loopback is off or there are
		/// fewer than two keyframes.
		/// </summary>
		protected unsafe bool NextKeyFrame(Evtero.Utils.XorshiftRandom random, Layer layer, Particle5488712* particle)
		{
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
				// The segment length is the start keyframe's LifeTime plus LifeTimeVariance times
				// a draw.
				flags = original->UpdateFlags;
				(*particle).LifeTime = (original->LifeTime + original->LifeTimeVariance* random.NextFloat());
			}
			// inv turns a total change into a per-second rate over LifeTime.
			inv = 1.0f / (*particle).LifeTime;
			(*particle).KeyFrameIndex++;
			// The target is the next keyframe; after the increment the particle sits on it for the
			// following call.
			fixed (KeyFrame* target = &layer.Emitter.KeyFrames[(*particle).KeyFrameIndex])
			{
				// Each flagged channel aims at the target value ± variance; unflagged channels get
				// rate 0.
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
				// Frame is set as a speed, so without the flag it keeps running at
				// layer.Emitter.FrameSpeed.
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
			// The particle continues with its LifeTime and rates set.
			return true;
		}

		public LayerUpdater22266878() { }
	}
}
