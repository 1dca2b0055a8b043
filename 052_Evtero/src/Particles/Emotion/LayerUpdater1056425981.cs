/*
 * Simulates one particle layer whose particles live as raw structs in a byte buffer, and each live
 * particle also drives an emitter context in a child birth layer. Update first advances existing
 * particles: ProcessLifeTime adds time and reports whether the current keyframe segment is still
 * running, StepParticle integrates colour, size, rotation, frame and motion, and NextKeyFrame
 * either sets up per-second deltas toward the next keyframe or signals removal. It then spawns
 * burst particles and rate-based particles with InitParticle, and each spawn gets a matching
 * context in the birth layer. Particle i is read together with birth-layer context i, so every add
 * or remove happens in both at once.
 */
namespace Evtero.Particles.Emotion;

using System;
using System.Diagnostics.CodeAnalysis;
using Evtero;
using Evtero.Text;
using Evtero.Utils;

public class LayerUpdater1056425981 : LayerUpdater {

	/// <summary>
	/// Byte size of one particle record; Update reinterprets ParticlesData as a contiguous array of
	/// this struct.
	/// </summary>
	public override unsafe int ParticleSize { get {
		return sizeof(Particle16236616);
	} }

	/// <summary>
	/// delta is the fraction of the way back from the emitter's current position toward its
	/// previous one, e.g. Position (10,0), PrevPosition (0,0) and delta 0.25 give EmitPosition
	/// (7.5,0).
	/// </summary>
	protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta) {
		Vector2D dv = default;
		// Maps a NextFloat value u to 1 - 2u, so u = 0.25 gives 0.5; each variance below is scaled
		// by such a value in both directions around its base.
		float rval = (1f - random.NextFloat() * 2f);
		Vector2D position;

		particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rval;
		particle->KeyFrameIndex = 0;
		particle->ElapsedTime = 0f;
		Vector2D emitOffset = default;
		Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitOffset);
		Vector2D.Multiply(in emitOffset, delta, out emitOffset);
		Vector2D.Add(in emitterContext.Position, in emitOffset, out particle->EmitPosition);

		// The shape function gives the base offset, which is jittered by PositionVariance, shifted
		// by the emitter position relative to origin, and then put through only the 2x2 part of
		// transform.
		emitter.Function.Function(random, emitter, out position);
		// The raw samples stay in dv because they also pick the colour-mask pixel below, tying a
		// particle's tint to its jittered position.
		dv.X = random.NextFloat();
		position.X += (dv.X * 2f - 1f) * emitter.PositionVariance.X;
		position.X += emitter.EmitterPosition.X - origin.X;
		dv.Y = random.NextFloat();
		position.Y += (dv.Y * 2f - 1f) * emitter.PositionVariance.Y;
		position.Y += emitter.EmitterPosition.Y - origin.Y;
		particle->Position.X = transform.A * position.X + transform.B * position.Y;
		particle->Position.Y = transform.C * position.X + transform.D * position.Y;

		// Position stays relative to EmitPosition so StepParticle can take radial and tangential
		// directions around the emit point.
		particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
		particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

		rval = (1f - random.NextFloat() * 2f);


		// The angle is turned into a unit vector, rotated by transform and scaled by speed; the
		// inherited emitter direction is added afterwards without the transform.
		MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rval), out float x, out float y);
		particle->Direction.X = transform.A * x + transform.B * y;
		particle->Direction.Y = transform.C * x + transform.D * y;
		rval = (1f - random.NextFloat() * 2f);
		float speed = emitter.Speed + emitter.SpeedVariance * rval;
		particle->Direction.X *= speed;
		particle->Direction.Y *= speed;

		rval = (1f - random.NextFloat() * 2f);
		particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rval;
		rval = (1f - random.NextFloat() * 2f);
		particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rval;
		particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
		particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

		// Picks the mask pixel from the same samples, e.g. dv.X = 0.5 with width 65 gives column
		// 32, then converts its ARGB bytes to the 0..1 range.
		int sx = (int)(dv.X * (emitter.ColorMaskImageSize.Width - 1));
		int sy = (int)(dv.Y * (emitter.ColorMaskImageSize.Height - 1));
		uint* colorMaskImage = (uint*)emitter.ColorMaskImage;
		colorMaskImage += sx + sy * emitter.ColorMaskImageSize.Width;
		Color cmColor;
		cmColor.Argb = *colorMaskImage;
		ColorF cmColorF;
		cmColorF.R = cmColor.R * (1F / 255F);
		cmColorF.G = cmColor.G * (1F / 255F);
		cmColorF.B = cmColor.B * (1F / 255F);
		cmColorF.A = cmColor.A * (1F / 255F);

		rval = (1f - random.NextFloat() * 2f);
		// Keyframe-0 colour is scaled by the mask and blended toward the parent colour by
		// ColorInheritance, e.g. colour 1, mask 0.5, inheritance 0.25 and parent 0.2 give 0.425
		// before variance; the mask is stored so NextKeyFrame scales its targets the same way.
		particle->ColorR = emitter.KeyFrames[0].Color.R;
		particle->ColorMaskR = cmColorF.R;
		particle->ColorR *= cmColorF.R;
		particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
		particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * rval;

		rval = (1f - random.NextFloat() * 2f);
		particle->ColorG = emitter.KeyFrames[0].Color.G;
		particle->ColorMaskG = cmColorF.G;
		particle->ColorG *= cmColorF.G;
		particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
		particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * rval;

		rval = (1f - random.NextFloat() * 2f);
		particle->ColorB = emitter.KeyFrames[0].Color.B;
		particle->ColorMaskB = cmColorF.B;
		particle->ColorB *= cmColorF.B;
		particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
		particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * rval;

		rval = (1f - random.NextFloat() * 2f);
		particle->ColorA = emitter.KeyFrames[0].Color.A;
		particle->ColorMaskA = cmColorF.A;
		particle->ColorA *= cmColorF.A;
		particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
		particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * rval;

		rval = (1f - random.NextFloat() * 2f);
		// Size follows the same inheritance blend without a mask, and RenderSize starts equal to
		// it.
		particle->SizeX = emitter.KeyFrames[0].Size.X;
		particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
		particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * rval;
		particle->RenderSizeX = particle->SizeX;

		rval = (1f - random.NextFloat() * 2f);
		particle->SizeY = emitter.KeyFrames[0].Size.Y;
		particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
		particle->SizeY += emitter.KeyFrames[0].SizeVariance.Y * rval;
		particle->RenderSizeY = particle->SizeY;

		rval = (1f - random.NextFloat() * 2f);
		// Rotate, Frame and FrameSpeed are only start values; NextKeyFrame sets the deltas or
		// frame speed that move them.
		particle->Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * rval;
		rval = (1f - random.NextFloat() * 2f);
		particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * rval;
		rval = (1f - random.NextFloat() * 2f);
		particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rval;
	}

	/// <summary>
	/// frameTime is in milliseconds and becomes seconds; invDelta turns a spawned particle's age in
	/// seconds into the position fraction InitParticle expects.
	/// </summary>
	public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime) {
		int i;
		float tmpf;
		EmitterContext[] emitterContexts;
		Emitter emitter;
		Layer subLayer;
		uint particleLimit;
		float invDelta;
		float timedelta = frameTime * (1f / 1000f);

		invDelta = 1f / timedelta;
		fixed (byte* pParticlesData = layer.ParticlesData) {
			Particle16236616* particles = (Particle16236616*)pParticlesData;
			subLayer = layer.BirthLayer;

			emitter = layer.Emitter;
			// The emitter's limit is capped at the layer capacity, and every spawn loop checks
			// ParticlesCount against this cap before writing at particles + ParticlesCount.
			particleLimit = (uint)emitter.ParticleLimit;
			if (particleLimit > layer.Capacity) {
				particleLimit = layer.Capacity;
			}

			for (i = 0; i < layer.ParticlesCount; i++) {
				// True means the particle is still inside its current segment and is integrated;
				// false means it reached the target keyframe's start time.
				if (ProcessLifeTime(particles + i, emitter.KeyFrames, timedelta)) {
					StepParticle(emitter, particles + i, timedelta);
				} else {
					// When no next keyframe exists, the birth-layer context is removed and the
					// last particle is copied into slot i, so the count shrinks without a gap.
					if (!NextKeyFrame(random, emitter, particles + i)) {
						subLayer.RemoveEmitter(i);
						layer.ParticlesCount--;
						particles[i] = particles[layer.ParticlesCount];
					}
					else
					{
						// Undoes this frame's time because the retry below adds it again; after a
						// loopback reset to 0 the retry brings ElapsedTime back to 0.
						particles[i].ElapsedTime -= timedelta;
					}
					// Revisits index i, which now holds either the same particle with new deltas
					// or the particle moved in from the end.
					i--;
					continue;
				}
				// Mirrors the particle into its birth-layer context, keeping the old position in
				// PrevPosition so child spawns can be placed between the two.
				ref EmitterContext emitterContext = ref subLayer.EmitterContexts[i];

				emitterContext.PrevPosition = emitterContext.Position;
				emitterContext.Position = particles[i].RenderPosition;
				emitterContext.Direction = particles[i].Direction;
				emitterContext.Color.R = particles[i].ColorR;
				emitterContext.Color.G = particles[i].ColorG;
				emitterContext.Color.B = particles[i].ColorB;
				emitterContext.Color.A = particles[i].ColorA;
				emitterContext.Size.X = particles[i].SizeX;
				emitterContext.Size.Y = particles[i].SizeY;
			}

			emitterContexts = layer.EmitterContexts;
			for (i = 0; i < layer.EmittersCount; i++) {
				ref EmitterContext emitterContext = ref emitterContexts[i];

				// Burst emission spends EmitParticleCount one particle at a time at delta 0, i.e.
				// at the context's current position, until the count or the limit runs out.
				while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit) {
					InitParticle(random, emitter, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0f);
					NextKeyFrame(random, emitter, particles + layer.ParticlesCount);

					ref EmitterContext subEmitterContext = ref subLayer.AddEmitter();

					subEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
					// PrevPosition equals Position, so the new child context starts with no
					// interpolation offset.
					subEmitterContext.PrevPosition = subEmitterContext.Position;
					subEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
					subEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
					subEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
					subEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
					subEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
					subEmitterContext.Size.X = particles[layer.ParticlesCount].SizeX;
					subEmitterContext.Size.Y = particles[layer.ParticlesCount].SizeY;
					subEmitterContext.EmitParticleCount = subLayer.Emitter.InitialParticleCount;
					subEmitterContext.EmitCount = 0f;
					subEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
					// When the probability roll fails, ElapsedTime becomes float.MinValue; in this
					// class's rate loop such a context stays below any non-negative start time and
					// emits nothing by rate.
					subEmitterContext.ElapsedTime = random.NextFloat() <= subLayer.Emitter.EmitProbability ? 0f : float.MinValue;

					// The count is raised only after the child context has read the new particle's
					// slot.
					layer.ParticlesCount++;

					emitterContext.EmitParticleCount--;
				}
			}

			// EmissionRate acts as seconds per particle: EmitCount piles up elapsed seconds and
			// each spawn uses up one interval.
			tmpf = emitter.EmissionRate;
			if (tmpf > 0) {
				for (i = 0; i < layer.EmittersCount; i++) {
					ref EmitterContext emitterContext = ref emitterContexts[i];

					// ElapsedTime advances even on skipped frames; a Duration of -1 disables the
					// cutoff.
					float elpasedTime = (emitterContext.ElapsedTime += timedelta);
					if (emitter.Duration != -1 && elpasedTime > emitter.Duration) {
						continue;
					}

					// The emit window is a share of the context's lifetime, e.g. 0.2 and 0.8 of a
					// 5 s life allow emission only from 1 s to 4 s.
					float startEmitTime = emitter.StartEmitTimePercent * emitterContext.LifeTime;
					float endEmitTime = emitter.EndEmitTimePercent * emitterContext.LifeTime;
					if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime >= endEmitTime) {
						continue;
					}

					// E.g. EmitCount 0.005, timedelta 0.016 and interval 0.01 give 0.021; spawns
					// come with leftovers 0.011 (fraction 0.6875) and 0.001 (0.0625), and 0.001
					// carries over.
					float emitCount = emitterContext.EmitCount + timedelta;
					while (emitCount >= tmpf && layer.ParticlesCount < particleLimit) {
						emitCount -= tmpf;
						InitParticle(random, emitter, ref emitterContext, origin, transform, particles + layer.ParticlesCount, emitCount * invDelta);
						NextKeyFrame(random, emitter, particles + layer.ParticlesCount);

						// The leftover is the newborn's age, so it is advanced by that much at
						// once; if that already ends its first segment, the count is not raised
						// and the slot is reused.
						if (ProcessLifeTime(particles + layer.ParticlesCount, emitter.KeyFrames, emitCount)) {
							ref EmitterContext subEmitterContext = ref subLayer.AddEmitter();

							// PrevPosition takes the spawn point before stepping and Position the
							// point after it, so the child interpolates across the particle's
							// first movement.
							subEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
							StepParticle(emitter, particles + layer.ParticlesCount, emitCount);
							subEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
							subEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
							subEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
							subEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
							subEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
							subEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
							subEmitterContext.Size.X = particles[layer.ParticlesCount].SizeX;
							subEmitterContext.Size.Y = particles[layer.ParticlesCount].SizeY;
							subEmitterContext.EmitParticleCount = subLayer.Emitter.InitialParticleCount;
							// The child's accumulator starts below zero by the part of the frame
							// before the particle existed, e.g. age 0.011 with timedelta 0.016
							// gives -0.005.
							subEmitterContext.EmitCount = emitCount - timedelta;
							subEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
							subEmitterContext.ElapsedTime = random.NextFloat() <= subLayer.Emitter.EmitProbability ? 0f : float.MinValue;

							layer.ParticlesCount++;
						}
					}
					// When the limit stops spawning, the leftover time is cut to less than one
					// interval so no backlog builds up.
					if (emitCount >= tmpf) {
						emitCount %= tmpf;
					}

					emitterContext.EmitCount = emitCount;
				}
			}
		}
	}

	/// <summary>
	/// Adds time and reports whether it is still before the start of keyframe KeyFrameIndex, which
	/// NextKeyFrame left pointing at the target frame, e.g. LifeTime 2 with StartTimePercent 0.5
	/// stays true until ElapsedTime reaches 1.
	/// </summary>
	protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds) {
		particle->ElapsedTime += timeInSeconds;
		if (particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Moves the keyframed values linearly by their per-second deltas, then integrates velocity
	/// from forces and position from velocity and wind.
	/// </summary>
	protected unsafe void StepParticle(Emitter description, Particle16236616* particle, float timeInSeconds) {
		particle->ColorR += particle->DeltaColorR * timeInSeconds;
		particle->ColorG += particle->DeltaColorG * timeInSeconds;
		particle->ColorB += particle->DeltaColorB * timeInSeconds;
		particle->ColorA += particle->DeltaColorA * timeInSeconds;

		particle->SizeX += particle->DeltaSizeX * timeInSeconds;
		particle->RenderSizeX = particle->SizeX;
		particle->SizeY += particle->DeltaSizeY * timeInSeconds;
		particle->RenderSizeY = particle->SizeY;

		particle->Rotate += particle->DeltaRotate * timeInSeconds;
		particle->Frame += timeInSeconds * particle->FrameSpeed;

		Vector2D force = Vector2D.Zero, tmpforce, airforce;
		float vtmp;
		Vector2D normalp = default;

		// Radial and tangential accelerations need a direction from the emit point, so they are
		// skipped at the exact emit point where there is none; (y,-x) is the radial direction
		// turned a quarter turn.
		if (particle->Position.X != 0 || particle->Position.Y != 0) {
			Vector2D.Normalize(in particle->Position, out normalp);
			Vector2D p2 = new Vector2D(normalp.Y, -normalp.X);
			normalp.X *= particle->RadialAccel;
			normalp.Y *= particle->RadialAccel;

			p2.X *= particle->TangentialAccel;
			p2.Y *= particle->TangentialAccel;

			force.X = normalp.X + p2.X;
			force.Y = normalp.Y + p2.Y;
		}
		force.X += description.Gravity.X;
		force.Y += description.Gravity.Y;
		// The magnetic pull grows with the distance from the particle's absolute position to
		// MagneticPoint.
		tmpforce.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
		tmpforce.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;
		Vector2D.Add(in force, in tmpforce, out force);
		airforce.X = -particle->Direction.X * description.AirResistance;
		airforce.Y = -particle->Direction.Y * description.AirResistance;
		Vector2D.Add(in force, in airforce, out force);
		particle->Direction.X += force.X * timeInSeconds;
		particle->Direction.Y += force.Y * timeInSeconds;
		// The exponent is the step cut down to whole milliseconds, so 0.0167 s gives 16.
		vtmp = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
		particle->Direction.X *= vtmp;
		particle->Direction.Y *= vtmp;
		particle->Position.X += particle->Direction.X * timeInSeconds;
		particle->Position.Y += particle->Direction.Y * timeInSeconds;
		// Wind moves position directly and does not build up in Direction.
		particle->Position.X += description.Wind.X * timeInSeconds;
		particle->Position.Y += description.Wind.Y * timeInSeconds;

		particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
		particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

		// The blend weight grows with the share of life used, e.g. elapsed 1 of 2 with multiplier
		// 0.5 gives 0.25; only RenderPosition is mixed, so Position never drifts toward
		// BlendPosition.
		vtmp = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;

		Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, vtmp, out particle->RenderPosition);
	}

	/// <summary>
	/// Returns false at the last keyframe unless Loopback is on, at least two keyframes exist and
	/// LifeTime is positive, in which case the index and the elapsed time restart at zero.
	/// </summary>
	protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle16236616* particle) {
		if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1) {
			if (emitter.Loopback == false || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0) {
				return false;
			}

			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;
		}

		ref KeyFrame2 keyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
		// The flags of the keyframe being left decide which values change during the next segment;
		// values without a flag get a zero delta.
		ParticlesFlags fields = keyFrame.UpdateFlags;
		particle->KeyFrameIndex++;

		float invDeltaTime, randval, deltaColor;
		ref KeyFrame2 NextFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];

		// Inverse of the seconds left until the next keyframe starts, e.g. ColorA 1, target 0 and
		// 0.5 s left give DeltaColorA -2 per second.
		invDeltaTime = 1f / ((NextFrame.StartTimePercent) * particle->LifeTime - particle->ElapsedTime);
		if ((fields & ParticlesFlags.ColorR) != 0) {
			randval = (1f - random.NextFloat() * 2f);
			// The target colour is scaled by the particle's stored mask, so the masked tint lasts
			// across keyframes.
			deltaColor = NextFrame.Color.R * particle->ColorMaskR;
			particle->DeltaColorR = (deltaColor + NextFrame.ColorVariance.R * randval - particle->ColorR) * invDeltaTime;
		} else {
			particle->DeltaColorR = 0f;
		}

		if ((fields & ParticlesFlags.ColorG) != 0) {
			randval = (1f - random.NextFloat() * 2f);
			deltaColor = NextFrame.Color.G * particle->ColorMaskG;
			particle->DeltaColorG = (deltaColor + NextFrame.ColorVariance.G * randval - particle->ColorG) * invDeltaTime;
		} else {
			particle->DeltaColorG = 0f;
		}

		if ((fields & ParticlesFlags.ColorB) != 0) {
			randval = (1f - random.NextFloat() * 2f);
			deltaColor = NextFrame.Color.B * particle->ColorMaskB;
			particle->DeltaColorB = (deltaColor + NextFrame.ColorVariance.B * randval - particle->ColorB) * invDeltaTime;
		} else {
			particle->DeltaColorB = 0f;
		}

		if ((fields & ParticlesFlags.ColorA) != 0) {
			randval = (1f - random.NextFloat() * 2f);
			deltaColor = NextFrame.Color.A * particle->ColorMaskA;
			particle->DeltaColorA = (deltaColor + NextFrame.ColorVariance.A * randval - particle->ColorA) * invDeltaTime;
		} else {
			particle->DeltaColorA = 0f;
		}

		if ((fields & ParticlesFlags.SizeX) != 0) {
			randval = (1f - random.NextFloat() * 2f);
			particle->DeltaSizeX = (NextFrame.Size.X + NextFrame.SizeVariance.X * randval - particle->SizeX) * invDeltaTime;
		} else {
			particle->DeltaSizeX = 0f;
		}

		if ((fields & ParticlesFlags.SizeY) != 0) {
			randval = (1f - random.NextFloat() * 2f);
			particle->DeltaSizeY = (NextFrame.Size.Y + NextFrame.SizeVariance.Y * randval - particle->SizeY) * invDeltaTime;
		} else {
			particle->DeltaSizeY = 0f;
		}

		if ((fields & ParticlesFlags.Rotate) != 0) {
			randval = (1f - random.NextFloat() * 2f);
			particle->DeltaRotate = (NextFrame.Rotate + NextFrame.RotateVariance * randval - particle->Rotate) * invDeltaTime;
		} else {
			particle->DeltaRotate = 0f;
		}

		// The random value is drawn with or without the flag, so the random sequence stays the
		// same either way; with the flag, FrameSpeed becomes the rate that reaches the target
		// frame.
		randval = (1f - random.NextFloat() * 2f);
		if ((fields & ParticlesFlags.Frame) != 0) {
			particle->FrameSpeed = (NextFrame.Frame + NextFrame.FrameVariance * randval - particle->Frame) * invDeltaTime;
		} else {
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randval;
		}
		return true;
	}

}
