/*
 * Advances one layer of particles each frame, where every particle also drives an emitter record
 * in the layer's BirthLayer, so these particles can spawn particles of their own. Update first
 * ages each particle: while it is inside its current keyframe segment it is integrated by
 * StepParticle, otherwise NextKeyFrame sets new per-second rates or the particle is removed. Then
 * each emitter context of this layer spawns its queued initial particles, and then rate-based
 * ones, each built by InitParticle followed by NextKeyFrame. Particle i of this layer and emitter
 * context i of the parent layer are kept in step, so removal and addition must happen on both
 * together.
 */
namespace Evtero.Particles.Emotion {
	public class LayerUpdater1071106045 : LayerUpdater {
		/// <summary>
		/// Size in bytes of the particle struct that Update reads out of ParticlesData through a
		/// typed pointer.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle14139464);

		/// <summary>
		/// Fills every field of a fresh particle from the emitter's base values plus a random
		/// variance. The delta argument places the emit point between the emitter context's current
		/// and previous position.
		/// </summary>
		protected unsafe void InitParticle(Evtero.Utils.XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta) {
			Vector2D
				v = default, v2;
			float
				f;

			//	Lifetime.
			f = 1f - random.NextFloat() * 2f;
			// Example: LifeTime 2 with variance 0.5 gives a lifetime between 1.5 and 2.5.
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * f;

			// Starts at keyframe 0 with zero age; callers invoke NextKeyFrame right after, which
			// moves the index to 1 and sets the rates.
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0f;

			//	Emit position.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out v);
			Vector2D.Multiply(in v, delta, out v);
			Vector2D.Add(in emitterContext.Position, in v, out particle->EmitPosition);

			//	Position.
			emitter.Function.Function(random, emitter, out v2);

			// v.X and v.Y are kept after this use because the color mask lookup below samples the
			// same random values, so the mask pixel matches where the particle lies within the
			// position variance.
			v.X = random.NextFloat();
			v2.X += (v.X * 2f - 1f) * emitter.PositionVariance.X;
			// The offset is relative to origin, so the transform below acts around that point.
			v2.X += emitter.EmitterPosition.X - origin.X;

			v.Y = random.NextFloat();
			v2.Y += (v.Y * 2f - 1f) * emitter.PositionVariance.Y;
			v2.Y += emitter.EmitterPosition.Y - origin.Y;

			// Only the 2x2 part of the transform is applied; Position stays an offset from
			// EmitPosition, not an absolute point.
			particle->Position.X = transform.A * v2.X + transform.B * v2.Y;
			particle->Position.Y = transform.C * v2.X + transform.D * v2.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			//	Direction.
			f = 1f - random.NextFloat() * 2f;
			// Angle is in degrees; the unit direction is rotated by the same transform as the
			// position.
			Evtero.Utils.MathHelper.CosSin(Evtero.Utils.MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * f), out var fx, out var fy);
			particle->Direction.X = transform.A * fx + transform.B * fy;
			particle->Direction.Y = transform.C * fx + transform.D * fy;

			//	Speed.
			f = 1f - random.NextFloat() * 2f;
			// Scaling the unit direction by speed makes Direction hold the velocity from here on.
			f = emitter.Speed + emitter.SpeedVariance * f;
			particle->Direction.X *= f;
			particle->Direction.Y *= f;

			//	Radial acceleration.
			f = 1f - random.NextFloat() * 2f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * f;

			//	Tangential acceleration.
			f = 1f - random.NextFloat() * 2f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * f;

			//	Direction from emitter.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			//	Color Mask.
			var maskX = (int)(v.X * (emitter.ColorMaskImageSize.Width - 1));
			var maskY = (int)(v.Y * (emitter.ColorMaskImageSize.Height - 1));
			// The mask is read as 32-bit ARGB pixels stored row by row.
			var pixel = (uint*)emitter.ColorMaskImage;
			pixel += maskX + maskY * emitter.ColorMaskImageSize.Width;
			Color c;
			c.Argb = *pixel;
			ColorF colorMask;
			colorMask.R = c.R / 255f;
			colorMask.G = c.G / 255f;
			colorMask.B = c.B / 255f;
			colorMask.A = c.A / 255f;

			f = 1f - random.NextFloat() * 2f;
			// Base color times mask, then blended with the emitter color by ColorInheritance: 0
			// keeps the keyframe color and 1 takes the emitter's. The mask is stored separately
			// because NextKeyFrame multiplies later targets by it too.
			particle->ColorR = emitter.KeyFrames[0].Color.R;
			particle->ColorMaskR = colorMask.R;
			particle->ColorR *= colorMask.R;
			particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * f;

			f = 1f - random.NextFloat() * 2f;
			particle->ColorG = emitter.KeyFrames[0].Color.G;
			particle->ColorMaskG = colorMask.G;
			particle->ColorG *= colorMask.G;
			particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * f;

			f = 1f - random.NextFloat() * 2f;
			particle->ColorB = emitter.KeyFrames[0].Color.B;
			particle->ColorMaskB = colorMask.B;
			particle->ColorB *= colorMask.B;
			particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * f;

			f = 1f - random.NextFloat() * 2f;
			particle->ColorA = emitter.KeyFrames[0].Color.A;
			particle->ColorMaskA = colorMask.A;
			particle->ColorA *= colorMask.A;
			particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * f;

			//	Size.
			f = 1f - random.NextFloat() * 2f;
			// Only the X size is tracked; it is blended with the emitter size the same way as
			// color.
			particle->SizeX = emitter.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * f;
			particle->RenderSizeX = particle->SizeX;

			//	Rotation.
			f = 1f - random.NextFloat() * 2f;
			particle->Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * f;

			//	Frame.
			f = 1f - random.NextFloat() * 2f;
			particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * f;

			//	Frame speed.
			f = 1f - random.NextFloat() * 2f;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * f;
		}
		/// <summary>
		/// frameTime is in milliseconds; 16 ms gives deltaInSeconds 0.016 and frameDelta 62.5.
		/// </summary>
		public override unsafe void Update(Layer layer, Evtero.Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime) {
			float
				deltaInSeconds = frameTime * 0.001f,
				frameDelta = 1f / deltaInSeconds;

			// Pinning keeps the particle buffer in place while raw pointers into it are used.
			fixed (byte* particles = layer.ParticlesData) {
				Particle14139464* p;
				p = (Particle14139464*)particles;

				var parentLayer = layer.BirthLayer;
				var description = layer.Emitter;

				for (int i = 0; i < layer.ParticlesCount; i++) {
					// True while the particle has not reached the start time of the keyframe it is
					// heading to.
					if (ProcessLifeTime(&p[i], description.KeyFrames, deltaInSeconds)) {
						StepParticle(description, &p[i], deltaInSeconds);
					} else {
						// On removal the last particle is swapped into slot i and the parent's
						// emitter at i is removed too, keeping the index pairing.
						if (!NextKeyFrame(random, description, &p[i])) {
							parentLayer.RemoveEmitter(i);
							layer.ParticlesCount--;
							p[i] = p[layer.ParticlesCount];
						}
						else
						{
							// Takes back the time ProcessLifeTime just added, so the retry below
							// applies this frame's time again within the new segment.
							p[i].ElapsedTime -= deltaInSeconds;
						}

						// Reprocesses slot i, which now holds either the same particle in its next
						// segment or the swapped-in last one.
						i--;
						continue;
					}

					//	If emitter was born - update emitter information.
					ref var emitterContext = ref parentLayer.EmitterContexts[i];
					emitterContext.PrevPosition = emitterContext.Position;
					emitterContext.Position = p[i].RenderPosition;
					emitterContext.Direction = p[i].Direction;
					emitterContext.Color.R = p[i].ColorR;
					emitterContext.Color.G = p[i].ColorG;
					emitterContext.Color.B = p[i].ColorB;
					emitterContext.Color.A = p[i].ColorA;
					emitterContext.Size.X = p[i].SizeX;
				}

				//	Emitters.
				var emitterContexts = layer.EmitterContexts;
				// Capped by capacity so writing to p[ParticlesCount] never runs past the buffer.
				var limit = (uint)description.ParticleLimit;

				if (limit > layer.Capacity)
					limit = (uint)layer.Capacity;

				//	Initial particles.
				for (int i = 0; i < layer.EmittersCount; i++) {
					ref var emitterContext = ref emitterContexts[i];

					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < limit) {
						InitParticle(random, description, ref emitterContext, origin, transform, &p[layer.ParticlesCount], 0f);
						// The return value is ignored here; it only reports whether the particle
						// would die.
						NextKeyFrame(random, description, &p[layer.ParticlesCount]);
						ref var particleEmitterInformation = ref parentLayer.AddEmitter();
						particleEmitterInformation.Position = p[layer.ParticlesCount].RenderPosition;
						particleEmitterInformation.PrevPosition = particleEmitterInformation.Position;
						particleEmitterInformation.Direction = p[layer.ParticlesCount].Direction;
						particleEmitterInformation.Color.R = p[layer.ParticlesCount].ColorR;
						particleEmitterInformation.Color.G = p[layer.ParticlesCount].ColorG;
						particleEmitterInformation.Color.B = p[layer.ParticlesCount].ColorB;
						particleEmitterInformation.Color.A = p[layer.ParticlesCount].ColorA;
						particleEmitterInformation.Size.X = p[layer.ParticlesCount].SizeX;
						// The new emitter queues the parent emitter's initial burst for its own
						// children.
						particleEmitterInformation.EmitParticleCount = parentLayer.Emitter.InitialParticleCount;
						particleEmitterInformation.EmitCount = 0f;
						particleEmitterInformation.LifeTime = p[layer.ParticlesCount].LifeTime;
						// A failed EmitProbability roll sets ElapsedTime to float.MinValue; adding
						// frame times keeps it far below startTime, so as long as startTime is not
						// negative that emitter never enters the rate-based window. Its initial
						// burst is still queued.
						particleEmitterInformation.ElapsedTime = random.NextFloat() <= parentLayer.Emitter.EmitProbability ? 0f : float.MinValue;
						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}

				//	Emit.
				var emissionRate = description.EmissionRate;
				// EmissionRate acts as seconds between particles; a rate of 0.01 with delta 0.016
				// and an empty accumulator emits one particle and leaves 0.006.
				if (emissionRate > 0f)
					for (int i = 0; i < layer.EmittersCount; i++) {
						ref var emitterContext = ref emitterContexts[i];
						var elapsedTime = emitterContext.ElapsedTime += deltaInSeconds;

						// A Duration of -1 means the emitter keeps emitting for its whole life.
						if (description.Duration != -1f && elapsedTime > description.Duration)
							continue;

						// The emission window is a fraction of the emitter's own lifetime.
						var startTime = description.StartEmitTimePercent * emitterContext.LifeTime;
						var endTime = description.EndEmitTimePercent * emitterContext.LifeTime;

						if (emitterContext.ElapsedTime < startTime)
							continue;
						if (emitterContext.ElapsedTime >= endTime)
							continue;

						var emitSecondsCount = emitterContext.EmitCount + deltaInSeconds;

						while (emitSecondsCount >= emissionRate && layer.ParticlesCount < limit) {
							emitSecondsCount -= emissionRate;
							// What is left in the accumulator is how long ago in this frame the
							// particle was due; times frameDelta it becomes a frame fraction, so
							// 0.008 of 0.016 spawns it halfway back along the emitter's path.
							InitParticle(random, description, ref emitterContext, origin, transform, &p[layer.ParticlesCount], emitSecondsCount * frameDelta);
							NextKeyFrame(random, description, &p[layer.ParticlesCount]);

							// Ages the new particle by that leftover time; if that already passes
							// keyframe 1, ParticlesCount is not increased and the slot is reused
							// by the next spawn.
							if (ProcessLifeTime(&p[layer.ParticlesCount], description.KeyFrames, emitSecondsCount)) {
								ref var particleEmitterInformation = ref parentLayer.AddEmitter();
								// PrevPosition is taken before and Position after the catch-up
								// step, so the child emitter starts with a path segment.
								particleEmitterInformation.PrevPosition = p[layer.ParticlesCount].RenderPosition;
								StepParticle(description, &p[layer.ParticlesCount], emitSecondsCount);
								particleEmitterInformation.Position = p[layer.ParticlesCount].RenderPosition;
								particleEmitterInformation.Direction = p[layer.ParticlesCount].Direction;
								particleEmitterInformation.Color.R = p[layer.ParticlesCount].ColorR;
								particleEmitterInformation.Color.G = p[layer.ParticlesCount].ColorG;
								particleEmitterInformation.Color.B = p[layer.ParticlesCount].ColorB;
								particleEmitterInformation.Color.A = p[layer.ParticlesCount].ColorA;
								particleEmitterInformation.Size.X = p[layer.ParticlesCount].SizeX;
								particleEmitterInformation.EmitParticleCount = parentLayer.Emitter.InitialParticleCount;
								// Stores the leftover age minus this frame's time, so one more
								// frame of the same length brings the accumulator up to the
								// particle's age.
								particleEmitterInformation.EmitCount = emitSecondsCount - deltaInSeconds;
								particleEmitterInformation.LifeTime = p[layer.ParticlesCount].LifeTime;
								//	Emit probability.
								particleEmitterInformation.ElapsedTime = random.NextFloat() <= parentLayer.Emitter.EmitProbability ? 0f : float.MinValue;
								layer.ParticlesCount++;
							}
						}

						// When the limit stopped the loop, the backlog is cut to less than one
						// interval so it does not build up into a burst.
						if (emitSecondsCount >= emissionRate)
							emitSecondsCount %= emissionRate;

						emitterContext.EmitCount = emitSecondsCount;
					}
			}
		}
		/// <summary>
		/// Adds elapsed time and returns true while the age is below the start of the keyframe at
		/// KeyFrameIndex; LifeTime 2 and StartTimePercent 0.5 end the segment at 1 second.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds) {
			particle->ElapsedTime += timeInSeconds;

			//	Процесс жизни.
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}
		/// <summary>
		/// Integrates one time step: keyframe rates, forces into velocity, velocity and wind into
		/// position, and then render-only offsets for blend and turbulence.
		/// </summary>
		protected unsafe void StepParticle(Emitter description, Particle14139464* particle, float timeInSeconds) {
			//	Color.
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			//	Size.
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;

			//	Rotation.
			particle->Rotate += particle->DeltaRotate * timeInSeconds;

			//	Frame.
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			//	Position.
			//	Gravity + Centripetal + Magnet.
			var force = Vector2D.Zero;
			//	Centripetal.
			Vector2D a = default, b;
			float f;

			// Radial and tangential forces need a direction from the emit point, so they are
			// skipped when the offset is zero; b is a at right angles.
			if (particle->Position.X != 0 || particle->Position.Y != 0) {
				Vector2D.Normalize(in particle->Position, out a);
				b = new Vector2D(a.Y, -a.X);
				a.X *= particle->RadialAccel;
				a.Y *= particle->RadialAccel;
				b.X *= particle->TangentialAccel;
				b.Y *= particle->TangentialAccel;
				force.X = a.X + b.X;
				force.Y = a.Y + b.Y;
			}

			//	Gravity.
			force.X += description.Gravity.X;
			force.Y += description.Gravity.Y;

			//	Magnet.
			a = new Vector2D((description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce, (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce);

			//	Air resistance.
			b = new Vector2D(-particle->Direction.X * description.AirResistance, -particle->Direction.Y * description.AirResistance);

			//	Accumulate forces.
			Vector2D.Add(in force, in a, out force);
			Vector2D.Add(in force, in b, out force);

			//	Force * time
			particle->Direction.X += force.X * timeInSeconds;
			particle->Direction.Y += force.Y * timeInSeconds;

			// Viscosity is raised to the step length in whole milliseconds, so 0.0159 s counts as
			// 15 and Viscosity 0.99 over 16 ms damps velocity by 0.99 to the 16th.
			f = Evtero.Utils.MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
			particle->Direction.X *= f;
			particle->Direction.Y *= f;

			//	Position + wind
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			particle->Position.X += description.Wind.X * timeInSeconds;
			particle->Position.Y += description.Wind.Y * timeInSeconds;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			//	Position + Blend
			f = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, f, out particle->RenderPosition);

			//	Position + Turbulence.
			Vector2D turbulence;
			// Converts the render position into 0..1 coordinates of TurbulenceArea; only points
			// inside it are sampled.
			turbulence.X = (particle->RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
			turbulence.Y = (particle->RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;

			if (turbulence.X >= 0f && turbulence.Y >= 0f)
				if (turbulence.X < 1f && turbulence.Y < 1f) {
					// Turbulence ramps in over TurbulenceFadeInTime seconds of age.
					var fadeIn = particle->ElapsedTime / description.TurbulenceFadeInTime;

					if (fadeIn > 1f)
						fadeIn = 1f;

					var turbulenceMapImage = (byte*)description.TurbulenceMapImage;
					// The map holds one byte per pixel; the Y sample swaps the coordinates, so on
					// a 4x4 map the point (0.25,0.5) reads index 9 for X and index 6 for Y.
					float valueX = turbulenceMapImage[(int)(turbulence.X * description.TurbulenceMapImageSize.Width) + (int)(turbulence.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
					float valueY = turbulenceMapImage[(int)(turbulence.Y * description.TurbulenceMapImageSize.Width) + (int)(turbulence.X * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];

					valueX /= 255f;
					valueY /= 255f;
					// Bytes 0..255 map to -1..1 before scaling, so turbulence pushes both ways.
					turbulence.X = valueX * 2f - 1f;
					turbulence.Y = valueY * 2f - 1f;
					Vector2D.Multiply(in turbulence, description.TurbulenceAffectPosition * fadeIn, out turbulence);

					Vector2D.Add(in particle->RenderPosition, in turbulence, out particle->RenderPosition);

					// The X sample also changes the rendered size, which is clamped at zero;
					// turbulence never changes the stored SizeX.
					var affSize = description.TurbulenceAffectSize * fadeIn;
					valueX = valueX * 2f - 1f;
					valueX *= affSize;
					particle->RenderSizeX += valueX;

					if (particle->RenderSizeX < 0f)
						particle->RenderSizeX = 0f;
				}
		}
		/// <summary>
		/// Sets per-second rates that carry each flagged property from its current value to the
		/// next keyframe's value plus variance, arriving as the segment ends. It returns false when
		/// the particle should die.
		/// </summary>
		protected unsafe bool NextKeyFrame(Evtero.Utils.XorshiftRandom random, Emitter emitter, Particle14139464* particle) {
			// At the last keyframe the particle dies unless Loopback is set and it has a lifetime;
			// with Loopback it restarts from keyframe 0 and age 0.
			if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
				if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0f)
					return false;
				else {
					particle->KeyFrameIndex = 0;
					particle->ElapsedTime = 0f;
				}
			// Flags come from the keyframe being left, so they choose which properties change
			// during the next segment.
			ref var keyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
			var flags = keyFrame.UpdateFlags;
			particle->KeyFrameIndex += 1;

			float keyFrameDelta;
			float frDelta, frVar;

			ref var nextKeyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
			// One over the seconds left until the next keyframe; LifeTime 2, StartTimePercent 0.5
			// and age 0.2 give 1/0.8 = 1.25.
			keyFrameDelta = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			if ((flags & ParticlesFlags.ColorR) != 0) {
				frDelta = 1f - random.NextFloat() * 2f;
				// The target is multiplied by the particle's mask, so the mask's tint stays across
				// keyframes.
				var value1 = nextKeyFrame.Color.R * particle->ColorMaskR;
				particle->DeltaColorR = (value1 + nextKeyFrame.ColorVariance.R * frDelta - particle->ColorR) * keyFrameDelta;
			} else
				particle->DeltaColorR = 0f;

			if ((flags & ParticlesFlags.ColorG) != 0) {
				frDelta = 1f - random.NextFloat() * 2f;
				var value2 = nextKeyFrame.Color.G * particle->ColorMaskG;
				particle->DeltaColorG = (value2 + nextKeyFrame.ColorVariance.G * frDelta - particle->ColorG) * keyFrameDelta;
			} else
				particle->DeltaColorG = 0f;

			if ((flags & ParticlesFlags.ColorB) != 0) {
				frDelta = 1f - random.NextFloat() * 2f;
				var value3 = nextKeyFrame.Color.B * particle->ColorMaskB;
				particle->DeltaColorB = (value3 + nextKeyFrame.ColorVariance.B * frDelta - particle->ColorB) * keyFrameDelta;
			} else
				particle->DeltaColorB = 0f;

			if ((flags & ParticlesFlags.ColorA) != 0) {
				frDelta = 1f - random.NextFloat() * 2f;
				var value4 = nextKeyFrame.Color.A * particle->ColorMaskA;
				particle->DeltaColorA = (value4 + nextKeyFrame.ColorVariance.A * frDelta - particle->ColorA) * keyFrameDelta;
			} else
				particle->DeltaColorA = 0f;

			if ((flags & ParticlesFlags.SizeX) != 0) {
				frDelta = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * frDelta - particle->SizeX) * keyFrameDelta;
			} else
				particle->DeltaSizeX = 0f;

			if ((flags & ParticlesFlags.Rotate) != 0) {
				frDelta = 1f - random.NextFloat() * 2f;
				particle->DeltaRotate
					= (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * frDelta - particle->Rotate) * keyFrameDelta;
			} else
				particle->DeltaRotate = 0f;

			// Drawn whether or not the Frame flag is set, so the random sequence does not depend
			// on the flag.
			frVar = 1f - random.NextFloat() * 2f;

			// With the flag, FrameSpeed is set to reach the target frame at the segment's end;
			// without it, FrameSpeed is drawn again from the emitter's speed and variance.
			if ((flags & ParticlesFlags.Frame) != 0)
				particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * frVar - particle->Frame) * keyFrameDelta;
			else
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * frVar;
			return true;
		}
	}
}
