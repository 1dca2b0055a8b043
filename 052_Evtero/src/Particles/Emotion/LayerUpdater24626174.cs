/*
 * Advances one layer's particles each frame and emits new ones, reading the pinned ParticlesData
 * buffer as a packed array of Particle7848008. Update first ages every live particle. Time is
 * spent from its current keyframe segment and StepParticle moves it. When a segment ends,
 * NextKeyFrame either starts the next one or the particle is swap-removed and its world position
 * becomes an emitter in the death layer. Update then spawns each emitter context's pending burst,
 * and last adds rate-based particles for the elapsed time. Every spawn runs InitParticle for the
 * start state and then NextKeyFrame for the first segment's lifetime and per-second deltas.
 */
using Evtero;
using Evtero.Content;
using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater24626174 : LayerUpdater
	{
		/// <summary>
		/// Update indexes the buffer by this struct, so the buffer must hold at least Capacity
		/// slots of this size.
		/// </summary>
		public unsafe override int ParticleSize
		{
			get
			{
				return sizeof(Particle7848008);
			}
		}
		
		/// <summary>
		/// Sets a slot's start state; Position is an offset from EmitPosition, and world position
		/// is their sum. Draws happen in a fixed order, so reordering lines changes results for the
		/// same generator state. Delta fields are left unset here, so NextKeyFrame must follow.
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
			// Only the A, B, C and D terms of transform are applied, so it rotates, scales or
			// skews the offset without moving it.
			temp.X += description.EmitterPosition.X - origin.X;
			temp.Y += description.EmitterPosition.Y - origin.Y;
			particle->Position.X = transform.A * temp.X + transform.B * temp.Y;
			particle->Position.Y = transform.C * temp.X + transform.D * temp.Y;

			// 1 - 2*draw spreads each value on both sides of its base by up to its variance: Angle
			// 90, AngleVariance 10 and a draw of 0.25 give 95 degrees.
			float tempCapacity = 1.0f - random.NextFloat() * 2.0f;
			float x;
			float y;
			MathHelper.CosSin(MathHelper.ToRadians(description.Angle + description.AngleVariance * tempCapacity), out x, out y);
			// The heading passes through the same matrix and is scaled by speed, so Direction is a
			// velocity per second.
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
			// Start values come from keyframe 0, so an empty KeyFrames array throws here.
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
		/// frameTime arrives in milliseconds; the buffer stays pinned throughout because every
		/// helper gets raw pointers into it.
		/// </summary>
		public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
		{
			float timeInSeconds = frameTime * 0.001f;

			fixed (byte* pointer = layer.ParticlesData)
			{
				Particle7848008* particles = (Particle7848008*)(pointer + 0);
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
							// The world position seeds a death-layer emitter before the slot is
							// overwritten.
							layerDeathInv.AddEmitter(particles[index].EmitPosition + particles[index].Position);
							// Swap-remove keeps slots packed but not ordered; on the last slot it
							// copies onto itself, and the loop then ends.
							particles[index] = particles[--layer.ParticlesCount];
						}
						else
							particles[index].LifeTime += timeInSeconds;
						// Rerunning the slot either ages a swapped-in particle or spends this
						// frame's time, given back above, against a fresh segment's lifetime.
						index--;
					}
				}
				
				EmitterContext[] layerEmissionContexts = layer.EmitterContexts;
				// The limit is the smaller of ParticleLimit and Capacity; a negative ParticleLimit
				// becomes a huge uint and clamps to Capacity.
				uint layerParticleLimit = (uint)(description.ParticleLimit);
				if (layerParticleLimit > layer.Capacity)
					layerParticleLimit = layer.Capacity;

				for (int i = 0; i < layer.EmittersCount; i++)
				{
					// Burst counts that do not fit stay pending for later frames; burst particles
					// are not stepped this frame.
					while (layerEmissionContexts[i].EmitParticleCount > 0 && layer.ParticlesCount < layerParticleLimit)
					{
						InitParticle(random, layer, layerEmissionContexts[i].Position, origin, transform, &particles[layer.ParticlesCount]);
						// The result is ignored, so with one keyframe the particle is kept with
						// LifeTime 0 and is retired once time passes.
						NextKeyFrame(random, layer, &particles[layer.ParticlesCount]);
						layer.ParticlesCount++;
						layerEmissionContexts[i].EmitParticleCount--;
					}
				}
				
				// EmissionRate is seconds between particles: one spawns each time banked time
				// reaches it, and zero or less disables this path.
				float rate = description.EmissionRate;
				if (rate > 0.0f)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						float elapsedTime = layerEmissionContexts[i].ElapsedTime += timeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0) continue;
						// Duration -1 means the context emits without a time limit.
						if (description.Duration == -1f || elapsedTime <= description.Duration)
						{
							// EmitCount banks leftover time: rate 0.1, EmitCount 0.02 and a 250 ms
							// frame give 0.27, spawning particles aged 0.17 and 0.07 and banking
							// 0.07.
							float totalTime = layerEmissionContexts[i].EmitCount + timeInSeconds;
							while (totalTime >= rate && layer.ParticlesCount < layerParticleLimit)
							{
								totalTime -= rate;
								InitParticle(random, layer, layerEmissionContexts[i].Position, origin, transform, &particles[layer.ParticlesCount]);
								NextKeyFrame(random, layer, &particles[layer.ParticlesCount]);
								// A particle whose first segment ends within its catch-up time is
								// not counted, and its slot is reused.
								if (ProcessLifeTime(&particles[layer.ParticlesCount], totalTime))
								{
									StepParticle(description, &particles[layer.ParticlesCount], totalTime);
									layer.ParticlesCount++;
								}
							}

							// This only holds when the limit stopped the loop; the modulo drops
							// the backlog so freed room is not filled in one burst.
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
		/// Sums radial, tangential, gravity, turbulence and magnetic acceleration, updates and
		/// damps velocity, then moves position with the new velocity.
		/// </summary>
		protected unsafe void StepParticle(Emitter description, Particle7848008* particle, float timeInSeconds)
		{
			Vector2D vector1 = Vector2D.Zero;
			// At the spawn point itself there is no radial direction, so these terms are skipped;
			// the tangent (y, -x) is the radial unit turned a quarter turn.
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
			// A zero width or height in TurbulenceArea yields infinite or NaN coordinates that
			// fail the range test, so turbulence is skipped.
			dst.X = (particle->Position.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
			dst.Y = (particle->Position.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;
			if (dst.X >= 0.0f && dst.Y >= 0.0f && dst.X < 1.0f && dst.Y < 1.0f)
			{
				unsafe
				{
					byte* ptr = (byte*)(void*)description.TurbulenceMapImage;
					// The map is one byte per pixel, row by row; the byte maps to an angle over a
					// full turn, so 64 gives about 1.58 radians.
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

			// Viscosity is a per-millisecond factor raised to whole milliseconds: 0.99 across 16
			// ms gives about 0.85, and steps under 1 ms use exponent 0.
			float tempPow = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000.0f));
			particle->Direction.X *= tempPow;
			particle->Direction.Y *= tempPow;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			// Deltas are per-second rates from NextKeyFrame, so properties change linearly over a
			// segment.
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
		/// Draws the segment's lifetime from the current keyframe, advances KeyFrameIndex, and sets
		/// deltas toward the next keyframe's sampled values; false means no segment remains.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle7848008* particle)
		{
			// Fewer than two keyframes leave no segment, since targets come from index plus one.
			if (particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1)
			{
				// After looping, current values blend toward keyframe 1; keyframe 0's values are
				// not reapplied.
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
				// The draw is used directly here, not as 1 - 2*draw like the other properties.
				particle->LifeTime = keyFramePtr->LifeTime + keyFramePtr->LifeTimeVariance * random.NextFloat();
			}
			#pragma warning restore

			// Delta is the change spread over the lifetime: ColorA going from 1 toward 0 over 2
			// seconds gives -0.5 per second.
			float tempLifeTime = 1.0f / particle->LifeTime;
			particle->KeyFrameIndex++;
			fixed (KeyFrame* keyFramePtr2 = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
			{
				float tempRandomVariance;
				// Flags come from the starting keyframe; an unflagged property gets delta 0 and
				// holds its value.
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

				// Without the Frame flag, FrameSpeed reverts to the emitter's base value, dropping
				// the variance drawn in InitParticle.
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
