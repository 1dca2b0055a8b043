/*
 * Advances one particle layer per frame and spawns new particles into it. Update first ages and
 * moves each live particle, switching its key frame or removing it when its time runs out, and
 * copies each survivor's state into the EmitterContext at the same index in BirthLayer, so live
 * particles act as emitters for that layer. It then emits new particles from this layer's own
 * emitter contexts: first the pending burst counts, then at a steady rate with leftover time
 * carried from frame to frame. InitParticle sets a new particle's start values, NextKeyFrame
 * computes per-second deltas toward the next key frame, and StepParticle applies those deltas
 * along with forces and turbulence.
 */
using System;
using System.Runtime.CompilerServices;

using Evtero.Utils;

namespace Evtero.Particles.Emotion;

public class LayerUpdater1062454781 : LayerUpdater
{
	/// <summary>
	/// Byte stride of one particle record; Update reads ParticlesData as consecutive records of
	/// this type.
	/// </summary>
	public override unsafe int ParticleSize { get => sizeof(Particle5488712); }

	protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
	{
		Vector2D position = default, emitPosition;

		ref Emitter emitter = ref layer.Emitter;

		// Maps a NextFloat value in [0,1] to [-1,1], so each property spreads evenly around its
		// base value; e.g. 0.25 gives 0.5. Every later "variance" line works the same way.
		float variance = 1f - random.NextFloat() * 2f;
		(*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
		(*particle).KeyFrameIndex = 0;
		(*particle).ElapsedTime = 0f;

		//emit velocity
		Vector2D temp = Vector2D.Zero;
		// EmitPosition is moved from the context's current position back toward its previous one
		// by the fraction delta. With delta 0 the particle starts at the current position; with
		// 0.25 it starts a quarter of the way back, which spreads particles emitted within one
		// frame along the path the emitter took.
		Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out temp);
		Vector2D.Multiply(in temp, delta, out temp);
		Vector2D.Add(in emitterContext.Position, in temp, out (*particle).EmitPosition);

		// The emitter function supplies a shape offset. A random offset within ±PositionVariance
		// and the emitter position relative to origin are added to it, and the matrix then rotates
		// and scales the sum into Position, which stays relative to EmitPosition.
		layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out emitPosition);

		position.X = random.NextFloat();
		emitPosition.X += (position.X * 2f - 1f) * emitter.PositionVariance.X;
		emitPosition.X += emitter.EmitterPosition.X - origin.X;

		position.Y = random.NextFloat();
		emitPosition.Y += (position.Y * 2f - 1f) * emitter.PositionVariance.Y;
		emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

		(*particle).Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
		(*particle).Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

		(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
		(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

		variance = 1f - random.NextFloat() * 2f;
		// Angle is in degrees. The unit direction goes through the same matrix as the position and
		// is then scaled by the randomised speed, so Direction holds the velocity.
		MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * variance), out float directionX, out float directionY);
		(*particle).Direction.X = transform.A * directionX + transform.B * directionY;
		(*particle).Direction.Y = transform.C * directionX + transform.D * directionY;

		variance = 1f - random.NextFloat() * 2f;
		float speed = emitter.Speed + emitter.SpeedVariance * variance;

		(*particle).Direction.X *= speed;
		(*particle).Direction.Y *= speed;

		variance = 1f - random.NextFloat() * 2f;
		(*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;

		variance = 1f - random.NextFloat() * 2f;
		(*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;

		(*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
		(*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

		// Each channel starts from key frame 0 and is blended toward the emitting context's colour
		// by ColorInheritance before variance is added; e.g. base 1, context 0, inheritance 0.25
		// gives 0.75.
		variance = 1f - random.NextFloat() * 2f;
		(*particle).ColorR = layer.KeyFrames[0].Color.R;
		(*particle).ColorR = (*particle).ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
		(*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * variance;

		variance = 1f - random.NextFloat() * 2f;
		(*particle).ColorG = layer.KeyFrames[0].Color.G;
		(*particle).ColorG = (*particle).ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
		(*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * variance;

		variance = 1f - random.NextFloat() * 2f;
		(*particle).ColorB = layer.KeyFrames[0].Color.B;
		(*particle).ColorB = (*particle).ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
		(*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * variance;

		variance = 1f - random.NextFloat() * 2f;
		(*particle).ColorA = layer.KeyFrames[0].Color.A;
		(*particle).ColorA = (*particle).ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
		(*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * variance;

		// RenderSizeX begins equal to SizeX; StepParticle later adds a turbulence offset to
		// RenderSizeX only.
		variance = 1f - random.NextFloat() * 2f;
		(*particle).SizeX = layer.KeyFrames[0].Size.X;
		(*particle).SizeX = (*particle).SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
		(*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
		(*particle).RenderSizeX = (*particle).SizeX;

		variance = 1f - random.NextFloat() * 2f;
		(*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;

		variance = 1f - random.NextFloat() * 2f;
		(*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
	}

	public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
	{
		// frameTime is in milliseconds, so 16 ms gives 0.016 s and an inverse of 62.5, which later
		// turns leftover emission time into a 0..1 fraction of the frame.
		float timeInSeconds = frameTime * 0.001f;
		float timeInSecondsInv = 1f / timeInSeconds;

		layer.ElapsedTime += timeInSeconds;
		// The byte buffer is pinned so it can be handled as a pointer to particle records for the
		// rest of the update.
		fixed (byte* pparticles = layer.ParticlesData)
		{
			Particle5488712* particles = (Particle5488712*)pparticles;

			Layer birthLayer = layer.BirthLayer;

			// One context per update holds the layer's elapsed time and gravity and wind scaled by
			// scale, so the scaling is done once rather than per particle.
			PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
			(*physicsContext).ElapsedTime = layer.ElapsedTime;
			TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);
			for (int i = 0; i < layer.ParticlesCount; ++i)
			{
				// ProcessLifeTime adds the frame time to the particle's age and reports whether it
				// is still before its next key frame.
				if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
				{
					StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[i], timeInSeconds);
				}
				else
				{
					// No further key frame: the paired birth-layer context is removed and the last
					// particle is moved into slot i, keeping the array packed.
					if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
					{
						birthLayer.RemoveEmitter(i);

						layer.ParticlesCount--;
						particles[i] = particles[layer.ParticlesCount];
					}
					else
					{
						// The frame time is taken back off because the retry below calls
						// ProcessLifeTime again on this slot and would otherwise count it twice;
						// after a loopback reset it brings the age back to 0.
						particles[i].ElapsedTime -= timeInSeconds;
					}
					// Slot i is processed again, either as the particle moved in from the end or
					// as the same particle in its new key frame, which may be passed too if the
					// frame was long.
					--i;
					continue;
				}

				// PrevPosition keeps last frame's position so InitParticle can place child
				// particles between the two positions.
				ref EmitterContext emitter = ref birthLayer.EmitterContexts[i];
				emitter.PrevPosition = emitter.Position;
				emitter.Position = particles[i].RenderPosition;
				emitter.Direction = particles[i].Direction;
				emitter.Color.R = particles[i].ColorR;
				emitter.Color.G = particles[i].ColorG;
				emitter.Color.B = particles[i].ColorB;
				emitter.Color.A = particles[i].ColorA;
				emitter.Size.X = particles[i].RenderSizeX;
			}

			// The emitter function is prepared once before any InitParticle call of this frame.
			layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
			var emitters = layer.EmitterContexts;

			// The limit is capped at the buffer capacity because new particles are written at
			// index ParticlesCount; e.g. a limit of 500 with capacity 256 gives 256.
			uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
			if (particleLimit > layer.Capacity)
			{
				particleLimit = layer.Capacity;
			}

			// Burst emission: each context spends its pending EmitParticleCount at once at its
			// current position (delta 0). If the limit stops it, the rest stays pending for later
			// frames.
			for (int i = 0; i < layer.EmittersCount; ++i)
			{
				ref EmitterContext emitter = ref emitters[i];

				while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
				{
					InitParticle(random, layer, ref emitter, origin, transform, &particles[layer.ParticlesCount], 0f);
					// Sets the deltas toward key frame 1; the return value is not checked here.
					NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

					//Emit *************************************************************/
					ref EmitterContext birthEmitter = ref birthLayer.AddEmitter();

					//set position
					birthEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
					birthEmitter.PrevPosition = birthEmitter.Position;
					//set direction
					birthEmitter.Direction = particles[layer.ParticlesCount].Direction;
					//set color
					birthEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
					birthEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
					birthEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
					birthEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
					//set size
					birthEmitter.Size.X = particles[layer.ParticlesCount].RenderSizeX;
					//set emitter
					birthEmitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
					birthEmitter.EmitCount = 0f;
					birthEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
					// The emission roll is made once, when the context is created.
					birthEmitter.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

					layer.ParticlesCount++;
					//*************************************************************/

					emitter.EmitParticleCount--;
				}
			}

			ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
			float emissionRate = environment.EmissionRate;
			// EmissionRate is the time between two emissions, in seconds; a value of 0 or less
			// turns off steady emission.
			if (emissionRate > 0f)
			{
				for (int i = 0; i < layer.EmittersCount; ++i)
				{
					ref EmitterContext emitter = ref emitters[i];

					float elapsedTime = (emitter.ElapsedTime += timeInSeconds);
					// A context that failed its probability roll never emits over time.
					if (elapsedTime < 0) continue;
					// A Duration of -1 means no time limit; otherwise a context emits only while
					// its age is at most Duration.
					if (environment.Duration == -1f || elapsedTime <= environment.Duration)
					{
						// The emission window is a fraction of the context's lifetime and is
						// checked only when it differs from 0..1; e.g. 0.2..0.8 with lifetime 5
						// emits between 1 s and 4 s. Contexts outside the window skip the rest, so
						// their EmitCount does not grow.
						if (environment.StartEmitTimePercent != 0f || environment.EndEmitTimePercent != 1f)
						{
							float startEmitTime = environment.StartEmitTimePercent * emitter.LifeTime;
							float endEmitTime = environment.EndEmitTimePercent * emitter.LifeTime;
							if (emitter.ElapsedTime < startEmitTime || emitter.ElapsedTime > endEmitTime)
							{
								continue;
							}
						}

						// EmitCount carries leftover seconds between frames. Example with rate
						// 0.01, frame 0.025 and carry 0.004: the total is 0.029, particles are
						// emitted with 0.019 and 0.009 remaining, and 0.009 is stored.
						float emitCount = emitter.EmitCount + timeInSeconds;
						while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
						{
							emitCount -= emissionRate;
							// After the subtraction, emitCount is how long ago within this frame
							// the particle was emitted; divided by the frame time it gives the
							// fraction used to place it back along the emitter's path.
							InitParticle(random, layer, ref emitter, origin, transform, &particles[layer.ParticlesCount], emitCount * timeInSecondsInv);
							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

							//Emit *************************************************************/
							bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
							while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
								kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
							if (kept)
							{
								ref EmitterContext birthEmitter = ref birthLayer.AddEmitter();

								//set position
								birthEmitter.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

								StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCount);

								birthEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
								//set direction
								birthEmitter.Direction = particles[layer.ParticlesCount].Direction;
								//set color
								birthEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
								birthEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
								birthEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
								birthEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
								//set size
								birthEmitter.Size.X = particles[layer.ParticlesCount].RenderSizeX;
								//set emitter
								birthEmitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
								// Seeds the child's emission accumulator with the particle's age
								// minus the frame time; e.g. 0.009 and 0.025 give -0.016.
								birthEmitter.EmitCount = emitCount - timeInSeconds;
								birthEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
								birthEmitter.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

								layer.ParticlesCount++;
							}
							//*************************************************************/
						}
						// Only happens when the particle limit stopped the loop. The modulo drops
						// the missed emissions so they do not come out as a burst later; e.g.
						// 0.037 with rate 0.01 becomes 0.007.
						if (emitCount >= emissionRate)
						{
							emitCount %= emissionRate;
						}

						emitter.EmitCount = emitCount;
					}
				}
			}
		}
	}


	/// <summary>
	/// KeyFrameIndex names the frame being moved toward, so this returns true while the age is
	/// below that frame's start time; e.g. LifeTime 2 and StartTimePercent 0.5 keep it true while
	/// the age is below 1 s.
	/// </summary>
	protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
	{
		(*particle).ElapsedTime += timeInSeconds;
		return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
	}

	protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
	{
		// Gravity and wind are multiplied component-wise by the layer scale.
		Vector2D.Multiply(scale, environment.Gravity, out (*context).Gravity);
		Vector2D.Multiply(scale, environment.Wind, out (*context).Wind);
	}

	/// <summary>
	/// Moves one particle forward by timeInSeconds: linear colour, size and frame change from the
	/// key-frame deltas, then forces, wind, blending toward BlendPosition and turbulence.
	/// </summary>
	protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5488712* particle, float timeInSeconds)
	{
		(*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
		(*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
		(*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
		(*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

		(*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
		(*particle).RenderSizeX = (*particle).SizeX;

		(*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

		// Radial and tangential acceleration need a direction from the emission point, so they are
		// skipped while Position is exactly zero, where normalising would have no length.
		Vector2D force = Vector2D.Zero;
		if ((*particle).Position.X != 0f ||
			(*particle).Position.Y != 0f)
		{
			Vector2D.Normalize((*particle).Position, out Vector2D norm);
			// The normalised offset turned a quarter turn, perpendicular to the radial direction.
			Vector2D tangent = new Vector2D(norm.Y, -norm.X);

			norm.X *= (*particle).RadialAccel;
			norm.Y *= (*particle).RadialAccel;

			tangent.X *= (*particle).TangentialAccel;
			tangent.Y *= (*particle).TangentialAccel;

			force.X = norm.X + tangent.X;
			force.Y = norm.Y + tangent.Y;
		}

		//calc physics
		force.X += (*context).Gravity.X;
		force.Y += (*context).Gravity.Y;

		Vector2D temp;
		// Magnetic pull toward MagneticPoint, growing with the particle's distance from it.
		temp.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
		temp.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;

		Vector2D.Add(force, temp, out force);

		// Air resistance acts against the current velocity, in proportion to it.
		temp.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
		temp.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;
		Vector2D.Add(force, temp, out force);

		(*particle).Direction.X += force.X * timeInSeconds;
		(*particle).Direction.Y += force.Y * timeInSeconds;

		(*particle).Position.X += (*particle).Direction.X * timeInSeconds;
		(*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

		(*particle).Position.X += (*context).Wind.X * timeInSeconds;
		(*particle).Position.Y += (*context).Wind.Y * timeInSeconds;

		(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
		(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

		// Weight for mixing the render position toward BlendPosition, rising with age; e.g. age 1
		// of lifetime 4 with multiplier 1 gives 0.25.
		float alpha = (*particle).ElapsedTime / (*particle).LifeTime * physicsEnvironment.BlendAlphaMultiplier;
		Vector2D.Mix((*particle).RenderPosition, physicsEnvironment.BlendPosition, alpha, out (*particle).RenderPosition);

		// The turbulence sample point drifts with the layer's elapsed time, is truncated to whole
		// pixels and then made non-negative.
		int turbX = (int)((*particle).RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * (*context).ElapsedTime);
		int turbY = (int)((*particle).RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * (*context).ElapsedTime);

		turbX = turbX < 0 ? -turbX : turbX;
		turbY = turbY < 0 ? -turbY : turbY;

		// The map is tiled with every odd tile mirrored, which avoids seams at tile edges. With
		// width 64 and x 70: tile 1, offset 6, mirrored to 64 - 1 - 6 = 57. With x 130: tile 2,
		// offset 2, unchanged.
		int mapX = turbX / physicsEnvironment.TurbulenceMapImageSize.Width;
		int mapY = turbY / physicsEnvironment.TurbulenceMapImageSize.Height;

		turbX -= mapX * physicsEnvironment.TurbulenceMapImageSize.Width;
		turbY -= mapY * physicsEnvironment.TurbulenceMapImageSize.Height;
		turbX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (turbX << 1)) * (mapX & 1);
		turbY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (turbY << 1)) * (mapY & 1);

		// Turbulence fades in over TurbulenceFadeInTime seconds of particle age and then stays at
		// full strength.
		float fadeInMul = (*particle).ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
		if (fadeInMul > 1f)
		{
			fadeInMul = 1f;
		}

		// The map is one byte per pixel in rows of Width bytes. X reads row turbY and Y reads the
		// vertically flipped row, both at column turbX.
		byte* mapImage = (byte*)(void*)physicsEnvironment.TurbulenceMapImage;
		Vector2D value;
		value.X = (mapImage + turbX)[turbY * physicsEnvironment.TurbulenceMapImageSize.Width];
		value.Y = (mapImage + turbX)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - turbY) * physicsEnvironment.TurbulenceMapImageSize.Width];

		// Byte values become -1..1: 0 gives -1, 255 gives 1.
		Vector2D.Multiply(value, 2f / 255f, out value);
		Vector2D.Subtract(value, 1f, out value);
		Vector2D.Multiply(value, physicsEnvironment.TurbulenceAffectPosition * fadeInMul, out Vector2D posVector);

		Vector2D.Add((*particle).RenderPosition, posVector, out (*particle).RenderPosition);

		// Only the X sample changes the size, and the size is clamped so it never goes below zero.
		float addSize = physicsEnvironment.TurbulenceAffectSize * fadeInMul;

		(*particle).RenderSizeX += value.X * addSize;
		if ((*particle).RenderSizeX < 0f)
		{
			(*particle).RenderSizeX = 0f;
		}
	}

	/// <summary>
	/// Moves the particle on by one key frame and sets per-second deltas so each flagged property
	/// reaches the next frame's value at that frame's start time. Returns false when the particle
	/// should be removed.
	/// </summary>
	protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle)
	{
		// This is the last key frame. Without loopback, or with no lifetime, the particle dies.
		// With loopback it restarts from frame 0 at age 0.
		if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
		{
			// Two frames are needed for a loopback, because the code below reads the frame after
			// index 0.
			if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0f)
			{
				return false;
			}
			else
			{
				(*particle).KeyFrameIndex = 0;
				(*particle).ElapsedTime = 0f;
			}
		}

		// The flags of the frame being left decide which properties change until the next frame;
		// properties without a flag get a zero delta and hold their value.
		ref KeyFrame2 frame = ref keyframes[(*particle).KeyFrameIndex];
		ParticlesFlags flags = frame.UpdateFlags;
		(*particle).KeyFrameIndex++;

		//update deltas for next keframe
		float timeInv;
		float variance;
		float colorR, colorG, colorB, colorA;

		ref KeyFrame2 nextFrame = ref keyframes[(*particle).KeyFrameIndex];
		// The inverse of the time left until the next frame starts. Example: LifeTime 2,
		// StartTimePercent 0.5 and age 0.2 give 1/0.8 = 1.25, so red moving from 0 to 1 changes by
		// 1.25 per second and reaches 1 at 1.0 s.
		timeInv = 1f / ((nextFrame.StartTimePercent * (*particle).LifeTime) - (*particle).ElapsedTime);

		//color
		if ((flags & ParticlesFlags.ColorR) != 0)
		{
			variance = 1f - random.NextFloat() * 2f;
			colorR = nextFrame.Color.R;
			(*particle).DeltaColorR = (colorR + nextFrame.ColorVariance.R * variance - (*particle).ColorR) * timeInv;
		}
		else
		{
			(*particle).DeltaColorR = 0f;
		}
		if ((flags & ParticlesFlags.ColorG) != 0)
		{
			variance = 1f - random.NextFloat() * 2f;
			colorG = nextFrame.Color.G;
			(*particle).DeltaColorG = (colorG + nextFrame.ColorVariance.G * variance - (*particle).ColorG) * timeInv;
		}
		else
		{
			(*particle).DeltaColorG = 0f;
		}
		if ((flags & ParticlesFlags.ColorB) != 0)
		{
			variance = 1f - random.NextFloat() * 2f;
			colorB = nextFrame.Color.B;
			(*particle).DeltaColorB = (colorB + nextFrame.ColorVariance.B * variance - (*particle).ColorB) * timeInv;
		}
		else
		{
			(*particle).DeltaColorB = 0f;
		}
		if ((flags & ParticlesFlags.ColorA) != 0)
		{
			variance = 1f - random.NextFloat() * 2f;
			colorA = nextFrame.Color.A;
			(*particle).DeltaColorA = (colorA + nextFrame.ColorVariance.A * variance - (*particle).ColorA) * timeInv;
		}
		else
		{
			(*particle).DeltaColorA = 0f;
		}

		//size
		if ((flags & ParticlesFlags.SizeX) != 0)
		{
			variance = 1f - random.NextFloat() * 2f;
			(*particle).DeltaSizeX = (nextFrame.Size.X + nextFrame.SizeVariance.X * variance - (*particle).SizeX) * timeInv;
		}
		else
		{
			(*particle).DeltaSizeX = 0f;
		}

		// One random value is drawn whichever branch runs. With the Frame flag, the frame speed is
		// set to reach the target frame on time; without it, a new random emitter speed is used.
		variance = 1f - random.NextFloat() * 2f;
		//frame
		if ((flags & ParticlesFlags.Frame) != 0)
		{
			(*particle).FrameSpeed = (nextFrame.Frame + nextFrame.FrameVariance * variance - (*particle).Frame) * timeInv;
		}
		else
		{
			(*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
		}

		return true;
	}
}
