/*
 * Simulates one particle layer whose particles live as raw Particle13877320 structs inside the
 * layer's byte buffer. Update ages and moves live particles, then spawns new ones, first from each
 * emitter context's pending burst count and then at a steady rate. Particles fade between
 * keyframes with per-second deltas that NextKeyFrame computes and StepParticle applies. Spent
 * particles are removed by moving the last live particle into their slot, so the array stays
 * packed in the range [0, ParticlesCount).
 */
using System;
using Evtero.Utils;
using Evtero.Components;

namespace Evtero.Particles.Emotion
{	
	public class LayerUpdater1070843900 : LayerUpdater
	{
		/// <summary>
		/// Byte stride of one particle; Update reinterprets ParticlesData as an array of this
		/// struct.
		/// </summary>
		public unsafe override int ParticleSize => sizeof(Particle13877320);
		
		/// <summary>
		/// Fills a fresh particle from the emitter's base values plus random variance. It sets the
		/// values for keyframe 0 only; callers must follow with NextKeyFrame to get deltas toward
		/// keyframe 1.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
		{
			float s;
			Vector2D o, m;
			
			// Each draw r becomes 1 - 2r, a symmetric variance factor: a draw of 0.25 scales the
			// variance by +0.5 and a draw of 0.75 by -0.5.
			s = 1.0f - random.NextFloat() * 2.0f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * s;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;
			
			Vector2D temp = Vector2D.Zero;
			// Spawn point interpolates back along the emitter's motion this frame: delta 0 gives
			// the current position and delta 1 gives PrevPosition. This spaces particles emitted
			// within one frame along the path.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out temp);
			Vector2D.Multiply(in temp, delta, out temp);
			Vector2D.Add(in emitterContext.Position, in temp, out particle->EmitPosition);
			
			emitter.Function.Function(random, emitter, out m);
			
			// o.X and o.Y are kept because they also pick the color mask pixel below, so a
			// particle's offset within the variance box matches the color it samples.
			o.X = random.NextFloat();
			m.X += (o.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			m.X += emitter.EmitterPosition.X - origin.X;
			
			o.Y = random.NextFloat();
			m.Y += (o.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			m.Y += emitter.EmitterPosition.Y - origin.Y;
			
			// Only the offset and velocity go through the 2x2 transform. EmitPosition stays
			// untransformed, and Position is always relative to it.
			particle->Position.X = transform.A * m.X + transform.B * m.Y;
			particle->Position.Y = transform.C * m.X + transform.D * m.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			
			s = 1.0f - random.NextFloat() * 2.0f;
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * s), out float cos, out float sin);
			particle->Direction.X = transform.A * cos + transform.B * sin;
			particle->Direction.Y = transform.C * cos + transform.D * sin;
			
			s = 1.0f - random.NextFloat() * 2.0f;
			float speed = emitter.Speed + emitter.SpeedVariance * s;
			
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;
			
			s = 1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * s;
			
			s = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * s;
			
			// Direction is the velocity vector; SpeedInheritance adds a share of the emitter
			// context's own motion.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
			
			// Maps the 0..1 draws onto pixel coordinates. For example, o.X 0.5 on a 101-pixel-wide
			// mask gives column 50. The image is read row-major as x + y * width.
			int colorIndex_X = (int)(o.X * (emitter.ColorMaskImageSize.Width - 1));
			int colorIndex_Y = (int)(o.Y * (emitter.ColorMaskImageSize.Height - 1));
			
			uint* colorMask = (uint*)(void*)(IntPtr)emitter.ColorMaskImage;
			colorMask = colorMask + colorIndex_X + colorIndex_Y * emitter.ColorMaskImageSize.Width;
			
			Color color;
			color.Argb = *colorMask;
			
			ColorF fColor;
			fColor.R = color.R * (1.0f / 255.0f);
			fColor.G = color.G * (1.0f / 255.0f);
			fColor.B = color.B * (1.0f / 255.0f);
			fColor.A = color.A * (1.0f / 255.0f);

			s = 1.0f - random.NextFloat() * 2.0f;
			
			// Keyframe color is tinted by the mask, then blended with the context color.
			// ColorInheritance 0 keeps the particle's own color and 1 takes the context's.
			// Variance is added last. The mask is stored so later keyframe targets get the same
			// tint.
			particle->ColorR = emitter.KeyFrames[0].Color.R;
			particle->ColorMaskR = fColor.R;
			particle->ColorR *= fColor.R;
			particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * s;
			
			s = 1.0f - random.NextFloat() * 2.0f;
			
			particle->ColorG = emitter.KeyFrames[0].Color.G;
			particle->ColorMaskG = fColor.G;
			particle->ColorG *= fColor.G;
			particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * s;
			
			s = 1.0f - random.NextFloat() * 2.0f;
			
			particle->ColorB = emitter.KeyFrames[0].Color.B;
			particle->ColorMaskB = fColor.B;
			particle->ColorB *= fColor.B;
			particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * s;
			
			s = 1.0f - random.NextFloat() * 2.0f;
			
			particle->ColorA = emitter.KeyFrames[0].Color.A;
			particle->ColorMaskA = fColor.A;
			particle->ColorA *= fColor.A;
			particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * s;
			
			s = 1.0f - random.NextFloat() * 2.0f;
			
			particle->SizeX = emitter.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * s;
			particle->RenderSizeX = particle->SizeX;
			
			s = 1.0f - random.NextFloat() * 2.0f;
			particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * s;
			
			s = 1.0f - random.NextFloat() * 2.0f;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * s;
		}
		
		/// <summary>
		/// frameTime is in milliseconds. Live particles are advanced first, so particles spawned in
		/// this call are not stepped twice.
		/// </summary>
		public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
		{
			float timeInSeconds = frameTime * (1.0f / 1000.0f);
			float deltaTime = 1.0f / timeInSeconds;
			
			fixed (byte* particlesDataPointer = layer.ParticlesData)
			{
				Particle13877320* particlesData = (Particle13877320*)particlesDataPointer;
				
				Emitter emitter = layer.Emitter;
				
				// When a particle reaches its next keyframe, the loop reprocesses the same index
				// through --k. The slot then holds either the swapped-in last particle or the same
				// particle with new deltas.
				for (int k = 0; k < layer.ParticlesCount; k++)
				{					
					if (ProcessLifeTime(&particlesData[k], emitter.KeyFrames, timeInSeconds))
					{
						StepParticle(emitter, &particlesData[k], timeInSeconds);
					}
					else
					{
						if (!NextKeyFrame(random, emitter, &particlesData[k]))
						{
							--layer.ParticlesCount;
							particlesData[k] = particlesData[layer.ParticlesCount];
						}
						else
						{
							// Cancels the time ProcessLifeTime already added, because the repeat
							// pass through --k adds it again.
							particlesData[k].ElapsedTime -= timeInSeconds;
						}
						--k;
					}
				}
				
				EmitterContext[] contexts = layer.EmitterContexts;
				
				// Effective cap is the smaller of the emitter's limit and the buffer capacity.
				uint limit = (uint)emitter.ParticleLimit;
				if (limit > layer.Capacity)
				{
					limit = layer.Capacity;
				}
				
				//update emit count for smooth emission
				for (int k = 0; k < layer.EmittersCount; k++)
				{
					// Burst emission: each pending EmitParticleCount spawns at the context's
					// current position (delta 0) without aging, until the cap is reached. Any
					// remainder waits for a later frame.
					ref EmitterContext emitterContext = ref contexts[k];
					while (emitterContext.EmitParticleCount > 0 &&
					       layer.ParticlesCount < limit)
					{
						InitParticle(random, emitter, ref emitterContext, in origin, in transform, &particlesData[layer.ParticlesCount], 0.0f);
						NextKeyFrame(random, emitter, &particlesData[layer.ParticlesCount]);
						++layer.ParticlesCount;
						--emitterContext.EmitParticleCount;
					}
				}
				
				float emissionRate = emitter.EmissionRate;
				
				if (emissionRate > 0.0f)
				{				
					for (int k = 0; k < layer.EmittersCount; k++)
					{
						ref EmitterContext emitterContext = ref contexts[k];
						
						float emitTimeElapsed = emitterContext.ElapsedTime += timeInSeconds;
						
						// Duration -1 means emit indefinitely; otherwise emission stops once the
						// context has existed longer than Duration.
						if (emitter.Duration == -1.0f || emitTimeElapsed <= emitter.Duration)
						{	
							// The emission window is a fraction of the context's lifetime. With
							// LifeTime 4, StartEmitTimePercent 0.25 and EndEmitTimePercent 0.5,
							// emission runs from 1 s up to 2 s.
							float start = emitter.StartEmitTimePercent * emitterContext.LifeTime;
							float end = emitter.EndEmitTimePercent * emitterContext.LifeTime;
							
							if (emitterContext.ElapsedTime >= start && emitterContext.ElapsedTime < end)
							{								
								// EmitCount carries leftover seconds between frames, and
								// emissionRate is seconds per particle. With a carry of 0.05, a
								// 0.2 s frame and a rate of 0.1, the budget is 0.25. This emits
								// two particles with remaining ages of 0.15 and 0.05 and carries
								// 0.05.
								float timeBudget = emitterContext.EmitCount + timeInSeconds;

								while (timeBudget >= emissionRate &&
								       layer.ParticlesCount < limit)
								{
									timeBudget -= emissionRate;
									
									// The remaining budget is how long ago within this frame the
									// particle was born. It sets both the spawn interpolation and
									// the age it is stepped by.
									InitParticle(random, emitter, ref emitterContext, in origin, in transform, &particlesData[layer.ParticlesCount], timeBudget * deltaTime);
									NextKeyFrame(random, emitter, &particlesData[layer.ParticlesCount]);
									
									// If the pre-aging already reaches the next keyframe, the
									// count is not incremented, so the slot is overwritten on the
									// next pass and the particle is dropped.
									if (ProcessLifeTime(&particlesData[layer.ParticlesCount], emitter.KeyFrames, timeBudget))
									{
										StepParticle(emitter, &particlesData[layer.ParticlesCount], timeBudget);										
										++layer.ParticlesCount;
									}
								}

								// Only happens when the cap stopped emission; the modulo keeps the
								// backlog under one interval. For example, 0.35 with a rate of 0.1
								// becomes 0.05.
								if (timeBudget >= emissionRate)
								{
									timeBudget %= emissionRate;
								}
								
								emitterContext.EmitCount = timeBudget;
							}
						}
					}
				}				
			}
		}
		
		/// <summary>
		/// Adds the step to the particle's age before checking. It returns true while the age is
		/// still before the start time of keyframe KeyFrameIndex, the keyframe the particle is
		/// heading toward.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			
			if (particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime)
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Advances color, size and frame linearly with the stored deltas, then integrates forces
		/// into velocity and velocity into the offset from the emit point.
		/// </summary>
		protected unsafe void StepParticle(Emitter description, Particle13877320* particle, float timeInSeconds)
		{
			// Step color and size
			{
				particle->ColorR += particle->DeltaColorR * timeInSeconds;
				particle->ColorG += particle->DeltaColorG * timeInSeconds;
				particle->ColorB += particle->DeltaColorB * timeInSeconds;
				particle->ColorA += particle->DeltaColorA * timeInSeconds;
				
				particle->SizeX += particle->DeltaSizeX * timeInSeconds;
				// RenderSizeX and RenderPosition are rebuilt from SizeX and Position every step,
				// so turbulence and blending only alter what is drawn and never build up in the
				// simulated state.
				particle->RenderSizeX = particle->SizeX;
				
				particle->Frame += timeInSeconds * particle->FrameSpeed;
			}
			
			// Step position and direction due to the forces.
			{
				Vector2D emitPos;
				emitPos.X = particle->EmitPosition.X + particle->Position.X;
				emitPos.Y = particle->EmitPosition.Y + particle->Position.Y;
				
				Vector2D thrust = Vector2D.Zero;
				
				// Radial and tangential acceleration
				if (particle->Position.X != 0.0f ||
				    particle->Position.Y != 0.0f)
				{
					Vector2D thrustA = new Vector2D();
					Vector2D thrustB = new Vector2D();
					// Radial thrust points along the offset from the emit point, and tangential
					// thrust along its perpendicular (y, -x). Both are skipped at zero offset,
					// where there is no direction to normalize.
					Vector2D.Normalize(in particle->Position, out thrustA);
					thrustB.X = thrustA.Y;
					thrustB.Y = -thrustA.X;
					thrustA.X *= particle->RadialAccel;
					thrustA.Y *= particle->RadialAccel;
					thrustB.X *= particle->TangentialAccel;
					thrustB.Y *= particle->TangentialAccel;
					thrust.X = thrustA.X + thrustB.X;
					thrust.Y = thrustA.Y + thrustB.Y;
				}
				
				// Gravity
				thrust.X += description.Gravity.X;
				thrust.Y += description.Gravity.Y;
				
				// Magnetic
				Vector2D thrustC = new Vector2D();
				// Pull toward MagneticPoint grows linearly with the particle's distance from it.
				thrustC.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
				thrustC.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;

				Vector2D.Add(in thrust, in thrustC, out thrust);
				
				// Air resistance
				Vector2D thrustD = new Vector2D();
				thrustD.X = -particle->Direction.X * description.AirResistance;
				thrustD.Y = -particle->Direction.Y * description.AirResistance;

				Vector2D.Add(in thrust, in thrustD, out thrust);
						
				// Transition
				particle->Direction.X += thrust.X * timeInSeconds;
				particle->Direction.Y += thrust.Y * timeInSeconds;
				
				// Viscosity is applied once per whole millisecond of the step. A 16.7 ms step uses
				// exponent 16; with viscosity 0.99 that damps velocity to about 0.85.
				float factor = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));				
				particle->Direction.X *= factor;
				particle->Direction.Y *= factor;
				
				particle->Position.X += particle->Direction.X * timeInSeconds;
				particle->Position.Y += particle->Direction.Y * timeInSeconds;
				
				// Wind shifts the position directly and does not change the velocity.
				particle->Position.X += description.Wind.X * timeInSeconds;
				particle->Position.Y += description.Wind.Y * timeInSeconds;
				
				particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
				particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
				
				// The blend weight grows with the fraction of lifetime elapsed, scaled by
				// BlendAlphaMultiplier.
				float alpha = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
				
				Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, alpha, out particle->RenderPosition);
				
				// turbulence
				Vector2D uv = Vector2D.Zero;
				// uv holds normalized coordinates inside TurbulenceArea. Turbulence applies only
				// when both are in [0, 1).
				uv.X = (particle->RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
				uv.Y = (particle->RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;
				
				if (uv.X >= 0.0f && uv.Y >= 0.0f && uv.X < 1.0f && uv.Y < 1.0f)
				{
					// Turbulence strength ramps up linearly over TurbulenceFadeInTime from the
					// particle's birth, then holds at full.
					float factorT = particle->ElapsedTime / description.TurbulenceFadeInTime;
					if (factorT > 1.0f)
					{
						factorT = 1.0f;
					}
					
					byte* image = (byte*)(void*)(IntPtr)description.TurbulenceMapImage;
					float turD_x = image[(int)(uv.X * description.TurbulenceMapImageSize.Width) + (int)(uv.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
					float turD_y = image[(int)(uv.Y * description.TurbulenceMapImageSize.Width) + (int)(uv.X * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
					
					turD_x *= 1.0f / 255.0f;
					turD_y *= 1.0f / 255.0f;
					
					// Map bytes 0..255 onto offsets from -1 to 1, scaled by
					// TurbulenceAffectPosition.
					uv.X = turD_x * 2.0f - 1.0f;
					uv.Y = turD_y * 2.0f - 1.0f;
					
					Vector2D.Multiply(in uv, description.TurbulenceAffectPosition * factorT, out uv);
					Vector2D.Add(in particle->RenderPosition, in uv, out particle->RenderPosition);
					
					float factorS = description.TurbulenceAffectSize * factorT;
					
					// turD_x still holds the 0..1 sample here, so it is remapped again to -1..1
					// for the size offset.
					turD_x = turD_x * 2 - 1;
					
					turD_x *= factorS;
					
					particle->RenderSizeX += turD_x;
					
					if (particle->RenderSizeX < 0.0f)
					{
						particle->RenderSizeX = 0.0f;
					}
				}
			}
		}

		/// <summary>
		/// Moves the particle to its next keyframe and computes per-second deltas that reach that
		/// keyframe's values exactly at its start time. It returns false, leaving the particle
		/// untouched, when the particle should be removed.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle13877320* particle)
		{
			// On the last keyframe the particle dies unless Loopback restarts it at keyframe 0
			// with its time reset. A particle with no lifetime dies even with Loopback.
			if (particle->KeyFrameIndex >= (emitter.KeyFrames.Length - 1))
			{
				if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0.0f)
				{
					return false;
				}
				
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0f;
			}
			
			ref KeyFrame2 currentKeyframe = ref emitter.KeyFrames[particle->KeyFrameIndex];
			
			// Flags come from the keyframe being left; they choose which properties change during
			// the coming segment, and unflagged properties get a delta of 0.
			ParticlesFlags updateFlags = currentKeyframe.UpdateFlags;
			
			particle->KeyFrameIndex++;
			
			ref KeyFrame2 nextKeyframe = ref emitter.KeyFrames[particle->KeyFrameIndex];
			
			// Inverse of the time left until the next keyframe. With LifeTime 2, a next start of
			// 0.5 (1 s) and age 0.4, invTime is 1/0.6. ColorR then moving from 0.2 to 0.8 gets a
			// delta of 1.0 per second.
			float invTime = 1.0f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			
			if ((updateFlags & ParticlesFlags.ColorR) != 0)
			{
				float random_s = 1.0f - random.NextFloat() * 2.0f;
				float local_r = nextKeyframe.Color.R * particle->ColorMaskR;
				particle->DeltaColorR = ((local_r + nextKeyframe.ColorVariance.R * random_s) - particle->ColorR) * invTime;
			}
			else
			{
				particle->DeltaColorR = 0.0f;
			}
			
			if ((updateFlags & ParticlesFlags.ColorG) != 0)
			{
				float random_s = 1.0f - random.NextFloat() * 2.0f;
				float local_g = nextKeyframe.Color.G * particle->ColorMaskG;
				particle->DeltaColorG = ((local_g + nextKeyframe.ColorVariance.G * random_s) - particle->ColorG) * invTime;
			}
			else
			{
				particle->DeltaColorG = 0.0f;
			}
			
			if ((updateFlags & ParticlesFlags.ColorB) != 0)
			{
				float random_s = 1.0f - random.NextFloat() * 2.0f;
				float local_b = nextKeyframe.Color.B * particle->ColorMaskB;
				particle->DeltaColorB = ((local_b + nextKeyframe.ColorVariance.B * random_s) - particle->ColorB) * invTime;
			}
			else
			{
				particle->DeltaColorB = 0.0f;
			}
			
			if ((updateFlags & ParticlesFlags.ColorA) != 0)
			{
				float random_s = 1.0f - random.NextFloat() * 2.0f;
				float local_a = nextKeyframe.Color.A * particle->ColorMaskA;
				particle->DeltaColorA = ((local_a + nextKeyframe.ColorVariance.A * random_s) - particle->ColorA) * invTime;
			}
			else
			{
				particle->DeltaColorA = 0.0f;
			}
						
			if ((updateFlags & ParticlesFlags.SizeX) != 0)
			{
				float random_s = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = ((nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * random_s) - particle->SizeX) * invTime;
			}
			else
			{
				particle->DeltaSizeX = 0.0f;
			}
			
			// Drawn whether or not Frame is flagged, so each call consumes the same number of
			// random values. It then feeds either the frame target or a fresh emitter-based frame
			// speed.
			float random_speed = 1.0f - random.NextFloat() * 2.0f;
			
			if ((updateFlags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = ((nextKeyframe.Frame + nextKeyframe.FrameVariance * random_speed) - particle->Frame) * invTime;
			}
			else
			{
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random_speed;
			}
			
			return true;
		}
	}
}
