/*
 * Runs a particle layer whose Particle16236616 records also carry a rotation, packed in the
 * layer's byte buffer. Each frame Update ages live particles through ProcessLifeTime and
 * StepParticle. When a segment ends, NextKeyFrame either starts the next segment or reports death.
 * A dead particle adds an emitter at its world point to the death layer and frees its slot. Bursts
 * queued on emitter contexts and timed emission then fill free slots up to the particle limit.
 * Unlike layers with a birth layer, no emitter follows each live particle.
 */
using System;
using Evtero.Utils;
namespace Evtero.Particles.Emotion
{
	public unsafe class LayerUpdater33014782 : LayerUpdater
	{
		/// <summary>
		/// Update reads ParticlesData with a stride of this struct, so this size must match that
		/// cast.
		/// </summary>
		public override int ParticleSize
		{
			get
			{
				return sizeof(Particle16236616);
			}
		}
		/// <summary>
		/// Fills a new particle from the emitter and keyframe 0, including Rotate. Varied values
		/// use r = 1 - 2u, so Rotate 30 with RotateVariance 10 lands between 20 and 40. LifeTime
		/// stays 0 until the caller's NextKeyFrame sets it along with the deltas.
		/// </summary>
		protected void InitParticle(XorshiftRandom random, Layer layer, in Vector2D position, in Vector2D origin, in Matrix2D transform, Particle16236616* particle)
		{
			Emitter description = layer.Emitter;
			particle->KeyFrameIndex = 0;
			particle->EmitPosition.X = position.X;
			particle->EmitPosition.Y = position.Y;
			Vector2D rand2d;
			rand2d.X = random.NextFloat();
			rand2d.Y = random.NextFloat();
			Vector2D v;
			// The random pair sets both the offset inside the spawn shape and the color mask pixel
			// read below.
			description.Function(in rand2d, in description.PositionVariance, out v);
			v.X += description.EmitterPosition.X - origin.X;
			v.Y += description.EmitterPosition.Y - origin.Y;
			// The offset from the emit point, including the emitter position relative to origin,
			// passes through the 2x2 transform. The same transform turns the direction at the next
			// step.
			particle->Position.X = transform.A * v.X + transform.B * v.Y;
			particle->Position.Y = transform.C * v.X + transform.D * v.Y;
			var r = 1f - random.NextFloat() * 2f;
			MathHelper.CosSin(MathHelper.ToRadians(description.Angle + description.AngleVariance * r), out float x, out float y);
			particle->Direction.X = transform.A * x + transform.B * y;
			particle->Direction.Y = transform.C * x + transform.D * y;
			r = 1f - random.NextFloat() * 2f;
			var speed = description.Speed + description.SpeedVariance * r;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;
			r = 1f - random.NextFloat() * 2f;
			particle->RadialAccel = description.RadialAccel + description.RadialAccelVariance * r;
			r = 1f - random.NextFloat() * 2f;
			particle->TangentialAccel = description.TangentialAccel + description.TangentialAccelVariance * r;
			particle->LifeTime = 0;
			// Multiplying by size minus one keeps the pixel in range: a height of 32 with u = 0.99
			// gives row 30. The index is row-major over 32-bit pixels.
			var mapX = (int)(rand2d.X * (description.ColorMaskImageSize.Width - 1));
			var mapY = (int)(rand2d.Y * (description.ColorMaskImageSize.Height - 1));
			uint* mapImage = (uint*)description.ColorMaskImage;
			mapImage += mapX + mapY * description.ColorMaskImageSize.Width;
			Color mapColor = new Color(*mapImage);
			ColorF maskColor = new ColorF(mapColor);
			r = 1f - random.NextFloat() * 2f;
			// NextKeyFrame reuses each stored mask channel to scale later target colors.
			particle->ColorMaskR = maskColor.R;
			particle->ColorR = description.KeyFrames[0].Color.R * maskColor.R + description.KeyFrames[0].ColorVariance.R * r;
			r = 1f - random.NextFloat() * 2f;
			particle->ColorMaskG = maskColor.G;
			particle->ColorG = description.KeyFrames[0].Color.G * maskColor.G + description.KeyFrames[0].ColorVariance.G * r;
			r = 1f - random.NextFloat() * 2f;
			particle->ColorMaskB = maskColor.B;
			particle->ColorB = description.KeyFrames[0].Color.B * maskColor.B + description.KeyFrames[0].ColorVariance.B * r;
			r = 1f - random.NextFloat() * 2f;
			particle->ColorMaskA = maskColor.A;
			particle->ColorA = description.KeyFrames[0].Color.A * maskColor.A + description.KeyFrames[0].ColorVariance.A * r;
			r = 1f - random.NextFloat() * 2f;
			particle->SizeX = description.KeyFrames[0].Size.X + description.KeyFrames[0].SizeVariance.X * r;
			r = 1f - random.NextFloat() * 2f;
			particle->SizeY = description.KeyFrames[0].Size.Y + description.KeyFrames[0].SizeVariance.Y * r;
			r = 1f - random.NextFloat() * 2f;
			particle->Rotate = description.KeyFrames[0].Rotate + description.KeyFrames[0].RotateVariance * r;
			r = 1f - random.NextFloat() * 2f;
			particle->Frame = description.KeyFrames[0].Frame + description.KeyFrames[0].FrameVariance * r;
			r = 1f - random.NextFloat() * 2f;
			particle->FrameSpeed = description.FrameSpeed + description.FrameSpeedVariance * r;
		}
		public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
		{
			// Milliseconds become seconds: 33 gives 0.033.
			var frameTimeInSeconds = frameTime * 0.001f;
			fixed (byte* bytes = layer.ParticlesData)
			{
				Particle16236616* particles = (Particle16236616*)bytes;
				Layer deathLayer = layer.DeathLayer;
				Emitter description = layer.Emitter;
				EmitterContext[] emitterContexts = layer.EmitterContexts;
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					if (ProcessLifeTime(&particles[i], frameTimeInSeconds))
					{
						StepParticle(description, &particles[i], frameTimeInSeconds);
					}
					else
					{
						// A dying particle is replaced by the last one and the count shrinks. A
						// renewed particle gets the frame time added back so the repeat pass
						// subtracts it again. In both cases i-- reprocesses slot i this frame.
						if (!NextKeyFrame(random, layer, &particles[i]))
						{
							// World point of the dying particle: emit point plus offset.
							deathLayer.AddEmitter(particles[i].EmitPosition + particles[i].Position);
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
							particles[i].LifeTime += frameTimeInSeconds;
						i--;
					}
				}
				// A negative limit becomes a huge unsigned value after the cast, so Capacity caps
				// it.
				uint particleLimit = (uint)description.ParticleLimit;
				if (particleLimit > layer.Capacity)
					particleLimit = layer.Capacity;
				for (int i = 0; i < layer.EmittersCount; i++)
				{
					// If the cap is hit, the burst remainder waits in EmitParticleCount.
					while (emitterContexts[i].EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						InitParticle(random, layer, in emitterContexts[i].Position, in origin, in transform, &particles[layer.ParticlesCount]);
						NextKeyFrame(random, layer, &particles[layer.ParticlesCount]);
						layer.ParticlesCount++;
						emitterContexts[i].EmitParticleCount--;
					}
				}
				float emitRate = description.EmissionRate;
				if (emitRate > 0.0f)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						float elapsedTime = (emitterContexts[i].ElapsedTime += frameTimeInSeconds);
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0) continue;
						// Duration -1 never stops. Otherwise emission runs while elapsed time is
						// within Duration.
						if (description.Duration == -1 || elapsedTime <= description.Duration)
						{
							// EmitCount holds the time carried since the last particle, and
							// EmissionRate is seconds per particle.
							float pastTime = emitterContexts[i].EmitCount + frameTimeInSeconds;
							// Each spawn is aged by the time remaining after it. Rate 0.02 with
							// carry 0.01 and frame 0.033 gives 0.043. That makes two particles,
							// aged 0.023 and 0.003, with 0.003 carried. If a particle's first
							// segment is shorter than its age, it is not counted and its slot is
							// overwritten.
							while (pastTime >= emitRate && layer.ParticlesCount < particleLimit)
							{
								pastTime -= emitRate;
								InitParticle(random, layer, in emitterContexts[i].Position, in origin, in transform, &particles[layer.ParticlesCount]);
								NextKeyFrame(random, layer, &particles[layer.ParticlesCount]);
								if (ProcessLifeTime(&particles[layer.ParticlesCount], pastTime))
								{
									StepParticle(description, &particles[layer.ParticlesCount], pastTime);
									layer.ParticlesCount++;
								}
							}
							// Reached only when the limit stopped the loop. Whole intervals are
							// discarded so the next frames do not emit a backlog.
							if (pastTime >= emitRate)
							{
								pastTime %= emitRate;
							}
							emitterContexts[i].EmitCount = pastTime;
						}
					}
				}
			}
		}
		/// <summary>
		/// The particle stays alive while the remaining time is zero or more.
		/// </summary>
		protected bool ProcessLifeTime(Particle16236616* particle, float timeInSeconds)
		{
			particle->LifeTime -= timeInSeconds;
			if (particle->LifeTime >= 0f)
				return true;
			return false;
		}
		/// <summary>
		/// All spatial terms use Position, the offset from the emit point, so MagneticPoint and
		/// TurbulenceArea are in that space too.
		/// </summary>
		protected void StepParticle(Emitter description, Particle16236616* particle, float timeInSeconds)
		{
			Vector2D acceleration = Vector2D.Zero;
			// Normalizing a zero offset has no direction, so radial and tangential acceleration
			// apply only away from the emit point. Tangential is radial turned a quarter, (y, -x).
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				Vector2D.Normalize(in particle->Position, out Vector2D radial);
				Vector2D tangential = new Vector2D(radial.Y, -radial.X);
				radial.X *= particle->RadialAccel;
				radial.Y *= particle->RadialAccel;
				tangential.X *= particle->TangentialAccel;
				tangential.Y *= particle->TangentialAccel;
				acceleration.X = radial.X + tangential.X;
				acceleration.Y = radial.Y + tangential.Y;
			}
			acceleration.X = acceleration.X + description.Gravity.X;
			acceleration.Y = acceleration.Y + description.Gravity.Y;
			Vector2D turbulence;
			// Position is mapped to fractions of TurbulenceArea, and the map is read only for
			// fractions in [0,1).
			turbulence.X = (particle->Position.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
			turbulence.Y = (particle->Position.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;
			if (turbulence.X >= 0 && turbulence.Y >= 0 && turbulence.X < 1 && turbulence.Y < 1)
			{
				byte* map = (byte*)description.TurbulenceMapImage;
				map += (int)(turbulence.X * description.TurbulenceMapImageSize.Width) + (int)(turbulence.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width;
				// The byte value spans one full turn over 0 to 255, giving a unit direction that
				// TurbulenceForce scales.
				MathHelper.CosSin(*map / 255f * 6.2831855f, out turbulence.X, out turbulence.Y);
				Vector2D.Multiply(in turbulence, description.TurbulenceForce, out turbulence);
				Vector2D.Add(in acceleration, in turbulence, out acceleration);
			}
			float dx = description.MagneticPoint.X - particle->Position.X;
			float dy = description.MagneticPoint.Y - particle->Position.Y;
			if (dx != 0 || dy != 0)
			{
				// Acceleration toward MagneticPoint is proportional to the distance vector.
				acceleration.X += dx * description.MagneticForce;
				acceleration.Y += dy * description.MagneticForce;
			}
			// Velocity changes first, so the new acceleration already moves the particle this
			// step.
			particle->Direction.X += acceleration.X * timeInSeconds;
			particle->Direction.Y += acceleration.Y * timeInSeconds;
			// Damping is per millisecond, raised to whole milliseconds: 0.98 over 33 ms gives
			// about 0.51.
			var viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
			particle->Direction.X *= viscosity;
			particle->Direction.Y *= viscosity;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			// Per-second deltas from NextKeyFrame bring color, size and rotation to the next
			// keyframe's values as the segment ends.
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
		/// Opens a new segment: its length comes from the current keyframe, and per-second deltas
		/// aim at the following one.
		/// </summary>
		protected bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle16236616* particle)
		{
			// Past the last keyframe, Loopback restarts at keyframe 0 when there are two or more;
			// otherwise false signals death.
			if (particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1)
			{
				if (layer.Emitter.Loopback && layer.Emitter.KeyFrames.Length >= 2)
					particle->KeyFrameIndex = 0;
				else
					return false;
			}
			float v;
			ParticlesFlags flags;
			fixed (KeyFrame* keyFrame = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
			{
				// The current keyframe's flags pick which channels move. Cleared channels get a
				// delta of 0.
				flags = keyFrame->UpdateFlags;
				// The lifetime variance uses an unscaled sample, not 1 - 2u, so it only adds in
				// one direction.
				particle->LifeTime = keyFrame->LifeTime + keyFrame->LifeTimeVariance * random.NextFloat();
			}
			// Dividing by the lifetime gives rates: size 10 to 30 over 4 seconds is 5 per second.
			v = 1 / particle->LifeTime;
			particle->KeyFrameIndex++;
			fixed (KeyFrame* nextKeyFrame = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
			{
				float r;
				if ((flags & ParticlesFlags.ColorR) != 0)
				{
					r = 1f - random.NextFloat() * 2f;
					// Target color is scaled by the particle's mask channel, as in InitParticle.
					var w = nextKeyFrame->Color.R * particle->ColorMaskR;
					particle->DeltaColorR = (w + nextKeyFrame->ColorVariance.R * r - particle->ColorR) * v;
				}
				else particle->DeltaColorR = 0.0f;
				if ((flags & ParticlesFlags.ColorG) != 0)
				{
					r = 1f - random.NextFloat() * 2f;
					var w = nextKeyFrame->Color.G * particle->ColorMaskG;
					particle->DeltaColorG = (w + nextKeyFrame->ColorVariance.G * r - particle->ColorG) * v;
				}
				else particle->DeltaColorG = 0.0f;
				if ((flags & ParticlesFlags.ColorB) != 0)
				{
					r = 1f - random.NextFloat() * 2f;
					var w = nextKeyFrame->Color.B * particle->ColorMaskB;
					particle->DeltaColorB = (w + nextKeyFrame->ColorVariance.B * r - particle->ColorB) * v;
				}
				else particle->DeltaColorB = 0.0f;
				if ((flags & ParticlesFlags.ColorA) != 0)
				{
					r = 1f - random.NextFloat() * 2f;
					var w = nextKeyFrame->Color.A * particle->ColorMaskA;
					particle->DeltaColorA = (w + nextKeyFrame->ColorVariance.A * r - particle->ColorA) * v;
				}
				else particle->DeltaColorA = 0.0f;
				if ((flags & ParticlesFlags.SizeX) != 0)
				{
					r = 1f - (float)random.NextDouble() * 2f;
					particle->DeltaSizeX = (nextKeyFrame->Size.X + nextKeyFrame->SizeVariance.X * r - particle->SizeX) * v;
				}
				else particle->DeltaSizeX = 0.0f;
				if ((flags & ParticlesFlags.SizeY) != 0)
				{
					r = 1f - (float)random.NextDouble() * 2f;
					particle->DeltaSizeY = (nextKeyFrame->Size.Y + nextKeyFrame->SizeVariance.Y * r - particle->SizeY) * v;
				}
				else particle->DeltaSizeY = 0.0f;
				if ((flags & ParticlesFlags.Rotate) != 0)
				{
					r = 1f - random.NextFloat() * 2f;
					// Rotation moves at a constant rate to the varied target, like size.
					particle->DeltaRotate = (nextKeyFrame->Rotate + nextKeyFrame->RotateVariance * r - particle->Rotate) * v;
				}
				else particle->DeltaRotate = 0.0f;
				if ((flags & ParticlesFlags.Frame) != 0)
				{
					r = 1f - random.NextFloat() * 2f;
					// When Frame is flagged, FrameSpeed is set so Frame reaches the target.
					// Otherwise the emitter's FrameSpeed replaces the spawn-time varied value.
					particle->FrameSpeed = (nextKeyFrame->Frame + nextKeyFrame->FrameVariance * r - particle->Frame) * v;
				}
				else particle->FrameSpeed = layer.Emitter.FrameSpeed;
			}
			return true;
		}
	}
}
