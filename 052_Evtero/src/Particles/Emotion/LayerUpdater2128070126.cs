/*
 * Advances one particle layer by one frame: it ages and moves live particles, turns those past
 * their last keyframe into emitters on the death layer, then emits new particles from the layer's
 * emitter contexts, bursts first and then time-based. Particles are fixed-size structs packed in
 * the layer's byte buffer, read through a pinned pointer, with the live ones kept as the first
 * ParticlesCount entries. InitParticle sets a particle's starting state, NextKeyFrame sets
 * per-second rates toward its next keyframe, ProcessLifeTime ages it and reports whether that
 * keyframe is still ahead, and StepParticle integrates rates and forces. Each new particle gets
 * InitParticle and then NextKeyFrame, so its rates aim at keyframe 1 before it is stepped.
 */
using Evtero.Utils;
using System;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater2128070126 : LayerUpdater
	{
        /// <summary>
        /// Stride of one particle in the layer's ParticlesData byte buffer, which Update reads as
        /// an array of these structs.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle14139464);

        /// <summary>
        /// Fills a fresh particle from the emitter, keyframe 0 and the emitting context. delta is a
        /// fraction of the frame, not seconds: 0 puts EmitPosition at the context's Position and 1
        /// at its PrevPosition, so particles emitted mid-frame spread along the emitter's path.
        /// Each random pick uses e0 = 1 - 2r with r from NextFloat, a value from -1 to 1 that
        /// scales a variance around a base; for LifeTime 2 and variance 0.5, e0 = -0.4 gives 1.8.
        /// </summary>
        protected unsafe void InitParticle(
					XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
					in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
		{
			Vector2D randomOffset = default;
			Vector2D emitOffset;
			ref Emitter emitter = ref layer.Emitter;
			float e0 = 1f - random.NextFloat() * 2f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * e0;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0f;
			Vector2D positionDelta;
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out positionDelta);
			Vector2D.Multiply(in positionDelta, delta, out positionDelta);
			Vector2D.Add(in emitterContext.Position, in positionDelta, out particle->EmitPosition);

			// The shape offset is jittered by up to PositionVariance either way per axis, shifted
			// by EmitterPosition relative to origin, then run through the 2x2 part of transform;
			// Position stays relative to EmitPosition and RenderPosition is their sum.
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out emitOffset);
			// The raw 0..1 draws are kept in randomOffset and reused below to pick the color-mask
			// pixel, so the mask color follows where the particle sits inside the variance box.
			randomOffset.X = random.NextFloat();
			emitOffset.X += (randomOffset.X * 2f - 1f) * emitter.PositionVariance.X;
			emitOffset.X += emitter.EmitterPosition.X - origin.X;
			randomOffset.Y = random.NextFloat();
			emitOffset.Y += (randomOffset.Y * 2f - 1f) * emitter.PositionVariance.Y;
			emitOffset.Y += emitter.EmitterPosition.Y - origin.Y;
			particle->Position.X = transform.A * emitOffset.X + transform.B * emitOffset.Y;
			particle->Position.Y = transform.C * emitOffset.X + transform.D * emitOffset.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// Direction starts from the untransformed offset plus DirectionOrigin, normalized
			// unless it is the zero vector, in which case only the inherited part below moves the
			// particle; the transform comes after normalizing, so a scaling transform also scales
			// speed.
			emitOffset.X += emitter.DirectionOrigin.X;
			emitOffset.Y += emitter.DirectionOrigin.Y;
			if (emitOffset.X != 0f || emitOffset.Y != 0f) {
				Vector2D.Normalize(in emitOffset, out emitOffset);
			}
			particle->Direction.X = transform.A * emitOffset.X + transform.B * emitOffset.Y;
			particle->Direction.Y = transform.C * emitOffset.X + transform.D * emitOffset.Y;

			e0 = 1f - random.NextFloat() * 2f;
			float e1 = emitter.Speed + emitter.SpeedVariance * e0;
			particle->Direction.X *= e1;
			particle->Direction.Y *= e1;
			e0 = 1f - random.NextFloat() * 2f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * e0;
			e0 = 1f - random.NextFloat() * 2f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * e0;

			// SpeedInheritance adds a share of the context's direction; for a death-layer context
			// set up in Update this is the finished particle's velocity.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			// The pixel index is floor(r * (size - 1)) per axis; with Width 5 and r 0.6 the column
			// is floor(2.4) = 2. The pointer then steps column + row * Width pixels into the
			// row-major image.
			int whichColorMaskPart = (int)(randomOffset.X * (emitter.ColorMaskImageSize.Width - 1));
			int whichColorMaskPartRow = (int)(randomOffset.Y * (emitter.ColorMaskImageSize.Height - 1));
			uint* colorMaskParts = (uint*)((IntPtr)emitter.ColorMaskImage).ToPointer();
			colorMaskParts += whichColorMaskPart + whichColorMaskPartRow * emitter.ColorMaskImageSize.Width;

			Color vec4C1;
			ColorF vec4C2;
			// The packed ARGB value is split into channels, each scaled from 0..255 to 0..1.
			vec4C1.Argb = *colorMaskParts;
			vec4C2.R = vec4C1.R * (1f / 255f);
			vec4C2.G = vec4C1.G * (1f / 255f);
			vec4C2.B = vec4C1.B * (1f / 255f);
			vec4C2.A = vec4C1.A * (1f / 255f);

			e0 = 1f - random.NextFloat() * 2f;
			// Each channel starts at keyframe 0's color times the mask, is blended toward the
			// context color by ColorInheritance, then gets its variance; key 1, mask 0.5,
			// inheritance 0.25 and context 1 give 0.5 * 0.75 + 0.25 = 0.625 before variance. The
			// mask is stored so NextKeyFrame applies it to later keyframe colors.
			particle->ColorR = layer.KeyFrames[0].Color.R;

			particle->ColorMaskR = vec4C2.R;
			particle->ColorR *= vec4C2.R;
			particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * e0;

			e0 = 1f - random.NextFloat() * 2f;
			particle->ColorG = layer.KeyFrames[0].Color.G;

			particle->ColorMaskG = vec4C2.G;
			particle->ColorG *= vec4C2.G;
			particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * e0;

			e0 = 1f - random.NextFloat() * 2f;
			particle->ColorB = layer.KeyFrames[0].Color.B;

			particle->ColorMaskB = vec4C2.B;
			particle->ColorB *= vec4C2.B;
			particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * e0;

			e0 = 1f - random.NextFloat() * 2f;
			particle->ColorA = layer.KeyFrames[0].Color.A;

			particle->ColorMaskA = vec4C2.A;
			particle->ColorA *= vec4C2.A;
			particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * e0;

			e0 = 1f - random.NextFloat() * 2f;
			// Size uses the same inheritance blend, on X only and without the mask.
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * e0;
			particle->RenderSizeX = particle->SizeX;

			e0 = 1f - random.NextFloat() * 2f;
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * e0;

			e0 = 1f - random.NextFloat() * 2f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * e0;

			e0 = 1f - random.NextFloat() * 2f;
			// NextKeyFrame, run right after InitParticle, replaces this FrameSpeed with a rate
			// toward the next keyframe's Frame or a new emitter-based draw.
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * e0;
		}
		
		/// <summary>
		/// frameTime is in milliseconds; delta is the frame in seconds and seconds is its
		/// reciprocal, used to turn leftover emission time into the frame fraction InitParticle
		/// expects.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			float delta = frameTime * 0.001f;
			float seconds = 1f / delta;

			layer.ElapsedTime += delta;

			// Pinning keeps every particle pointer valid for the whole update; none is used
			// outside this block.
			fixed (byte* particlesData = layer.ParticlesData) {
				Particle14139464* particles = (Particle14139464*)particlesData;

				Layer deathLayer = layer.DeathLayer;

				// One physics context per call holds the scaled gravity and wind shared by all
				// particles stepped this frame, new ones included.
				PhysicsEnvironmentContext* systemContext = stackalloc PhysicsEnvironmentContext[1];
				systemContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, systemContext);

				for (int i = 0; i < layer.ParticlesCount; i++) {
					// While the target keyframe is still ahead the particle is just stepped; once
					// reached, NextKeyFrame either retargets it or reports it finished.
					if (ProcessLifeTime(&particles[i], layer.KeyFrames, delta) == true) {
						StepParticle(in layer.PhysicsEnvironment, systemContext, &particles[i], delta);
					}
					else {
						if (NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]) == false) {
							// A finished particle becomes a death-layer emitter seeded with its
							// render position, velocity, color, size and lifetime, with
							// PrevPosition equal to Position so its burst does not spread along a
							// path.
							ref EmitterContext emitterContext = ref deathLayer.AddEmitter();

							emitterContext.Position = particles[i].RenderPosition;
							emitterContext.PrevPosition = emitterContext.Position;
							emitterContext.Direction = particles[i].Direction;
							emitterContext.Color.R = particles[i].ColorR;
							emitterContext.Color.G = particles[i].ColorG;
							emitterContext.Color.B = particles[i].ColorB;
							emitterContext.Color.A = particles[i].ColorA;
							emitterContext.Size.X = particles[i].RenderSizeX;
							emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
							emitterContext.EmitCount = 0f;
							emitterContext.LifeTime = particles[i].LifeTime;
							// A failed probability roll sets ElapsedTime to float.MinValue, so the
							// rate loop's skip of a context below zero rejects this emitter and
							// it never emits on rate.
							emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

							// Removal copies the last live particle into this slot, keeping live
							// particles packed at the front.
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else {
							// Age is wound back by delta because the retry adds it again in
							// ProcessLifeTime, leaving it unchanged while testing against the new
							// keyframe.
							particles[i].ElapsedTime -= delta;
						}

						// Revisiting the index processes the swapped-in particle, or lets one
						// particle pass several keyframes in a single frame.
						i--;
					}
				}

				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// New particles are capped by the smaller of ParticleLimit and the buffer's
				// Capacity.
				uint particleMaxCount = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (particleMaxCount > layer.Capacity) {
					particleMaxCount = layer.Capacity;
				}
				// Burst pass: each context emits its pending EmitParticleCount at its current
				// position without aging; if the cap stops it, the rest stays pending for later
				// frames.
				for (int i = 0; i < layer.EmittersCount; i++) {
					ref EmitterContext emitterContext = ref emitterContexts[i];
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleMaxCount) {
						InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0f);
						NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}

				ref EmitterEnvironment emitter = ref layer.EmitterEnvironment;

				// EmissionRate is used as seconds per particle, since each step of accumulated
				// time emits one; zero or less turns time-based emission off.
				float step = emitter.EmissionRate;
				if (step > 0f) {
					for (int i = 0; i < layer.EmittersCount; i++) {
						ref EmitterContext emitterContext = ref emitterContexts[i];

						float elapsedTime = emitterContext.ElapsedTime += delta;
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0) continue;
						// Duration -1 means no limit; otherwise a context emits only until its
						// ElapsedTime passes Duration.
						if (emitter.Duration == -1f || elapsedTime <= emitter.Duration) {
							float emitCount;
							// Start and end percentages of the context's LifeTime form an emission
							// window, checked only when it differs from 0..1; outside it EmitCount
							// is left untouched.
							if (emitter.StartEmitTimePercent != 0f || emitter.EndEmitTimePercent != 1f) {
								float startEmitTime = emitter.StartEmitTimePercent * emitterContext.LifeTime;
								float endEmitTime = emitter.EndEmitTimePercent * emitterContext.LifeTime;
								if (emitterContext.ElapsedTime < (startEmitTime) || emitterContext.ElapsedTime > (endEmitTime)) {
									continue;
								}
							}
							// EmitCount accumulates time; each step spent emits one particle, and
							// what is left after the subtraction is how long ago in this frame it
							// was born. With delta 0.016 and step 0.004 the second particle leaves
							// 0.008, so it starts halfway back along the path (0.008 * 62.5 = 0.5)
							// and is aged 0.008 s.
							emitCount = emitterContext.EmitCount + delta;
							while (emitCount >= step && layer.ParticlesCount < particleMaxCount) {
								emitCount -= step;
								InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * seconds);
								NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
								// The new particle is aged by its leftover time. If that passes a
								// keyframe, it moves on to its next keyframe as a live particle
								// does, and it is not counted only when NextKeyFrame ends it.
								bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
								while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
									kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
								if (kept == true) {
									StepParticle(in layer.PhysicsEnvironment, systemContext, &particles[layer.ParticlesCount], emitCount);
									layer.ParticlesCount++;
								}
							}
							// When the cap ended the loop early, the backlog is cut below one step
							// so it is not released all at once later; 0.05 with step 0.02 becomes
							// 0.01.
							if (emitCount >= step) {
								emitCount %= step;
							}
							emitterContext.EmitCount = emitCount;
						}
					}
				}
			}
		}

		/// <summary>
		/// Ages the particle and returns true while it is still before the start of the keyframe at
		/// KeyFrameIndex, which after NextKeyFrame is the one it is heading to; StartTimePercent is
		/// a fraction of LifeTime.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Computes this frame's gravity and wind once from the layer scale, for StepParticle to
		/// use on every particle.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(in scale, environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Integrates one particle over timeInSeconds: keyframe rates first, then forces into
		/// Direction, then Direction and wind into Position.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D vec2V = Vector2D.Zero;

			Vector2D vec2Radial;
			Vector2D trans;
			float factor;
			Vector2D centerPosition = default, normalizedPosition = default;
			// Radial acceleration points along Position, away from the emit point when positive,
			// and tangential along its perpendicular (y, -x); at the emit point neither applies,
			// as there is no direction to normalize.
			if (particle->Position.X != 0f || particle->Position.Y != 0f) {
				Vector2D.Normalize(in particle->Position, out normalizedPosition);
				trans = new Vector2D(normalizedPosition.Y, -normalizedPosition.X);
				normalizedPosition.X *= particle->RadialAccel;
				normalizedPosition.Y *= particle->RadialAccel;
				trans.X *= particle->TangentialAccel;
				trans.Y *= particle->TangentialAccel;
				vec2V.X = normalizedPosition.X + trans.X;
				vec2V.Y = normalizedPosition.Y + trans.Y;
			}
			vec2V.X += context->Gravity.X;
			vec2V.Y += context->Gravity.Y;

			// The magnetic pull grows with the distance from the particle's world position to
			// MagneticPoint, and air resistance opposes velocity in proportion to it.
			vec2Radial.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			vec2Radial.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(in vec2V, in vec2Radial, out vec2V);

			trans.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			trans.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(in vec2V, in trans, out vec2V);

			// Velocity is updated before position, so this step's acceleration already moves the
			// particle; wind moves position directly and never builds up in Direction.
			particle->Direction.X += vec2V.X * timeInSeconds;
			particle->Direction.Y += vec2V.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			// RenderPosition is mixed toward BlendPosition by age fraction times
			// BlendAlphaMultiplier, then offset by a cubic Bezier point at the age fraction; the
			// simulated Position is unaffected.
			factor = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, factor, out particle->RenderPosition);
			factor = particle->ElapsedTime / particle->LifeTime;
			Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, factor, out centerPosition);
			Vector2D.Add(in particle->RenderPosition, in centerPosition, out particle->RenderPosition);
		}

		/// <summary>
		/// Advances to the next keyframe and sets per-second rates that reach its values when its
		/// start time arrives. At the last keyframe it returns false, ending the particle, unless
		/// Loopback is on, there are two or more keyframes and LifeTime is positive; then it
		/// restarts at keyframe 0 with age 0.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle)
		{
			if (particle->KeyFrameIndex >= (keyframes.Length - 1)) {
				if (emitter.Loopback == false || keyframes.Length < 2 || particle->LifeTime <= 0f)
					return false;
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0f;
			}
			ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
			// Flags of the keyframe being left choose which values animate toward the next; an
			// unset flag gives a zero rate, holding the value.
			ParticlesFlags flags = currentKeyFrame.UpdateFlags;
			// The index is advanced before nextKeyFrame is read, so with fewer than two keyframes
			// the check above returns false, even with Loopback.
			particle->KeyFrameIndex++;

			float n;
			float r;
			float g, b, a;
			float e0;
			ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
			// n is the reciprocal of the time left until the next keyframe; with LifeTime 2,
			// StartTimePercent 0.5 and age 0.2 it is 1 / 0.8 = 1.25, so ColorR going from 0.2 to
			// 1.0 gets 1.0 per second.
			n = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			if ((flags & ParticlesFlags.ColorR) != 0) {
				e0 = 1f - random.NextFloat() * 2f;
				r = nextKeyFrame.Color.R * particle->ColorMaskR;
				particle->DeltaColorR = ((r + nextKeyFrame.ColorVariance.R * e0) - particle->ColorR) * n;
			}
			else {
				particle->DeltaColorR = 0f;
			}
			if ((flags & ParticlesFlags.ColorG) != 0) {
				e0 = 1f - random.NextFloat() * 2f;
				g = nextKeyFrame.Color.G * particle->ColorMaskG;
				particle->DeltaColorG = ((g + nextKeyFrame.ColorVariance.G * e0) - particle->ColorG) * n;
			}
			else {
				particle->DeltaColorG = 0f;
			}
			if ((flags & ParticlesFlags.ColorB) != 0) {
				e0 = 1f - random.NextFloat() * 2f;
				b = nextKeyFrame.Color.B * particle->ColorMaskB;
				particle->DeltaColorB = ((b + nextKeyFrame.ColorVariance.B * e0) - particle->ColorB) * n;
			}
			else {
				particle->DeltaColorB = 0f;
			}
			if ((flags & ParticlesFlags.ColorA) != 0) {
				e0 = 1f - random.NextFloat() * 2f;
				a = nextKeyFrame.Color.A * particle->ColorMaskA;
				particle->DeltaColorA = ((a + nextKeyFrame.ColorVariance.A * e0) - particle->ColorA) * n;
			}
			else {
				particle->DeltaColorA = 0f;
			}
			if ((flags & ParticlesFlags.SizeX) != 0) {
				e0 = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeX = ((nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * e0) - particle->SizeX) * n;
			}
			else {
				particle->DeltaSizeX = 0f;
			}
			if ((flags & ParticlesFlags.Rotate) != 0) {
				e0 = 1f - random.NextFloat() * 2f;
				particle->DeltaRotate = ((nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * e0) - particle->Rotate) * n;
			}
			else {
				particle->DeltaRotate = 0f;
			}
			// Drawn before the flag test, so the Frame flag does not change how many random draws
			// this call makes.
			e0 = 1f - random.NextFloat() * 2f;
			if ((flags & ParticlesFlags.Frame) != 0) {
				particle->FrameSpeed = ((nextKeyFrame.Frame + nextKeyFrame.FrameVariance * e0) - particle->Frame) * n;
			}
			else {
				// Without the Frame flag FrameSpeed is redrawn from the emitter rather than
				// zeroed, so frames keep advancing.
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * e0;
			}

			return true;
		}
	}
}
