using System.Runtime.InteropServices;
using Evtero.Utils;
using System.Numerics;
using System;

namespace Evtero.Particles.Emotion
{
	// Layer updater code is technically the same for all particle layers
	// But Evtero recompiles the code based on what is set up in the particle editor
	// 2121778670
	public class LayerUpdater2121778670 : LayerUpdater
	{
		public unsafe override int ParticleSize => sizeof(Particle7848008);

		// Particle initialization step
		// Physics, coordinates and deltas are precalculated
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
		{
			Vector2D rand, position;

			ref var emitter = ref layer.Emitter;

			// Life Time initialization

			var multiRnd = 1.0f - (random.NextFloat() * 2.0f);
			// multiRnd lies in [-1, 1], so the value is spread evenly within plus or minus the
			// variance around the base value.
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * multiRnd; // Self LifeTime

			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;

			// Relative to Emitter positioning pre-calculation

			Vector2D deltaPos;
			// EmitPosition is interpolated between Position and PrevPosition by delta; delta 0
			// spawns at the current position.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPos);
			Vector2D.Multiply(in deltaPos, delta, out deltaPos);
			Vector2D.Add(in emitterContext.Position, in deltaPos, out particle->EmitPosition);

			// Emit function is responsible for random position and direction calculation, including rotation/scale modifiers
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);

			// Position x calculation

			rand.X = random.NextFloat();
			position.X += ((rand.X * 2.0f) - 1.0f) * emitter.PositionVariance.X; // Random variance

			position.X += emitter.EmitterPosition.X - origin.X; // Relative to Emitter positioning
			
			// Position y calculation

			rand.Y = random.NextFloat();
			position.Y += ((rand.Y * 2.0f) - 1.0f) * emitter.PositionVariance.Y; // Random variance

			position.Y += emitter.EmitterPosition.Y - origin.Y; // Relative to Emitter positioning

			// Offset and direction are passed through the 2x2 transform without translation; the
			// translation comes from EmitPosition.
			particle->Position.X = (transform.A * position.X) + (transform.B * position.Y);
			particle->Position.Y = (transform.C * position.X) + (transform.D * position.Y);
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			position.X += emitter.DirectionOrigin.X; // Direction modifier
			position.Y += emitter.DirectionOrigin.Y; // Direction modifier

			// Direction normalization
			if (position.X != 0.0f || position.Y != 0.0f)
			{
				Vector2D.Normalize(in position, out position);
			}

			// Direction is a unit vector here and becomes a velocity only after multiplication by
			// speed.
			particle->Direction.X = (transform.A * position.X) + (transform.B * position.Y);
			particle->Direction.Y = (transform.C * position.X) + (transform.D * position.Y);

			// Speed initialization

			multiRnd = 1.0f - (random.NextFloat() * 2.0f);
			float speed = emitter.Speed + emitter.SpeedVariance * multiRnd; // Speed initialization

			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			// RadialAccel initialization

			multiRnd = 1.0f - (random.NextFloat() * 2.0f);
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * multiRnd;

			// TangentialAccel initialization

			multiRnd = 1.0f - (random.NextFloat() * 2.0f);
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * multiRnd;

			// Inheriting from Emitter

			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			// Color

			multiRnd = 1.0f - (random.NextFloat() * 2.0f);
			particle->ColorR = layer.KeyFrames[0].Color.R;
			// Inheritance mixes the keyframe colour with the emitter colour; 0 uses the keyframe
			// only and 1 the emitter only, before variance is added.
			particle->ColorR = (particle->ColorR * (1.0f - emitter.ColorInheritance)) + (emitterContext.Color.R * emitter.ColorInheritance);
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * multiRnd; // Random variance

			multiRnd = 1.0f - (random.NextFloat() * 2.0f);
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = (particle->ColorG * (1.0f - emitter.ColorInheritance)) + (emitterContext.Color.G * emitter.ColorInheritance);
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * multiRnd; // Random variance

			multiRnd = 1.0f - (random.NextFloat() * 2.0f);
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = (particle->ColorB * (1.0f - emitter.ColorInheritance)) + (emitterContext.Color.B * emitter.ColorInheritance);
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * multiRnd; // Random variance

			multiRnd = 1.0f - (random.NextFloat() * 2.0f);
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = (particle->ColorA * (1.0f - emitter.ColorInheritance)) + (emitterContext.Color.A * emitter.ColorInheritance);
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * multiRnd; // Random variance

			// Size

			multiRnd = 1.0f - (random.NextFloat() * 2.0f);
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = (particle->SizeX * (1.0f - emitter.SizeInheritance)) + (emitterContext.Size.X * emitter.SizeInheritance);
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * multiRnd; // Random variance
			particle->RenderSizeX = particle->SizeX;

			multiRnd = 1.0f - (random.NextFloat() * 2.0f);
			particle->SizeY = layer.KeyFrames[0].Size.Y;
			particle->SizeY = (particle->SizeY * (1.0f - emitter.SizeInheritance)) + (emitterContext.Size.Y * emitter.SizeInheritance);
			particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * multiRnd; // Random variance
			particle->RenderSizeY = particle->SizeY;

			// Rotate

			multiRnd = 1.0f - (random.NextFloat() * 2.0f);
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * multiRnd; // Random variance

			// Frame

			multiRnd = 1.0f - (random.NextFloat() * 2.0f);
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * multiRnd; // Random variance

			// Frame Speed

			multiRnd = 1.0f - (random.NextFloat() * 2.0f);
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * multiRnd; // Frame Speed initialization
		}

		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// TimeInSeconds simplifies most time related calculations
			float timeInSeconds = frameTime * 0.001f;

			// Divide is slow, so we take it out of heavy loops
			float oneOverDelta = 1.0f / timeInSeconds;

			// Emitter ElapsedTime always goes up
			layer.ElapsedTime += timeInSeconds;

			// In C#, a pointer must be refixed for array to be accessed properly
			fixed (byte* layerParticlesPtr = layer.ParticlesData)
			{
				Particle7848008* particles = (Particle7848008*)layerParticlesPtr;

				Layer deathLayer = layer.DeathLayer;

				// Values used by the step-function that do not change during the particle lifetime.
				// We calculate them once at update level to save some clock cycles.
				PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];

				// "Global" time variable special key-framer value
				context->ElapsedTime = layer.ElapsedTime;
				// Gravity and wind are scaled once per update, since they are the same for every
				// particle this frame.
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);

				// First pass is all about deleting expired particles
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// Lifetime processing first
					if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
					{
						// Particles that remain in their keyframe span are moved; particles
						// crossing a keyframe boundary are not stepped this frame.
						StepParticle(in layer.PhysicsEnvironment, context, &particles[i], timeInSeconds);
					}
					else
					{
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
						{
							// And killing particle part

							// Add death emitter to a death layer
							ref var context1 = ref deathLayer.AddEmitter();
							context1.Position = particles[i].RenderPosition;
							// PrevPosition equals Position so particles spawned by the death
							// emitter do not interpolate along a path.
							context1.PrevPosition = context1.Position;
							context1.Direction = particles[i].Direction;
							context1.Color.R = particles[i].ColorR;
							context1.Color.G = particles[i].ColorG;
							context1.Color.B = particles[i].ColorB;
							context1.Color.A = particles[i].ColorA;
							context1.Size.X = particles[i].RenderSizeX;
							context1.Size.Y = particles[i].RenderSizeY;

							// Death emitters receive the death layer's initial burst count,
							// emitted in the explicit pass of that layer's update.
							context1.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
							context1.EmitCount = 0.0f;
							context1.LifeTime = particles[i].LifeTime;
							// When the probability roll fails, ElapsedTime is set to
							// float.MinValue, so it stays below zero and the rate loop skips it.
							context1.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

							// Make sure we do not hit this particle again
							layer.ParticlesCount--;

							// Remove a particle and move the last
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							particles[i].ElapsedTime -= timeInSeconds;
						}

						// Re-examines the same slot: after removal it holds the particle moved
						// from the end, and after a keyframe advance the same particle must be
						// retested against its new keyframe time, possibly stepping across several
						// short keyframes in one frame.
						i--;
					}
				}

				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

				// Playing with C# ref, to directly access the EmitterContext fields 

				// First we do explicit particle emission emission, because it depends on the layer configuration state
				var emittersContexts = layer.EmitterContexts;
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

				// The limit is clamped to the buffer capacity so writes through the particles
				// pointer stay within ParticlesData.
				if (particleLimit > layer.Capacity)
				{
					particleLimit = layer.Capacity;
				}

				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref var emitterContext = ref emittersContexts[i];
					// Explicit counts (such as the initial count given to death emitters) are
					// emitted with zero interpolation and no pre-step, and stop when the limit is
					// reached, leaving the remainder for later frames.
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0.0f);
						// Sets up the deltas toward the second keyframe; its result is ignored, so
						// a layer with one keyframe and no Loopback still keeps the particle.
						NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}

				// Reference for easier access to emitter environment
				ref var emitterEnv = ref layer.EmitterEnvironment;
				float rate = emitterEnv.EmissionRate;

				if (rate > 0.0f)
				{
					for (int j = 0; j < layer.EmittersCount; j++)
					{
						ref var emitterContext = ref emittersContexts[j];

						// ElapsedTime is updated regardless of timing settings
						// Only emitting is affected

						ref float elapsedTime = ref emitterContext.ElapsedTime;
						// Emitter elapsed time is advanced before the duration and window checks,
						// so it grows even while emission is suppressed.
						float newElapsedTime = elapsedTime += timeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (newElapsedTime < 0) continue;

						// A Duration of -1 means the emitter emits without a time limit.
						if (emitterEnv.Duration == -1 || newElapsedTime <= emitterEnv.Duration)
						{
							// No need in particle emission if timing conditions are not met
							if (emitterEnv.StartEmitTimePercent != 0.0f || emitterEnv.EndEmitTimePercent != 1.0f)
							{
								float startEmitTime = emitterEnv.StartEmitTimePercent * emitterContext.LifeTime;
								float endEmitTime = emitterEnv.EndEmitTimePercent * emitterContext.LifeTime;

								// Outside the window the continue skips storing EmitCount, so
								// accumulated time is held until emission resumes.
								if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
								{
									continue;
								}
							}

							// We take our leftover time and normalize it in respect to emit rate.
							// If it is bigger, than emit rate, we emit possibly multiple
							var emitDelta = emitterContext.EmitCount + timeInSeconds;
							// Rate here acts as seconds between particles. Example: rate 0.01 with
							// 0.035 s accumulated emits three particles and carries 0.005.
							while (emitDelta >= rate && layer.ParticlesCount < particleLimit)
							{
								emitDelta -= rate;
								// The interpolation factor is the leftover time as a fraction of
								// the frame, placing the spawn point between Position and
								// PrevPosition along the emitter's path this frame.
								InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitDelta * oneOverDelta);
								NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

								// This is an attempt to "predict" how far the particle should progress, if it is constructed in the middle of the frame
								bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitDelta);
								while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
									kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
								if (kept)
								{
									StepParticle(in layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], emitDelta);
									layer.ParticlesCount++;
								}
							}

							// The loop can also exit on the particle limit with a large backlog;
							// reducing it modulo the rate stops a burst of catch-up emission once
							// space frees up.
							if (emitDelta >= rate)
							{
								emitDelta %= rate;
							}

							// Carries the fractional leftover to the next frame so emission stays
							// even at rates that do not divide the frame time.
							emitterContext.EmitCount = emitDelta;
						}
					}
				}
			}
		}

		// Life Time processing
		protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;

			// Returns true while the particle is still inside its current keyframe span; false
			// means the next keyframe start (as a fraction of LifeTime) has been reached.
			return particle->ElapsedTime < (keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			// Physics parameters scaling
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}

		// Particle movement step
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7848008* particle, float timeInSeconds)
		{
			// Color
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			// Size
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->SizeY += particle->DeltaSizeY * timeInSeconds;
			particle->RenderSizeY = particle->SizeY;

			// Rotate
			particle->Rotate += particle->DeltaRotate * timeInSeconds;

			// Frame
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D acceleration = Vector2D.Zero;

			// Calculation of radial and tangential acceleration
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				Vector2D normal, tangent;

				Vector2D.Normalize(in particle->Position, out normal);
				// Tangent is the normal rotated a quarter turn, perpendicular to the radial
				// direction.
				tangent = new Vector2D(normal.Y, -normal.X);

				normal.X *= particle->RadialAccel;
				normal.Y *= particle->RadialAccel;

				tangent.X *= particle->TangentialAccel;
				tangent.Y *= particle->TangentialAccel;

				acceleration.X = normal.X + tangent.X;
				acceleration.Y = normal.Y + tangent.Y;
			}

			// Gravity only depends on the scaling
			acceleration.X += (*context).Gravity.X;
			acceleration.Y += (*context).Gravity.Y;

			// Magnetic point is scaled with the gravity, relative to the spawn point
			Vector2D magneticForce;
			// Attraction grows linearly with the distance from the magnetic point, like a spring.
			magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(in acceleration, in magneticForce, out acceleration); // Add to acceleration

			// Air resistance force
			Vector2D drag;
			// Drag is proportional to the current velocity, so with no other forces the speed
			// decays toward zero.
			drag.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			drag.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

			Vector2D.Add(in acceleration, in drag, out acceleration);
			
			// Adding acceleration foced to directional speed measured in px/sec
			particle->Direction.X += acceleration.X * timeInSeconds;
			particle->Direction.Y += acceleration.Y * timeInSeconds;

			// Movement step
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// "Wind" is a scaled movement in a fixed direction, kind of same as gravity
			particle->Position.X += (*context).Wind.X * timeInSeconds;
			particle->Position.Y += (*context).Wind.Y * timeInSeconds;

			// Render Position initialization
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// Linear mix with position
			float factor = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, factor, out particle->RenderPosition);

			// Cubic bezier spline mix with position
			float t = particle->ElapsedTime / particle->LifeTime; // Normalized
			Vector2D point;
			Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, t, out point);

			// The bezier point is added as an offset to the rendered position and is not stored
			// into Position, so physics never accumulates it.
			Vector2D.Add(in particle->RenderPosition, in point, out particle->RenderPosition);
		}

		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
		{
			// Assume particle has life remaining, but no frames remaining
			// We attempt looping it, or killing it depending on emitter settings. A particle with
			// no lifetime is killed even with Loopback.
			if (particle->KeyFrameIndex >= (keyframes.Length - 1))
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
				{
					// Delete particle
					return false;
				}
				else
				{
					particle->KeyFrameIndex = 0;
					particle->ElapsedTime = 0;
				}
			}

			// Key Framer update code

			ref var keyframe = ref keyframes[particle->KeyFrameIndex];
			ParticlesFlags flags = keyframe.UpdateFlags;

			// The index is advanced before reading the target keyframe, so the flags come from the
			// keyframe being left and the values from the one being entered.
			particle->KeyFrameIndex++;

			float oneOverDeltaTime, random1, colorR, colorG, colorB, colorA;

			ref var keyframe2 = ref keyframes[particle->KeyFrameIndex];
			// Reciprocal of the seconds left until the next keyframe starts; deltas are per-second
			// rates so StepParticle reaches the target exactly at that time. Example: LifeTime 2,
			// next StartTimePercent 0.5, ElapsedTime 0.25 gives 1 / 0.75.
			oneOverDeltaTime = 1.0f / (keyframe2.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				random1 = 1.0f - (random.NextFloat() * 2.0f);
				colorR = keyframe2.Color.R;
				particle->DeltaColorR = ((colorR + keyframe2.ColorVariance.R * random1) - particle->ColorR) * oneOverDeltaTime;
			}
			else
			{
				particle->DeltaColorR = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				random1 = 1.0f - (random.NextFloat() * 2.0f);
				colorG = keyframe2.Color.G;
				particle->DeltaColorG = ((colorG + keyframe2.ColorVariance.G * random1) - particle->ColorG) * oneOverDeltaTime;
			}
			else
			{
				particle->DeltaColorG = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				random1 = 1.0f - (random.NextFloat() * 2.0f);
				colorB = keyframe2.Color.B;
				particle->DeltaColorB = ((colorB + keyframe2.ColorVariance.B * random1) - particle->ColorB) * oneOverDeltaTime;
			}
			else
			{
				particle->DeltaColorB = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				random1 = 1.0f - (random.NextFloat() * 2.0f);
				colorA = keyframe2.Color.A;
				particle->DeltaColorA = ((colorA + keyframe2.ColorVariance.A * random1) - particle->ColorA) * oneOverDeltaTime;
			}
			else
			{
				particle->DeltaColorA = 0.0f;
			}

			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				random1 = 1.0f - (random.NextFloat() * 2.0f);
				particle->DeltaSizeX = (keyframe2.Size.X + keyframe2.SizeVariance.X * random1 - particle->SizeX) * oneOverDeltaTime;
			}
			else
			{
				particle->DeltaSizeX = 0.0f;
			}

			if ((flags & ParticlesFlags.SizeY) != 0)
			{
				random1 = 1.0f - (random.NextFloat() * 2.0f);
				particle->DeltaSizeY = (keyframe2.Size.Y + keyframe2.SizeVariance.Y * random1 - particle->SizeY) * oneOverDeltaTime;
			}
			else
			{
				particle->DeltaSizeY = 0.0f;
			}

			if ((flags & ParticlesFlags.Rotate) != 0)
			{
				random1 = 1.0f - (random.NextFloat() * 2.0f);
				particle->DeltaRotate = (keyframe2.Rotate + keyframe2.RotateVariance * random1 - particle->Rotate) * oneOverDeltaTime;
			}
			else
			{
				particle->DeltaRotate = 0.0f;
			}

			// The random value is drawn whether or not the frame flag is set, so the random
			// sequence is the same either way.
			random1 = 1.0f - (random.NextFloat() * 2.0f);
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (keyframe2.Frame + keyframe2.FrameVariance * random1 - particle->Frame) * oneOverDeltaTime;
			}
			else
			{
				// Without a frame keyframe the frame advances at a newly drawn emitter frame
				// speed.
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random1;
			}

			return true;
		}
	}
}
