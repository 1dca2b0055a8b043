/*
 * Ages, moves and retires one layer's particles each frame, then spawns burst and rate-based
 * particles, all in place on the pinned ParticlesData buffer read as Particle7848008 slots. A
 * retired particle's world position goes to the death layer. Each live particle is also tied to an
 * emitter context in the birth layer. AddEmitter is called whenever a particle is committed and
 * RemoveEmitter when one is retired, and each stepped particle writes its world position into the
 * birth context at its own index. Spawning runs InitParticle for the start state and then
 * NextKeyFrame, which sets the first segment's lifetime and per-second property deltas.
 */
using Evtero;
using Evtero.Content;
using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater24626175 : LayerUpdater
	{
		public unsafe override int ParticleSize
		{
			get
			{
				return sizeof(Particle7848008);
			}
		}
		
		/// <summary>
		/// Sets the start state with draws in a fixed order; Position is an offset from
		/// EmitPosition and is the only part transform touches, through its A, B, C and D terms.
		/// LifeTime and the deltas are finished by NextKeyFrame.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, in Vector2D position, in Vector2D origin, in Matrix2D transform, Particle7848008* particle)
		{
			Emitter description = layer.Emitter;

			particle->KeyFrameIndex = 0;

			particle->EmitPosition.X = position.X;
			particle->EmitPosition.Y = position.Y;

			Vector2D vector1;
			vector1.X = random.NextFloat();
			vector1.Y = random.NextFloat();
			Vector2D temp;
			description.Function(in vector1, description.PositionVariance, out temp);
			temp.X += description.EmitterPosition.X - origin.X;
			temp.Y += description.EmitterPosition.Y - origin.Y;
			particle->Position.X = transform.A * temp.X + transform.B * temp.Y;
			particle->Position.Y = transform.C * temp.X + transform.D * temp.Y;

			// 1 - 2*draw centers each sampled value on its base: Speed 50, SpeedVariance 10 and a
			// draw of 0.75 give 45.
			float tempCapacity = 1.0f - random.NextFloat() * 2.0f;
			float x;
			float y;
			MathHelper.CosSin(MathHelper.ToRadians(description.Angle + description.AngleVariance * tempCapacity), out x, out y);
			particle->Direction.X = transform.A * x + transform.B * y;
			particle->Direction.Y = transform.C * x + transform.D * y;

			tempCapacity = 1.0f - random.NextFloat() * 2.0f;
			float tempSpeed = description.Speed + description.SpeedVariance * tempCapacity;
			particle->Direction.X *= tempSpeed;
			particle->Direction.Y *= tempSpeed;

			tempCapacity = 1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel = description.RadialAccel + description.RadialAccelVariance * tempCapacity;

			tempCapacity = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = description.TangentialAccel + description.TangentialAccelVariance * tempCapacity;

			particle->LifeTime = 0.0f;
			// Start values read keyframe 0, so KeyFrames must not be empty.
			tempCapacity = 1.0f - random.NextFloat() * 2.0f; particle->ColorR = description.KeyFrames[0].Color.R + description.KeyFrames[0].ColorVariance.R * tempCapacity;
			tempCapacity = 1.0f - random.NextFloat() * 2.0f; particle->ColorG = description.KeyFrames[0].Color.G + description.KeyFrames[0].ColorVariance.G * tempCapacity;
			tempCapacity = 1.0f - random.NextFloat() * 2.0f; particle->ColorB = description.KeyFrames[0].Color.B + description.KeyFrames[0].ColorVariance.B * tempCapacity;
			tempCapacity = 1.0f - random.NextFloat() * 2.0f; particle->ColorA = description.KeyFrames[0].Color.A + description.KeyFrames[0].ColorVariance.A * tempCapacity;
			tempCapacity = 1.0f - random.NextFloat() * 2.0f; particle->SizeX = description.KeyFrames[0].Size.X + description.KeyFrames[0].SizeVariance.X * tempCapacity;
			tempCapacity = 1.0f - random.NextFloat() * 2.0f; particle->SizeY = description.KeyFrames[0].Size.Y + description.KeyFrames[0].SizeVariance.Y * tempCapacity;
			tempCapacity = 1.0f - random.NextFloat() * 2.0f; particle->Rotate = description.KeyFrames[0].Rotate + description.KeyFrames[0].RotateVariance * tempCapacity;
			tempCapacity = 1.0f - random.NextFloat() * 2.0f; particle->Frame = description.KeyFrames[0].Frame + description.KeyFrames[0].FrameVariance * tempCapacity;
			tempCapacity = 1.0f - random.NextFloat() * 2.0f; particle->FrameSpeed = description.FrameSpeed + description.FrameSpeedVariance * tempCapacity;
		}
		
		/// <summary>
		/// The buffer stays pinned throughout because the helpers take raw pointers; frameTime is
		/// in milliseconds.
		/// </summary>
		public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
		{
			float timeInSeconds = frameTime * 0.001f;

			fixed (byte* pointer = layer.ParticlesData)
			{
				Particle7848008* particles = (Particle7848008*)(pointer + 0);
				// Both linked layers are read once; the birth layer's EmitterContexts are indexed
				// by particle slot below.
				Layer layerBirthInv = layer.BirthLayer;
				Layer layerDeathInv = layer.DeathLayer;
				Emitter description = layer.Emitter;
				for (int index = 0; index < layer.ParticlesCount; index++)
				{
					if (ProcessLifeTime(&particles[index], timeInSeconds))
					{
						StepParticle(description, &particles[index], timeInSeconds);
					}
					else
					{
						if (!NextKeyFrame(random, layer, &particles[index]))
						{
							// The birth context is removed before the swap, while index still
							// names the retiring particle; the death layer then gets its world
							// position.
							layerBirthInv.RemoveEmitter(index);
							layerDeathInv.AddEmitter(particles[index].EmitPosition + particles[index].Position);
							// Swap-remove moves the last particle into this slot, so for the index
							// write below to name the right particle, the birth layer's contexts
							// have to follow the same move.
							particles[index] = particles[--layer.ParticlesCount];
						}
						else
							particles[index].LifeTime += timeInSeconds;
						// Undoes the loop increment so the same slot runs again. For a particle
						// that just moved keyframe, this spends this frame's time, given back
						// above, once against its new lifetime.
						index--;
						// Skipping the write below means a birth context moves only after its
						// particle has been stepped.
						continue;
					}

					// Position is spawn point plus offset, the same sum AddEmitter received when
					// the particle was committed.
					layerBirthInv.EmitterContexts[index].Position = particles[index].EmitPosition + particles[index].Position;
				}
				
				EmitterContext[] layerEmissionContexts = layer.EmitterContexts;
				// ParticleLimit is clamped to Capacity after the uint cast, so a negative limit
				// becomes Capacity.
				uint layerParticleLimit = (uint)(description.ParticleLimit);
				if (layerParticleLimit > layer.Capacity)
					layerParticleLimit = layer.Capacity;

				for (int i = 0; i < layer.EmittersCount; i++)
				{
					// Pending burst counts beyond the limit wait for later frames; burst particles
					// get no step this frame.
					while (layerEmissionContexts[i].EmitParticleCount > 0 && layer.ParticlesCount < layerParticleLimit)
					{
						InitParticle(random, layer, layerEmissionContexts[i].Position, origin, transform, &particles[layer.ParticlesCount]);
						// The result is not checked, so a one-keyframe emitter still commits the
						// particle with LifeTime 0; it is retired on the next Update that has
						// elapsed time.
						NextKeyFrame(random, layer, &particles[layer.ParticlesCount]);
						// AddEmitter comes before the count increment, pairing the new birth
						// context with slot ParticlesCount.
						layerBirthInv.AddEmitter(particles[layer.ParticlesCount].EmitPosition + particles[layer.ParticlesCount].Position);
						layer.ParticlesCount++;
						layerEmissionContexts[i].EmitParticleCount--;
					}
				}
				
				// EmissionRate is the interval in seconds between particles; zero or less turns
				// this path off.
				float rate = description.EmissionRate;
				if (rate > 0.0f)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						float elapsedTime = layerEmissionContexts[i].ElapsedTime += timeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0) continue;
						// Duration -1 lets a context emit with no end.
						if (description.Duration == -1f || elapsedTime <= description.Duration)
						{
							// Leftover time is banked in EmitCount: rate 0.05, EmitCount 0.01 and
							// a 100 ms frame give 0.11, spawning particles aged 0.06 and 0.01 and
							// banking 0.01.
							float totalTime = layerEmissionContexts[i].EmitCount + timeInSeconds;
							while (totalTime >= rate && layer.ParticlesCount < layerParticleLimit)
							{
								totalTime -= rate;
								InitParticle(random, layer, layerEmissionContexts[i].Position, origin, transform, &particles[layer.ParticlesCount]);
								NextKeyFrame(random, layer, &particles[layer.ParticlesCount]);
								// Each spawn is aged by the time remaining after it, so earlier
								// spawns have moved further.
								if (ProcessLifeTime(&particles[layer.ParticlesCount], totalTime))
								{
									StepParticle(description, &particles[layer.ParticlesCount], totalTime);
									// Only survivors get a birth context, matching the count
									// increment; a particle dead on arrival leaves no context, and
									// its slot is reused.
									layerBirthInv.AddEmitter(particles[layer.ParticlesCount].EmitPosition + particles[layer.ParticlesCount].Position);
									layer.ParticlesCount++;
								}
							}

							// True only when the limit ended the loop; the modulo drops the
							// backlog instead of spending it once room frees.
							if (totalTime >= rate) totalTime %= rate;
							layerEmissionContexts[i].EmitCount = totalTime;
						}
					}
				}
			}
		}
		
		protected unsafe bool ProcessLifeTime(Particle7848008* particle, float timeInSeconds)
		{
			particle->LifeTime -= timeInSeconds;
			return particle->LifeTime >= 0.0f;
		}

		/// <summary>
		/// Position moves with the velocity already updated and damped in this step.
		/// </summary>
		protected unsafe void StepParticle(Emitter description, Particle7848008* particle, float timeInSeconds)
		{
			Vector2D vector1 = Vector2D.Zero;
			// Radial and tangential acceleration need a direction from the spawn point, so a
			// particle at offset zero gets none; (y, -x) is the radial unit turned a quarter turn.
			if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
			{
				Vector2D vector2;
				Vector2D.Normalize(in particle->Position, out vector2);
				Vector2D vector3 = new Vector2D(vector2.Y, -vector2.X);

				vector2.X *= particle->RadialAccel;
				vector2.Y *= particle->RadialAccel;

				vector3.X *= particle->TangentialAccel;
				vector3.Y *= particle->TangentialAccel;

				vector1.X = vector2.X + vector3.X;
				vector1.Y = vector2.Y + vector3.Y;
			}

			vector1.X += description.Gravity.X;
			vector1.Y += description.Gravity.Y;

			Vector2D dst;
			// Coordinates from 0 to 1 inside TurbulenceArea pick a pixel; a zero width or height
			// gives infinite or NaN values that fail the test.
			dst.X = (particle->Position.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
			dst.Y = (particle->Position.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;
			if (dst.X >= 0.0f && dst.Y >= 0.0f && dst.X < 1.0f && dst.Y < 1.0f)
			{
				unsafe
				{
					byte* ptr = (byte*)(void*)description.TurbulenceMapImage;
					// The map is one byte per pixel in rows of TurbulenceMapImageSize.Width; 0 to
					// 255 spans a full turn, so 128 gives about 3.15 radians.
					ptr += (int)(dst.X * description.TurbulenceMapImageSize.Width) + (int)(dst.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width;
					MathHelper.CosSin((*ptr / 255.0f) * 6.2831855f, out dst.X, out dst.Y);
					Vector2D.Multiply(in dst, description.TurbulenceForce, out dst);
					Vector2D.Add(in vector1, in dst, out vector1);
				}
			}
			
			float tempVectorX = description.MagneticPoint.X - particle->Position.X;
			float tempVectorY = description.MagneticPoint.Y - particle->Position.Y;
			if (tempVectorX != 0.0f || tempVectorY != 0.0f)
			{
				vector1.X += tempVectorX * description.MagneticForce;
				vector1.Y += tempVectorY * description.MagneticForce;
			}

			particle->Direction.X += vector1.X * timeInSeconds;
			particle->Direction.Y += vector1.Y * timeInSeconds;

			// Viscosity is applied once per whole millisecond: 0.98 over 10 ms gives about 0.82,
			// and steps under 1 ms use exponent 0.
			float tempPow = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000.0f));
			particle->Direction.X *= tempPow;
			particle->Direction.Y *= tempPow;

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
		}

		/// <summary>
		/// Draws the new segment's lifetime from the current keyframe, advances KeyFrameIndex, then
		/// sets deltas that carry each flagged property to the next keyframe's sampled value; false
		/// tells Update to retire the particle.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle7848008* particle)
		{
			// Fewer than two keyframes end the particle, since the segment reads index plus one.
			if (particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1)
			{
				// On loop the index returns to 0, so current values head toward keyframe 1 without
				// snapping to keyframe 0.
				if (layer.Emitter.Loopback && layer.Emitter.KeyFrames.Length >= 2)
					particle->KeyFrameIndex = 0;
				else
					return false;
			}

			ParticlesFlags layerUpdateFlags;
			#pragma warning disable
			fixed (KeyFrame* keyFramePtr = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
			{
				layerUpdateFlags = keyFramePtr->UpdateFlags;
				// Unlike the other samples, lifetime adds the draw directly rather than 1 -
				// 2*draw.
				particle->LifeTime = keyFramePtr->LifeTime + keyFramePtr->LifeTimeVariance * random.NextFloat();
			}
			#pragma warning restore

			// Deltas divide the change by this lifetime: SizeX going from 4 to 10 over 3 seconds
			// gives DeltaSizeX 2 per second.
			float tempLifeTime = 1.0f / particle->LifeTime;
			particle->KeyFrameIndex++;
			fixed (KeyFrame* keyFramePtr2 = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
			{
				float tempRandomVariance;
				// Flags are read from the starting keyframe and targets from the next one; an
				// unflagged property gets delta 0 and stays put.
				if ((layerUpdateFlags & ParticlesFlags.ColorR) != 0)
				{
					tempRandomVariance = 1.0f - random.NextFloat() * 2.0f;
					float red = keyFramePtr2->Color.R + keyFramePtr2->ColorVariance.R * tempRandomVariance;
					particle->DeltaColorR = (red - particle->ColorR) * tempLifeTime;
				}
				else
				{
					particle->DeltaColorR = 0.0f;
				}

				if ((layerUpdateFlags & ParticlesFlags.ColorG) != 0)
				{
					tempRandomVariance = 1.0f - random.NextFloat() * 2.0f;
					float green = keyFramePtr2->Color.G + keyFramePtr2->ColorVariance.G * tempRandomVariance;
					particle->DeltaColorG = (green - particle->ColorG) * tempLifeTime;
				}
				else
				{
					particle->DeltaColorG = 0.0f;
				}

				if ((layerUpdateFlags & ParticlesFlags.ColorB) != 0)
				{
					tempRandomVariance = 1.0f - random.NextFloat() * 2.0f;
					float blue = keyFramePtr2->Color.B + keyFramePtr2->ColorVariance.B * tempRandomVariance;
					particle->DeltaColorB = (blue - particle->ColorB) * tempLifeTime;
				}
				else
				{
					particle->DeltaColorB = 0.0f;
				}

				if ((layerUpdateFlags & ParticlesFlags.ColorA) != 0)
				{
					tempRandomVariance = 1.0f - random.NextFloat() * 2.0f;
					float alpha = keyFramePtr2->Color.A + keyFramePtr2->ColorVariance.A * tempRandomVariance;
					particle->DeltaColorA = (alpha - particle->ColorA) * tempLifeTime;
				}
				else
				{
					particle->DeltaColorA = 0.0f;
				}

				if ((layerUpdateFlags & ParticlesFlags.SizeX) != 0)
				{
					tempRandomVariance = 1.0f - (float)random.NextDouble() * 2.0f;
					particle->DeltaSizeX = (keyFramePtr2->Size.X + keyFramePtr2->SizeVariance.X * tempRandomVariance - particle->SizeX) * tempLifeTime;
				}
				else
				{
					particle->DeltaSizeX = 0.0f;
				}

				if ((layerUpdateFlags & ParticlesFlags.SizeY) != 0)
				{
					tempRandomVariance = 1.0f - (float)random.NextDouble() * 2.0f;
					particle->DeltaSizeY = (keyFramePtr2->Size.Y + keyFramePtr2->SizeVariance.Y * tempRandomVariance - particle->SizeY) * tempLifeTime;
				}
				else
				{
					particle->DeltaSizeY = 0.0f;
				}

				if ((layerUpdateFlags & ParticlesFlags.Rotate) != 0)
				{
					tempRandomVariance = 1.0f - random.NextFloat() * 2.0f;
					particle->DeltaRotate = (keyFramePtr2->Rotate + keyFramePtr2->RotateVariance * tempRandomVariance - particle->Rotate) * tempLifeTime;
				}
				else
				{
					particle->DeltaRotate = 0.0f;
				}

				// Without the Frame flag, FrameSpeed returns to the emitter's base value, dropping
				// the variance InitParticle drew.
				if ((layerUpdateFlags & ParticlesFlags.Frame) != 0)
				{
					tempRandomVariance = 1.0f - random.NextFloat() * 2.0f;
					particle->FrameSpeed = (keyFramePtr2->Frame + keyFramePtr2->FrameVariance * tempRandomVariance - particle->Frame) * tempLifeTime;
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
