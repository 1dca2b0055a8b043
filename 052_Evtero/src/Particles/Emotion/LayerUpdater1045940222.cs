/*
 * Simulates one layer of keyframed 2D particles stored as raw Particle5750856 structs in the
 * layer's byte buffer, with layer.ParticlesCount live entries at the front. Update first ages
 * every particle: ProcessLifeTime advances its clock, StepParticle integrates it until the next
 * keyframe's start time, and NextKeyFrame then sets new per-second rates. When the keyframes run
 * out, the particle is turned into an emitter on the death layer and removed. Update then spawns
 * new particles, first from each emitter's pending burst count and then at the emission rate.
 * Every spawn calls InitParticle and then NextKeyFrame, because ProcessLifeTime compares against
 * the keyframe that NextKeyFrame selects.
 */
using Evtero.Utils;
using static Evtero.Utils.MathHelper;
namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1045940222 : LayerUpdater
	{
		/// <summary>
		/// Update reinterprets layer.ParticlesData as an array of Particle5750856, so this is the
		/// per-particle stride of that buffer.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle5750856);
		protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
		{
			var variance = new Vector2D();
			var position = new Vector2D();
			// If NextFloat yields 0..1, each such multiplier lies in -1..1, so base + variance *
			// multiplier spreads around the base; for example, LifeTime 2 with variance 0.5 gives
			// 1.5 to 2.5.
			var multiplier = 1.0f - random.NextFloat() * 2.0f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * multiplier;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;
			var emitterDelta = new Vector2D();
			// delta places the spawn point between the current and previous emitter positions:
			// with Position (10,0), PrevPosition (0,0) and delta 0.25, EmitPosition is (10,0) +
			// (-10,0) * 0.25 = (7.5,0); delta 0 spawns at the current position.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterDelta);
			Vector2D.Multiply(in emitterDelta, delta, out emitterDelta);
			Vector2D.Add(in emitterContext.Position, in emitterDelta, out particle->EmitPosition);
			// The shape function gives a base offset, to which variance and the emitter's offset
			// from origin are added, and the result is passed through the transform's 2x2 matrix.
			// Position stays relative to EmitPosition, and RenderPosition is their sum.
			emitter.Function.Function(random, emitter, out position);
			variance.X = random.NextFloat();
			position.X += (variance.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			position.X += emitter.EmitterPosition.X - origin.X;
			variance.Y = random.NextFloat();
			position.Y += (variance.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			position.Y += emitter.EmitterPosition.Y - origin.Y;
			particle->Position.X = transform.A * position.X + transform.B * position.Y;
			particle->Position.Y = transform.C * position.X + transform.D * position.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			multiplier = 1.0f - random.NextFloat() * 2.0f;
			// Angle is in degrees, and the direction goes through the same matrix before speed
			// scales it, so a scaling transform also scales launch speed.
			CosSin(ToRadians(emitter.Angle + emitter.AngleVariance * multiplier), out var x, out var y);
			particle->Direction.X = transform.A * x + transform.B * y;
			particle->Direction.Y = transform.C * x + transform.D * y;
			multiplier = 1.0f - random.NextFloat() * 2.0f;
			var speed = emitter.Speed + emitter.SpeedVariance * multiplier;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;
			multiplier = 1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * multiplier;
			multiplier = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * multiplier;
			// The inherited emitter velocity is added after the transform and is not rotated by
			// it.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
			multiplier = 1.0f - random.NextFloat() * 2.0f;
			// Each channel blends keyframe 0 with the emitter context's value by the inheritance
			// factor before variance is added: keyframe R 1.0, context R 0.2 and inheritance 0.5
			// give 0.6.
			particle->ColorR = emitter.KeyFrames[0].Color.R;
			particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * multiplier;
			multiplier = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorG = emitter.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * multiplier;
			multiplier = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorB = emitter.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * multiplier;
			multiplier = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorA = emitter.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * multiplier;
			multiplier = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeX = emitter.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * multiplier;
			particle->RenderSizeX = particle->SizeX;
			multiplier = 1.0f - random.NextFloat() * 2.0f;
			particle->Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * multiplier;
			multiplier = 1.0f - random.NextFloat() * 2.0f;
			particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * multiplier;
			multiplier = 1.0f - random.NextFloat() * 2.0f;
			// NextKeyFrame, called right after this in Update, overwrites FrameSpeed whenever it
			// returns true.
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * multiplier;
		}
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
		{
			// frameTime is in milliseconds (16 becomes 0.016 s). The inverse converts leftover
			// emit time into InitParticle's 0..1 delta.
			var timeInSeconds = frameTime * 0.001f;
			var invTiemInSeconds = 1.0f / timeInSeconds;
			fixed (byte* pParticlesData = layer.ParticlesData)
			{
				var particles = (Particle5750856*)pParticlesData;
				var deathLayer = layer.DeathLayer;
				var description = layer.Emitter;
				// After a keyframe change or a removal, i-- revisits the same slot. A particle
				// whose clock was rewound by one step gets that step again and may cross several
				// keyframes in one frame, and a particle swapped in from the end gets its own
				// update.
				for (var i = 0;i < layer.ParticlesCount;i++)
				{
					if (ProcessLifeTime(&particles[i], description.KeyFrames, timeInSeconds))
					{
						StepParticle(description, &particles[i], timeInSeconds);
					}
					else
					{
						if (!NextKeyFrame(random, description, &particles[i]))
						{
							// The dying particle's final position, velocity, colour, size and
							// lifetime seed a new emitter on the death layer.
							ref var emitter = ref deathLayer.AddEmitter();
							emitter.Position = particles[i].RenderPosition;
							emitter.PrevPosition = emitter.Position;
							emitter.Direction = particles[i].Direction;
							emitter.Color.R = particles[i].ColorR;
							emitter.Color.G = particles[i].ColorG;
							emitter.Color.B = particles[i].ColorB;
							emitter.Color.A = particles[i].ColorA;
							emitter.Size.X = particles[i].SizeX;
							emitter.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
							emitter.EmitCount = 0.0f;
							emitter.LifeTime = particles[i].LifeTime;
							// float.MinValue keeps ElapsedTime far below any emit window, so in
							// rate emission as done in this Update, the probability roll decides
							// whether that emitter ever emits by rate.
							emitter.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;
							// This is a swap-remove: the last particle moves into slot i, so order
							// is not kept; when i is the last slot, it copies onto itself.
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// This undoes this frame's step so the revisit through ProcessLifeTime
							// adds it once against the new keyframe instead of twice.
							particles[i].ElapsedTime -= timeInSeconds;
						}
						i--;
					}
				}
				var emitters = layer.EmitterContexts;
				// The limit is clamped to the buffer capacity so spawns never index past the
				// pinned array.
				var particleLimit = (uint)description.ParticleLimit;
				if (particleLimit > layer.Capacity)
				{
					particleLimit = layer.Capacity;
				}
				// Burst emission drains each emitter's pending count while there is room. The
				// remainder stays for later frames, and these particles spawn at delta 0 without a
				// step this frame.
				for (var i = 0;i < layer.EmittersCount;i++)
				{
					ref var emitter = ref emitters[i];
					while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						InitParticle(random, description, ref emitter, origin, transform, &particles[layer.ParticlesCount], 0.0f);
						NextKeyFrame(random, description, &particles[layer.ParticlesCount]);
						layer.ParticlesCount++;
						emitter.EmitParticleCount--;
					}
				}
				// EmissionRate is seconds per particle. EmitCount accumulates time and each spawn
				// spends one interval, and a Duration of -1 means the emitter never stops.
				var emitRate = description.EmissionRate;
				if (emitRate > 0.0f)
				{
					for (var i = 0;i < layer.EmittersCount;i++)
					{
						ref var emitter = ref emitters[i];
						emitter.ElapsedTime = emitter.ElapsedTime + timeInSeconds;
						if (description.Duration == -1.0f || emitter.ElapsedTime <= description.Duration)
						{
							var startEmit = description.StartEmitTimePercent * emitter.LifeTime;
							var endEmit = description.EndEmitTimePercent * emitter.LifeTime;
							if (emitter.ElapsedTime >= startEmit && emitter.ElapsedTime < endEmit)
							{
								// With EmitCount 0.01, a step of 0.016 and a rate of 0.01,
								// emitCount is 0.026. The first spawn leaves 0.016, giving delta 1
								// at PrevPosition and a 0.016 step; the second leaves 0.006,
								// giving delta 0.375 and a 0.006 step. The 0.006 carries over, so
								// earlier births sit further back and are simulated longer.
								var emitCount = emitter.EmitCount + timeInSeconds;
								while (emitCount >= emitRate && layer.ParticlesCount < particleLimit)
								{
									emitCount -= emitRate;
									InitParticle(random, description, ref emitter, origin, transform, &particles[layer.ParticlesCount], emitCount * invTiemInSeconds);
									NextKeyFrame(random, description, &particles[layer.ParticlesCount]);
									// A spawn that is already past its first keyframe time is not
									// counted, so its slot is reused by the next iteration.
									if (ProcessLifeTime(&particles[layer.ParticlesCount], description.KeyFrames, emitCount))
									{
										StepParticle(description, &particles[layer.ParticlesCount], emitCount);
										layer.ParticlesCount++;
									}
								}
								// When the particle limit stops the loop, the backlog is cut to
								// under one interval so a later free-up does not release a burst.
								if (emitCount >= emitRate)
								{
									emitCount %= emitRate;
								}
								emitter.EmitCount = emitCount;
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// KeyFrameIndex already points at the upcoming keyframe. With LifeTime 2 and
		/// StartTimePercent 0.5, this returns false once ElapsedTime reaches 1 s.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime = particle->ElapsedTime + timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}
		/// <summary>
		/// Interpolated properties change linearly by their per-second deltas. Forces then update
		/// velocity, and velocity then updates position, in explicit Euler order.
		/// </summary>
		protected unsafe void StepParticle(Emitter description, Particle5750856* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			particle->Frame += timeInSeconds * particle->FrameSpeed;
			var resultAccel = Vector2D.Zero;
			// Radial and tangential acceleration follow the offset from EmitPosition. They are
			// skipped at zero offset, where there is no direction to normalise, and the tangent is
			// the radial unit rotated by (y, -x).
			if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
			{
				var radialAccel = new Vector2D();
				Vector2D.Normalize(in particle->Position, out radialAccel);
				var tangentialAccel = new Vector2D(radialAccel.Y, -radialAccel.X);
				radialAccel.X *= particle->RadialAccel;
				radialAccel.Y *= particle->RadialAccel;
				tangentialAccel.X *= particle->TangentialAccel;
				tangentialAccel.Y *= particle->TangentialAccel;
				resultAccel.X = radialAccel.X + tangentialAccel.X;
				resultAccel.Y = radialAccel.Y + tangentialAccel.Y;
			}
			resultAccel.X += description.Gravity.X;
			resultAccel.Y += description.Gravity.Y;
			var magneticAccel = new Vector2D();
			// The magnetic pull grows linearly with the distance between the particle's absolute
			// position and MagneticPoint.
			magneticAccel.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
			magneticAccel.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;
			Vector2D.Add(in resultAccel, in magneticAccel, out resultAccel);
			var airResistance = new Vector2D();
			airResistance.X = -particle->Direction.X * description.AirResistance;
			airResistance.Y = -particle->Direction.Y * description.AirResistance;
			Vector2D.Add(in resultAccel, in airResistance, out resultAccel);
			particle->Direction.X += resultAccel.X * timeInSeconds;
			particle->Direction.Y += resultAccel.Y * timeInSeconds;
			// Viscosity is raised to whole elapsed milliseconds with the fraction truncated: 0.99
			// over 16 ms gives about 0.851.
			var speedMultiplier = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000.0f));
			particle->Direction.X *= speedMultiplier;
			particle->Direction.Y *= speedMultiplier;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			// Wind moves position directly, so air resistance and viscosity never slow it.
			particle->Position.X += description.Wind.X * timeInSeconds;
			particle->Position.Y += description.Wind.Y * timeInSeconds;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			// The mix factor grows with age: with multiplier 1, a particle halfway through its
			// life uses 0.5.
			var blendAlpha = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, blendAlpha, out particle->RenderPosition);
		}
		/// <summary>
		/// Computes per-second rates so each flagged property reaches the next keyframe's value
		/// plus fresh variance just as ElapsedTime reaches that keyframe's start time; unflagged
		/// properties get a zero rate and hold still.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle5750856* particle)
		{
			// At the last keyframe the particle either restarts from keyframe 0 with elapsed time
			// reset, or reports false, which the caller treats as death. A particle with no
			// lifetime dies even with Loopback.
			if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
			{
				if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0.0f)
				{
					return false;
				}
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0f;
			}
			ref var keyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
			var flags = keyFrame.UpdateFlags;
			// The index advances before nextKeyFrame is read, and ProcessLifeTime relies on it
			// pointing at the target keyframe.
			particle->KeyFrameIndex = particle->KeyFrameIndex + 1;
			float multiplier;
			float variance;
			float color;
			float x;
			float y;
			float a;
			ref var nextKeyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
			// ColorR 0.2 to next R 1.0, a next start of 0.5 * LifeTime 2 = 1 s and elapsed 0.2
			// give multiplier 1.25 and a rate of 1.0 per second.
			multiplier = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				color = nextKeyFrame.Color.R;
				particle->DeltaColorR = (color + nextKeyFrame.ColorVariance.R * variance - particle->ColorR) * multiplier;
			}
			else
			{
				particle->DeltaColorR = 0.0f;
			}
			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				x = nextKeyFrame.Color.G;
				particle->DeltaColorG = (x + nextKeyFrame.ColorVariance.G * variance - particle->ColorG) * multiplier;
			}
			else
			{
				particle->DeltaColorG = 0.0f;
			}
			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				y = nextKeyFrame.Color.B;
				particle->DeltaColorB = (y + nextKeyFrame.ColorVariance.B * variance - particle->ColorB) * multiplier;
			}
			else
			{
				particle->DeltaColorB = 0.0f;
			}
			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				a = nextKeyFrame.Color.A;
				particle->DeltaColorA = (a + nextKeyFrame.ColorVariance.A * variance - particle->ColorA) * multiplier;
			}
			else
			{
				particle->DeltaColorA = 0.0f;
			}
			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * variance - particle->SizeX) * multiplier;
			}
			else
			{
				particle->DeltaSizeX = 0.0f;
			}
			if ((flags & ParticlesFlags.Rotate) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * variance - particle->Rotate) * multiplier;
			}
			else
			{
				particle->DeltaRotate = 0.0f;
			}
			// This draw happens whether or not Frame is flagged. Without the flag, FrameSpeed goes
			// back to the emitter's base speed with new variance instead of interpolating.
			variance = 1.0f - random.NextFloat() * 2.0f;
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * variance - particle->Frame) * multiplier;
			}
			else
			{
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
			}
			return true;
		}
	}
}
