/*
 * Advances one layer's particles each frame and spawns new ones, with each particle stored as a
 * Particle15974472 record in the layer's byte buffer. Update first ages every live particle.
 * ProcessLifeTime counts down the current keyframe segment, StepParticle applies forces and moves
 * color and size toward their targets, and NextKeyFrame starts the next segment or reports death.
 * A dying particle leaves an emitter at its world point in the death layer, while the birth layer
 * keeps one emitter per live particle that follows it. New particles then come from queued bursts
 * and from timed emission, both capped by the particle limit.
 */
using System;
using Evtero.Utils;
namespace Evtero.Particles.Emotion
{
	public unsafe class LayerUpdater32752639 : LayerUpdater
	{
		public override int ParticleSize
		{
			get
			{
				return sizeof(Particle15974472);
			}
		}
		/// <summary>
		/// Each varied value uses r = 1 - 2u for a random sample u, so u running from 0 to 1 gives
		/// r from 1 down to -1. The value then falls within its variance either side of the base:
		/// Speed 100 with SpeedVariance 20 gives 80 to 120. LifeTime stays 0 here, and callers
		/// follow with NextKeyFrame to set the lifetime and deltas.
		/// </summary>
		protected void InitParticle(XorshiftRandom random, Layer layer, in Vector2D position, in Vector2D origin, in Matrix2D transform, Particle15974472* particle)
		{
			Emitter description = layer.Emitter;
			particle->KeyFrameIndex = 0;
			particle->EmitPosition.X = position.X;
			particle->EmitPosition.Y = position.Y;
			Vector2D rand2d;
			rand2d.X = random.NextFloat();
			rand2d.Y = random.NextFloat();
			Vector2D v;
			// Function maps the random pair to an offset within PositionVariance. The emitter
			// position relative to origin is added, and the sum goes through the 2x2 transform (A
			// B over C D). Position is therefore an offset from EmitPosition, not a world point.
			description.Function(in rand2d, in description.PositionVariance, out v);
			v.X += description.EmitterPosition.X - origin.X;
			v.Y += description.EmitterPosition.Y - origin.Y;
			particle->Position.X = transform.A * v.X + transform.B * v.Y;
			particle->Position.Y = transform.C * v.X + transform.D * v.Y;
			var r = 1 - random.NextFloat() * 2;
			// Angle is in degrees. The unit direction is turned by the same transform as the
			// position and then scaled by the varied speed, so Direction holds a velocity.
			MathHelper.CosSin(MathHelper.ToRadians(description.Angle + description.AngleVariance * r), out float x, out float y);
			particle->Direction.X = transform.A * x + transform.B * y;
			particle->Direction.Y = transform.C * x + transform.D * y;
			r = 1 - random.NextFloat() * 2;
			var speed = description.Speed + description.SpeedVariance * r;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;
			r = 1 - random.NextFloat() * 2;
			particle->RadialAccel = description.RadialAccel + description.RadialAccelVariance * r;
			r = 1 - random.NextFloat() * 2;
			particle->TangentialAccel = description.TangentialAccel + description.TangentialAccelVariance * r;
			particle->LifeTime = 0;
			// The pair used for placement also picks the mask pixel, so the tint follows where in
			// the spawn shape the particle landed. Scaling by size minus one keeps the index
			// inside the image: width 64 with u = 0.5 gives column 31. Pixels are read row-major
			// as 32-bit values.
			var mapX = (int)(rand2d.X * (description.ColorMaskImageSize.Width - 1));
			var mapY = (int)(rand2d.Y * (description.ColorMaskImageSize.Height - 1));
			uint* mapImage = (uint*)description.ColorMaskImage;
			mapImage += mapX + mapY * description.ColorMaskImageSize.Width;
			Color mapColor = new Color(*mapImage);
			ColorF maskColor = new ColorF(mapColor);
			r = 1 - random.NextFloat() * 2;
			// The mask channel is kept on the particle because NextKeyFrame scales every later
			// keyframe color by it.
			particle->ColorMaskR = maskColor.R;
			particle->ColorR = description.KeyFrames[0].Color.R * maskColor.R + description.KeyFrames[0].ColorVariance.R * r;
			r = 1 - random.NextFloat() * 2;
			particle->ColorMaskG = maskColor.G;
			particle->ColorG = description.KeyFrames[0].Color.G * maskColor.G + description.KeyFrames[0].ColorVariance.G * r;
			r = 1 - random.NextFloat() * 2;
			particle->ColorMaskB = maskColor.B;
			particle->ColorB = description.KeyFrames[0].Color.B * maskColor.B + description.KeyFrames[0].ColorVariance.B * r;
			r = 1 - random.NextFloat() * 2;
			particle->ColorMaskA = maskColor.A;
			particle->ColorA = description.KeyFrames[0].Color.A * maskColor.A + description.KeyFrames[0].ColorVariance.A * r;
			r = 1 - random.NextFloat() * 2;
			particle->SizeX = description.KeyFrames[0].Size.X + description.KeyFrames[0].SizeVariance.X * r;
			r = 1 - random.NextFloat() * 2;
			particle->SizeY = description.KeyFrames[0].Size.Y + description.KeyFrames[0].SizeVariance.Y * r;
			r = 1 - random.NextFloat() * 2;
			particle->Frame = description.KeyFrames[0].Frame + description.KeyFrames[0].FrameVariance * r;
			r = 1 - random.NextFloat() * 2;
			particle->FrameSpeed = description.FrameSpeed + description.FrameSpeedVariance * r;
		}
		/// <summary>
		/// frameTime is in milliseconds, so 16 becomes 0.016 seconds. The phases run in order:
		/// existing particles, then bursts, then timed emission, so particles born this frame are
		/// not aged a second time.
		/// </summary>
		public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
		{
			var frameTimeInSeconds = frameTime * 0.001f;
			fixed (byte* bytes = layer.ParticlesData)
			{
				Particle15974472* particles = (Particle15974472*)bytes;
				Layer birthLayer = layer.BirthLayer;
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
						// On death the last particle is copied into slot i and the count drops, so
						// order is not kept. On a new segment, adding the frame time back cancels
						// the subtraction the repeat pass makes. Either way i-- reruns this slot
						// within the same frame.
						if (!NextKeyFrame(random, layer, &particles[i]))
						{
							// Birth-layer emitters are indexed in step with this layer's
							// particles, so emitter i goes with particle i.
							birthLayer.RemoveEmitter(i);
							deathLayer.AddEmitter(particles[i].EmitPosition + particles[i].Position);
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
							particles[i].LifeTime += frameTimeInSeconds;
						i--;
						continue;
					}
					// Moves birth-layer emitter i to its particle's world point, EmitPosition plus
					// the offset.
					birthLayer.EmitterContexts[i].Position = particles[i].EmitPosition + particles[i].Position;
				}
				// The cast turns a negative ParticleLimit into a very large unsigned value, which
				// the clamp then cuts to Capacity.
				uint particleLimit = (uint)description.ParticleLimit;
				if (particleLimit > layer.Capacity)
					particleLimit = layer.Capacity;
				for (int i = 0; i < layer.EmittersCount; i++)
				{
					// Whatever the limit leaves of a burst stays in EmitParticleCount for a later
					// frame.
					while (emitterContexts[i].EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						InitParticle(random, layer, in emitterContexts[i].Position, in origin, in transform, &particles[layer.ParticlesCount]);
						NextKeyFrame(random, layer, &particles[layer.ParticlesCount]);
						birthLayer.AddEmitter(particles[layer.ParticlesCount].EmitPosition + particles[layer.ParticlesCount].Position);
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
						// Duration -1 emits forever. Otherwise a context stops once its elapsed
						// time passes Duration.
						if (description.Duration == -1 || elapsedTime <= description.Duration)
						{
							float pastTime = emitterContexts[i].EmitCount + frameTimeInSeconds;
							// EmissionRate is the interval between particles, and EmitCount
							// carries leftover time. Each new particle is aged by the time left
							// after its own birth. With rate 0.01, carry 0.004 and a 0.016 frame,
							// pastTime starts at 0.02. The first particle is stepped 0.01, the
							// second 0, and 0 is carried. A particle whose first segment already
							// ended is not counted, so its slot is reused.
							while (pastTime >= emitRate && layer.ParticlesCount < particleLimit)
							{
								pastTime -= emitRate;
								InitParticle(random, layer, in emitterContexts[i].Position, in origin, in transform, &particles[layer.ParticlesCount]);
								NextKeyFrame(random, layer, &particles[layer.ParticlesCount]);
								if (ProcessLifeTime(&particles[layer.ParticlesCount], pastTime))
								{
									StepParticle(description, &particles[layer.ParticlesCount], pastTime);
									birthLayer.AddEmitter(particles[layer.ParticlesCount].EmitPosition + particles[layer.ParticlesCount].Position);
									layer.ParticlesCount++;
								}
							}
							// If the limit stopped the loop, whole intervals are dropped so no
							// backlog builds up, and only the fraction is carried.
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
		protected bool ProcessLifeTime(Particle15974472* particle, float timeInSeconds)
		{
			particle->LifeTime -= timeInSeconds;
			if (particle->LifeTime >= 0f)
				return true;
			return false;
		}
		/// <summary>
		/// Works in offset space, with the emit point as origin, so the radial, turbulence and
		/// magnetic terms all use Position. Velocity is updated before position.
		/// </summary>
		protected void StepParticle(Emitter description, Particle15974472* particle, float timeInSeconds)
		{
			Vector2D acceleration = Vector2D.Zero;
			// A zero offset has no direction, so the radial and tangential terms are skipped
			// there. The tangential vector is the radial one turned a quarter, (x, y) to (y, -x).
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
			// Normalizes the position into TurbulenceArea. The map is only sampled when both axes
			// fall in [0,1).
			turbulence.X = (particle->Position.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
			turbulence.Y = (particle->Position.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;
			if (turbulence.X >= 0 && turbulence.Y >= 0 && turbulence.X < 1 && turbulence.Y < 1)
			{
				byte* map = (byte*)description.TurbulenceMapImage;
				map += (int)(turbulence.X * description.TurbulenceMapImageSize.Width) + (int)(turbulence.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width;
				// The byte is taken as an angle, with 0 to 255 spanning a full turn, and the unit
				// vector is scaled by TurbulenceForce.
				MathHelper.CosSin(*map / 255f * 6.2831855f, out turbulence.X, out turbulence.Y);
				Vector2D.Multiply(in turbulence, description.TurbulenceForce, out turbulence);
				Vector2D.Add(in acceleration, in turbulence, out acceleration);
			}
			float dx = description.MagneticPoint.X - particle->Position.X;
			float dy = description.MagneticPoint.Y - particle->Position.Y;
			if (dx != 0 || dy != 0)
			{
				// Pull toward MagneticPoint grows with distance, like a spring.
				acceleration.X += dx * description.MagneticForce;
				acceleration.Y += dy * description.MagneticForce;
			}
			particle->Direction.X += acceleration.X * timeInSeconds;
			particle->Direction.Y += acceleration.Y * timeInSeconds;
			// Viscosity is damping per millisecond, raised to whole milliseconds: 0.99 over 16 ms
			// gives about 0.85.
			var viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000f));
			particle->Direction.X *= viscosity;
			particle->Direction.Y *= viscosity;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			// The deltas are per-second rates, so each value reaches its keyframe target as the
			// segment ends.
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->SizeY += particle->DeltaSizeY * timeInSeconds;
			particle->Frame += timeInSeconds * particle->FrameSpeed;
		}
		protected bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle15974472* particle)
		{
			// With three keyframes the segments are 0-1 and 1-2. A looping particle at index 2
			// restarts at 0-1, starting from its current values.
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
				// Flags come from the keyframe that opens the segment. A channel whose flag is
				// clear gets delta 0 and holds its value.
				flags = keyFrame->UpdateFlags;
				// LifeTimeVariance is scaled by a plain sample rather than 1 - 2u, so it is added
				// on one side only.
				particle->LifeTime = keyFrame->LifeTime + keyFrame->LifeTimeVariance * random.NextFloat();
			}
			// The reciprocal turns each difference into a rate: alpha going from 1 to 0 over 2
			// seconds gives -0.5 per second.
			v = 1 / particle->LifeTime;
			particle->KeyFrameIndex++;
			fixed (KeyFrame* nextKeyFrame = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
			{
				float r;
				if ((flags & ParticlesFlags.ColorR) != 0)
				{
					r = 1f - random.NextFloat() * 2f;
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
				if ((flags & ParticlesFlags.Frame) != 0)
				{
					r = 1f - random.NextFloat() * 2f;
					// With the Frame flag set, FrameSpeed is chosen so Frame lands on the target.
					// Otherwise the emitter's FrameSpeed replaces the varied value set in
					// InitParticle.
					particle->FrameSpeed = (nextKeyFrame->Frame + nextKeyFrame->FrameVariance * r - particle->Frame) * v;
				}
				else particle->FrameSpeed = layer.Emitter.FrameSpeed;
			}
			return true;
		}
	}
}
