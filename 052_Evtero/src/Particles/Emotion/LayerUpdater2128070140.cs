/*
 * Advances one particle layer per frame and emits new particles into its packed buffer. Update
 * ages each live particle with ProcessLifeTime and, while it is inside its keyframe segment, moves
 * it with StepParticle. When a segment ends, NextKeyFrame aims it at the next keyframe or it is
 * removed. New particles come from each emitter context, first from its pending EmitParticleCount
 * and then by EmissionRate. Each new particle is built by InitParticle and then set up by
 * NextKeyFrame. Gravity and wind are scaled once per call into a stack context that every step
 * reads.
 */
using System;
using System.Runtime.CompilerServices;

using Evtero;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public unsafe class LayerUpdater2128070140 : LayerUpdater
	{

	/*
	 * ParticleSize
	 */
	public override int ParticleSize {
		// The layer treats ParticlesData as an array of this struct, so this size sets the stride
		// of each particle slot.
		get {
			return sizeof(Particle14139464);
		}
	}

	/*
	 * InitParticle
	 */
	protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta) {
		Vector2D rpos, epos;
		ref Emitter emitter = ref layer.Emitter;

		// Maps one random draw to a factor centred on zero, so each base value is pushed up or
		// down by up to its variance; the same pattern is reused below for every varied property.
		float x = 1.0f - random.NextFloat() * 2.0f;
		(*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * x;
		(*particle).KeyFrameIndex = 0;
		(*particle).ElapsedTime = 0.0f;

		// The particle is placed back along the emitter's path from this frame by the fraction
		// delta. For example, PrevPosition (0,0), Position (10,0) and delta 0.25 give an
		// EmitPosition of (7.5,0).
		Vector2D epos2 = new Vector2D();
		Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out epos2);
		Vector2D.Multiply(in epos2, delta, out epos2);

		Vector2D.Add(in emitterContext.Position, in epos2, out (*particle).EmitPosition);

		layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out rpos);

		// These two draws set the position jitter and also pick the colour-mask pixel below, so
		// the sampled colour matches where in the variance box the particle starts.
		epos.X = random.NextFloat();
		rpos.X += (epos.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
		rpos.X += emitter.EmitterPosition.X - origin.X;

		epos.Y = random.NextFloat();
		rpos.Y += (epos.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
		rpos.Y += emitter.EmitterPosition.Y - origin.Y;

		(*particle).Position.X = (transform.A * rpos.X + transform.B * rpos.Y);
		(*particle).Position.Y = (transform.C * rpos.X + transform.D * rpos.Y);

		(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
		(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

		x = 1.0f - random.NextFloat() * 2.0f;
		float cos, sin;
		// Angle is given in degrees; the unit direction is turned by the same transform before
		// speed scales it.
		MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * x), out cos, out sin);

		(*particle).Direction.X = (transform.A * cos + transform.B * sin);
		(*particle).Direction.Y = (transform.C * cos + transform.D * sin);

		x = 1.0f - random.NextFloat() * 2.0f;
		float speed = (emitter.Speed + emitter.SpeedVariance * x);

		(*particle).Direction.X *= speed;
		(*particle).Direction.Y *= speed;

		x = 1.0f - random.NextFloat() * 2.0f;
		(*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * x;

		x = 1.0f - random.NextFloat() * 2.0f;
		(*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * x;

		(*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
		(*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

		// Scaling by size minus one keeps the index inside the image. For example, a width of 64
		// and a draw of 0.5 give u = 31.
		int u = (int)(epos.X * (emitter.ColorMaskImageSize.Width - 1));
		int v = (int)(epos.Y * (emitter.ColorMaskImageSize.Height - 1));

		uint* colorMask = (uint*)emitter.ColorMaskImage;
		colorMask += u + v * emitter.ColorMaskImageSize.Width;

		Color color;
		color.Argb = *colorMask;

		ColorF colorF;
		// 0.003921569 times 255 is about 1.0, so each byte channel becomes a value from 0 to 1.
		colorF.R = color.R * 0.003921569f;
		colorF.G = color.G * 0.003921569f;
		colorF.B = color.B * 0.003921569f;
		colorF.A = color.A * 0.003921569f;

		// Start colour is the first keyframe colour tinted by the mask and then blended with the
		// emitter's colour by ColorInheritance. For example, keyframe R 1, mask 0.8, context R 0.4
		// and inheritance 0.25 give 0.8*0.75 + 0.4*0.25 = 0.7, before variance is added.
		x = 1.0f - random.NextFloat() * 2.0f;
		(*particle).ColorR = layer.KeyFrames[0].Color.R;
		(*particle).ColorMaskR = colorF.R;
		(*particle).ColorR *= colorF.R;
		(*particle).ColorR = ((*particle).ColorR) * (1.0f - (emitter.ColorInheritance)) + (emitterContext.Color.R) * (emitter.ColorInheritance);
		(*particle).ColorR += (layer.KeyFrames[0].ColorVariance.R * x);

		x = 1.0f - random.NextFloat() * 2.0f;
		(*particle).ColorG = layer.KeyFrames[0].Color.G;
		(*particle).ColorMaskG = colorF.G;
		(*particle).ColorG *= colorF.G;
		(*particle).ColorG = ((*particle).ColorG) * (1.0f - (emitter.ColorInheritance)) + (emitterContext.Color.G) * (emitter.ColorInheritance);
		(*particle).ColorG += (layer.KeyFrames[0].ColorVariance.G * x);

		x = 1.0f - random.NextFloat() * 2.0f;
		(*particle).ColorB = layer.KeyFrames[0].Color.B;
		(*particle).ColorMaskB = colorF.B;
		(*particle).ColorB *= colorF.B;
		(*particle).ColorB = ((*particle).ColorB) * (1.0f - (emitter.ColorInheritance)) + (emitterContext.Color.B) * (emitter.ColorInheritance);
		(*particle).ColorB += (layer.KeyFrames[0].ColorVariance.B * x);

		x = 1.0f - random.NextFloat() * 2.0f;
		(*particle).ColorA = layer.KeyFrames[0].Color.A;
		(*particle).ColorMaskA = colorF.A;
		(*particle).ColorA *= colorF.A;
		(*particle).ColorA = ((*particle).ColorA) * (1.0f - (emitter.ColorInheritance)) + (emitterContext.Color.A) * (emitter.ColorInheritance);
		(*particle).ColorA += (layer.KeyFrames[0].ColorVariance.A * x);

		// Size follows the colour pattern without a mask, and RenderSizeX starts equal to it.
		x = 1.0f - random.NextFloat() * 2.0f;
		(*particle).SizeX = layer.KeyFrames[0].Size.X;
		(*particle).SizeX = ((*particle).SizeX) * (1.0f - (emitter.SizeInheritance)) + (emitterContext.Size.X) * (emitter.SizeInheritance);
		(*particle).SizeX += (layer.KeyFrames[0].SizeVariance.X * x);
		(*particle).RenderSizeX = (*particle).SizeX;

		x = 1.0f - random.NextFloat() * 2.0f;
		(*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * x;

		x = 1.0f - random.NextFloat() * 2.0f;
		(*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * x;

		x = 1.0f - random.NextFloat() * 2.0f;
		(*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * x;

	}

	/*
	 * Update
	 */
	public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime) {
		float delta = frameTime * 0.001f; // convert to seconds
		// Used to turn seconds left over in the frame into the fraction of the frame that
		// InitParticle expects.
		float rcpDelta = 1.0f / delta;

		layer.ElapsedTime += (delta);

		// The byte buffer is pinned and read as particle structs for the whole update, so every
		// pointer taken below is only valid inside this block.
		fixed (byte* pparticles = layer.ParticlesData) {
			Particle14139464* particles = (Particle14139464*)pparticles;

			// One context per call holds the scaled gravity and wind that StepParticle reads for
			// every particle.
			PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
			context->ElapsedTime = layer.ElapsedTime;
			TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

			int i;
			for (i = 0; i < layer.ParticlesCount; i++) {
				// A particle still inside its segment is stepped. Otherwise it either advances to
				// a new keyframe or is removed, and the index is revisited.
				if (ProcessLifeTime(&particles[i], layer.KeyFrames, delta)) {
					StepParticle(layer.PhysicsEnvironment, context, &particles[i], delta);
				} else {

					// Removal copies the last particle into this slot, so order is not kept. The
					// decrement of i then processes the moved particle in the same pass.
					if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i])) {
						layer.ParticlesCount -= 1;
						particles[i] = particles[layer.ParticlesCount];
					}
					else
					{
						// Undoes the time ProcessLifeTime just added, because the revisit adds
						// delta again.
						particles[i].ElapsedTime -= delta;
					}
					--i;
				}
			}

			// emit
			layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

			EmitterContext[] emitterContexts = layer.EmitterContexts;

			// The environment's limit is clamped so ParticlesCount never grows past the layer's
			// Capacity.
			uint limit = (uint)layer.EmitterEnvironment.ParticleLimit;

			if (limit > layer.Capacity) {
				limit = layer.Capacity;
			}

			// emit all EmitParticleCount remaining from other emitters
			for (i = 0; i < layer.EmittersCount; i++) {
				ref EmitterContext emitterContext = ref emitterContexts[i];

				while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < limit) {
					InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0.0f);
					// Aims the new particle at its second keyframe; the particle is counted
					// whatever this returns.
					NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
					layer.ParticlesCount++;

					emitterContext.EmitParticleCount--;
				}
			}

			// for each emitter
			ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
			// The rate acts as seconds between particles, since each emission subtracts it from
			// the accumulated time.
			float rate = emitterEnvironment.EmissionRate;
			if (rate > 0.0f) {
				for (i = 0; i < layer.EmittersCount; i++) {
					ref EmitterContext emitterContext = ref emitterContexts[i];

					// for each emit
					emitterContext.ElapsedTime += delta;
					// A context that failed its probability roll never emits over time.
					if (emitterContext.ElapsedTime < 0) continue;
					float elapsed = emitterContext.ElapsedTime;

					// skip emitters past their duration (-1 means unlimited)
					if (emitterEnvironment.Duration == -1.0f || elapsed <= emitterEnvironment.Duration) {

						// only emit within the configured part of the emitter lifetime
						if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f) {
							// For example, a LifeTime of 4 with percents 0.25 and 0.75 lets this
							// context emit only between 1 and 3 seconds.
							float minEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
							float maxEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

							if (emitterContext.ElapsedTime < minEmitTime || emitterContext.ElapsedTime > maxEmitTime)
								continue;
						}

						// EmitCount carries unused time between frames. For example, a carry of
						// 0.005, delta 0.016 and rate 0.01 give 0.021. Two particles follow,
						// started 0.011 and 0.001 seconds back at frame fractions 0.6875 and
						// 0.0625, and 0.001 is stored.
						float emitTime = emitterContext.EmitCount + delta;
						while (emitTime >= rate && layer.ParticlesCount < limit) {
							emitTime -= rate;
							InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitTime * rcpDelta);
							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

							// Continue using lifetime properties
							bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitTime);
							// If the particle's catch-up time already passed its first segment,
							// later keyframes are tried until one holds it or none remain. A
							// particle that is not kept is left uncounted, and its slot is reused.
							while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
								kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
							if (kept) {
								// Moves the new particle by the time since its emission point
								// inside the frame.
								StepParticle(layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], emitTime);
								layer.ParticlesCount++;
							}
						}

						// Only true when the limit stopped emission; whole intervals are dropped
						// so the backlog does not grow.
						if (emitTime >= rate) {
							emitTime %= rate;
						}

						emitterContext.EmitCount = emitTime;
					}
				}
			}
		}
	}

	/*
	 * ProcessLifeTime
	 */
	protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds) {
		(*particle).ElapsedTime += timeInSeconds;
		// After NextKeyFrame the index points at the keyframe being approached. For example, a
		// LifeTime of 2 and a StartTimePercent of 0.5 keep this true while ElapsedTime is below
		// 1.0.
		return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
	}

	/*
	 * TransformPhysicsParameters
	 */
	protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context) {
		// Gravity and wind are multiplied by the layer scale once per update, not once per
		// particle.
		Vector2D.Multiply(scale, environment.Gravity, out (*context).Gravity);
		Vector2D.Multiply(scale, environment.Wind, out (*context).Wind);
	}

	/*
	 * StepParticle
	 */
	protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds) {
		// update color
		(*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
		(*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
		(*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
		(*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

		// update size
		(*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
		(*particle).RenderSizeX = (*particle).SizeX;

		// update angle
		(*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;

		// update texture atlas
		(*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

		// update physics
		Vector2D totalForce = Vector2D.Zero;

		// A zero offset has no direction to normalise, so radial and tangential forces are skipped
		// for it.
		if ((*particle).Position.X != 0.0f || (*particle).Position.Y != 0.0f) {
			Vector2D radial, tangential;

			Vector2D.Normalize((*particle).Position, out radial);
			// The tangent is the radial direction turned a quarter turn, so positive
			// TangentialAccel swirls the particle around its emit point.
			tangential = new Vector2D(radial.Y, -radial.X);

			radial.X *= (*particle).RadialAccel;
			radial.Y *= (*particle).RadialAccel;

			tangential.X *= (*particle).TangentialAccel;
			tangential.Y *= (*particle).TangentialAccel;

			totalForce.X = radial.X + tangential.X;
			totalForce.Y = radial.Y + tangential.Y;
		}

		totalForce.X += context->Gravity.X;
		totalForce.Y += context->Gravity.Y;

		Vector2D magAxis;
		// The pull grows with the distance from the particle's absolute position to MagneticPoint.
		magAxis.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
		magAxis.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;

		Vector2D.Add(totalForce, magAxis, out totalForce);

		Vector2D airResistance;
		// Drag against the current velocity.
		airResistance.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
		airResistance.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;

		Vector2D.Add(totalForce, airResistance, out totalForce);

		(*particle).Direction.X += totalForce.X * timeInSeconds;
		(*particle).Direction.Y += totalForce.Y * timeInSeconds;

		(*particle).Position.X += (*particle).Direction.X * timeInSeconds;
		(*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

		(*particle).Position.X += context->Wind.X * timeInSeconds;
		(*particle).Position.Y += context->Wind.Y * timeInSeconds;

		(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
		(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

		// blend towards the blend position
		float alphaMap = (*particle).ElapsedTime / (*particle).LifeTime * physicsEnvironment.BlendAlphaMultiplier;
		// For example, halfway through life with a BlendAlphaMultiplier of 0.4, the render
		// position moves 20% of the way toward BlendPosition.
		Vector2D.Mix((*particle).RenderPosition, physicsEnvironment.BlendPosition, alphaMap, out (*particle).RenderPosition);

		// offset along the bezier path
		float pathTime = (*particle).ElapsedTime / (*particle).LifeTime;
		Vector2D pathOffset;
		// The curve offset is only added to the render position, so the physics Position is not
		// changed by it.
		Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, pathTime, out pathOffset);
		Vector2D.Add((*particle).RenderPosition, pathOffset, out (*particle).RenderPosition);
	}

	/*
	 * NextKeyFrame
	 */
	protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle) {
		// At the last keyframe there is no segment to blend toward. Without Loopback, or with no
		// lifetime, the particle ends. With Loopback its time restarts from keyframe 0.
		if ((*particle).KeyFrameIndex >= keyframes.Length - 1) {
			if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0f) {
				return false;
			}

			(*particle).KeyFrameIndex = 0;
			(*particle).ElapsedTime = 0f;
		}

		// analyze flag for current keyframe
		ref KeyFrame2 curr = ref keyframes[(*particle).KeyFrameIndex];
		// The flags of the keyframe being left decide which properties change over the segment
		// toward the next one.
		ParticlesFlags flag = curr.UpdateFlags;

		(*particle).KeyFrameIndex++;

		float delta, r;
		float prev, next, deltaFactor, factor;

		ref KeyFrame2 nextRef = ref keyframes[(*particle).KeyFrameIndex];

		// Reciprocal of the time left until the next keyframe, so each rate reaches its target
		// exactly then. For example, a LifeTime of 2, a next start of 0.5 and an ElapsedTime of
		// 0.2 give 1/0.8 = 1.25. R then goes from 0.2 to 1.0 at 1.0 per second.
		delta = 1.0f / (nextRef.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

		// color R
		if ((flag & ParticlesFlags.ColorR) != 0) {
			r = 1.0f - random.NextFloat() * 2.0f;
			// Target colours are tinted by the same mask values stored at emission.
			factor = nextRef.Color.R * (*particle).ColorMaskR;
			(*particle).DeltaColorR = (factor + nextRef.ColorVariance.R * r - (*particle).ColorR) * delta;
		}
		else {
			(*particle).DeltaColorR = 0f;
		}

		// color G
		if ((flag & ParticlesFlags.ColorG) != 0) {
			r = 1.0f - random.NextFloat() * 2.0f;
			factor = nextRef.Color.G * (*particle).ColorMaskG;
			(*particle).DeltaColorG = (factor + nextRef.ColorVariance.G * r - (*particle).ColorG) * delta;
		}
		else {
			(*particle).DeltaColorG = 0f;
		}

		// color B
		if ((flag & ParticlesFlags.ColorB) != 0) {
			r = 1.0f - random.NextFloat() * 2.0f;
			factor = nextRef.Color.B * (*particle).ColorMaskB;
			(*particle).DeltaColorB = (factor + nextRef.ColorVariance.B * r - (*particle).ColorB) * delta;
		}
		else {
			(*particle).DeltaColorB = 0f;
		}

		// color A
		if ((flag & ParticlesFlags.ColorA) != 0) {
			r = 1.0f - random.NextFloat() * 2.0f;
			factor = nextRef.Color.A * (*particle).ColorMaskA;
			(*particle).DeltaColorA = (factor + nextRef.ColorVariance.A * r - (*particle).ColorA) * delta;
		}
		else {
			(*particle).DeltaColorA = 0f;
		}

		// size
		if ((flag & ParticlesFlags.SizeX) != 0) {
			r = 1.0f - random.NextFloat() * 2.0f;
			(*particle).DeltaSizeX = (nextRef.Size.X + nextRef.SizeVariance.X * r - (*particle).SizeX) * delta;
		}
		else {
			(*particle).DeltaSizeX = 0f;
		}

		// rotate
		if ((flag & ParticlesFlags.Rotate) != 0) {
			r = 1.0f - random.NextFloat() * 2.0f;
			(*particle).DeltaRotate = (nextRef.Rotate + nextRef.RotateVariance * r - (*particle).Rotate) * delta;
		}
		else {
			(*particle).DeltaRotate = 0f;
		}

		// Drawn whether or not the Frame flag is set, and used by both branches below.
		r = 1.0f - random.NextFloat() * 2.0f;

		// frame
		if ((flag & ParticlesFlags.Frame) != 0) {
			(*particle).FrameSpeed = (nextRef.Frame + nextRef.FrameVariance * r - (*particle).Frame) * delta;
		}
		else {
			(*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r;
		}

		// True means the particle has a new segment to follow.
		return true;
	}

	} // LayerUpdater2128070140
} // Evtero.Particles.Emotion
