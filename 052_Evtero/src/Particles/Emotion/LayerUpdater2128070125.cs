/*
 * Simulates one particle layer per frame. Particles are raw structs in the layer's byte buffer;
 * they are born from the layer's emitter contexts, move along keyframes and physics, and each kept
 * particle in turn drives an emitter context in the birth layer. Update makes three passes in
 * order: it ages and steps existing particles, emits each context's initial burst, then emits over
 * time at the emission rate. InitParticle fills a new particle from keyframe 0 and the emitter,
 * NextKeyFrame turns the coming keyframe into per-second rates, ProcessLifeTime says when that
 * keyframe is reached, and StepParticle integrates rates and forces. Particle i and birth-layer
 * context i are added and removed together, so they stay paired by index.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	/// <summary>
	/// Reads the layer's buffer as an array of Particle14139464 records, so ParticleSize has to
	/// match that struct for the pointer arithmetic in Update.
	/// </summary>
	public unsafe class LayerUpdater2128070125 : LayerUpdater
	{
		public override int ParticleSize
		{
			get { return sizeof(Particle14139464); }
		}


		/// <summary>
		/// Fills the particle at the given slot; delta is the fraction of the frame since its
		/// birth, used to place its emit point. Every random property takes one draw in a fixed
		/// order, so reordering these steps changes which draw feeds which property.
		/// </summary>
		protected void InitParticle(XorshiftRandom random, Layer layer,
			ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle,
			float delta)
		{
			Vector2D Out;
			ref Emitter emitter = ref layer.Emitter;
			// A draw r becomes 1 - 2r, a signed factor on each variance: r = 0.25 gives 0.5, so
			// LifeTime 2 with variance 1 gives 2.5.
			float deltaFactor = 1 - random.NextFloat() * 2;


			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * deltaFactor;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;

			Vector2D dxy = Vector2D.Zero;


			{
				Vector2D emitterBirthSpeed;
				// The emit point is Position + (PrevPosition - Position) * delta. Delta 0 uses the
				// emitter's current point and 0.5 the middle of its last move, so particles born
				// earlier in a frame start further back.
				Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterBirthSpeed);
				Vector2D.Multiply(in emitterBirthSpeed, delta, out emitterBirthSpeed);
				Vector2D.Add(in emitterContext.Position, in emitterBirthSpeed, out particle->EmitPosition);
			}


			// The emitter function gives a local offset; position variance, the emitter position
			// and the origin are added to it before the 2x2 transform.
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Out);

			// dxy keeps both variance draws for the colour mask lookup below, so the mask pixel
			// matches where in the variance box the particle landed.
			dxy.X = random.NextFloat();
			Out.X += (dxy.X * 2 - 1) * emitter.PositionVariance.X;
			Out.X += emitter.EmitterPosition.X - origin.X;

			dxy.Y = random.NextFloat();
			Out.Y += (dxy.Y * 2 - 1) * emitter.PositionVariance.Y;
			Out.Y += emitter.EmitterPosition.Y - origin.Y;


			// Position is relative to EmitPosition; StepParticle moves it and rebuilds
			// RenderPosition from both.
			particle->Position.X = transform.A * Out.X + transform.B * Out.Y;
			particle->Position.Y = transform.C * Out.X + transform.D * Out.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;


			// The direction is the untransformed offset shifted by DirectionOrigin. A zero vector
			// stays zero and so gets no speed of its own, only the inherited part below.
			Out.X += emitter.DirectionOrigin.X;
			Out.Y += emitter.DirectionOrigin.Y;
			if (Out.X != 0 || Out.Y != 0)
			{
				Vector2D.Normalize(in Out, out Out);
			}

			particle->Direction.X = transform.A * Out.X + transform.B * Out.Y;
			particle->Direction.Y = transform.C * Out.X + transform.D * Out.Y;

			deltaFactor = 1 - random.NextFloat() * 2;
			float speed = emitter.Speed + emitter.SpeedVariance * deltaFactor;

			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			deltaFactor = 1 - random.NextFloat() * 2;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * deltaFactor;

			deltaFactor = 1 - random.NextFloat() * 2;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * deltaFactor;



			// SpeedInheritance adds a share of the context's Direction, which Update copies from
			// the parent particle's Direction when this layer is another layer's BirthLayer.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			// The index is (int)(dxy * (size - 1)), row-major. On a 4x2 mask, dxy (0.5, 0.9) gives
			// x 1, y 0, so pixel 1.
			int colMaskIndexX = (int) (dxy.X * (emitter.ColorMaskImageSize.Width - 1));
			int colMaskIndexY = (int) (dxy.Y * (emitter.ColorMaskImageSize.Height - 1));

			uint* colMaskPtr = (uint*) (IntPtr) emitter.ColorMaskImage;
			colMaskPtr += colMaskIndexX + colMaskIndexY * emitter.ColorMaskImageSize.Width;

			Color colMask = default;
			colMask.Argb = *colMaskPtr;
			ColorF colorMask;
            // Scales each 0 to 255 channel to 0 to 1 by multiplying by 1/255.
            colorMask.R = colMask.R * 0.003921569f;
            colorMask.G = colMask.G * 0.003921569f;
            colorMask.B = colMask.B * 0.003921569f;
            colorMask.A = colMask.A * 0.003921569f;


            deltaFactor = 1 - random.NextFloat() * 2;
			// Each channel is keyframe 0's colour times the mask, blended toward the context
			// colour by ColorInheritance, then varied. With inheritance 0.25, 0.8 and 0.4 give
			// 0.7. The mask is stored so NextKeyFrame scales later keyframe colours the same way.
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorMaskR = colorMask.R;
			particle->ColorR *= colorMask.R;
			particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += (layer.KeyFrames[0].ColorVariance.R) * deltaFactor;
			deltaFactor = 1 - random.NextFloat() * 2;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorMaskG = colorMask.G;
			particle->ColorG *= colorMask.G;
			particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * deltaFactor;
			deltaFactor = 1 - random.NextFloat() * 2;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorMaskB = colorMask.B;
			particle->ColorB *= colorMask.B;
			particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * deltaFactor;
			deltaFactor = 1 - random.NextFloat() * 2;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorMaskA = colorMask.A;
			particle->ColorA *= colorMask.A;
			particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * deltaFactor;

			deltaFactor = 1 - random.NextFloat() * 2;
			// Size uses the same blend as colour but is not masked.
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * deltaFactor;
			particle->RenderSizeX = particle->SizeX;


			deltaFactor = 1 - random.NextFloat() * 2;
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * deltaFactor;

			deltaFactor = 1 - random.NextFloat() * 2;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * deltaFactor;

			deltaFactor = 1 - random.NextFloat() * 2;
			// This FrameSpeed holds only until NextKeyFrame, which Update calls right after and
			// which sets it again whenever it does not end the particle.
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * deltaFactor;
		}


		/// <summary>
		/// frameTime is in milliseconds, and times 0.001 gives seconds. Births happen after the
		/// stepping pass, so a particle born here is stepped at most once in this call, by its own
		/// leftover time.
		/// </summary>
		public override void Update(Layer layer, XorshiftRandom random,
			in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			float deltaFrame = frameTime * 0.001f;
			// Turns leftover time in the rate pass into a fraction of the frame for InitParticle.
			float deltaFactorInv = 1f / deltaFrame;
			layer.ElapsedTime += deltaFrame;
			// Pinning keeps the particle pointers valid for the whole call.
			fixed (byte* particlesData = layer.ParticlesData)
			{
				Particle14139464* particles = (Particle14139464*) particlesData;

				Layer layerBirth = layer.BirthLayer;


				// Gravity and wind are scaled once per call into this stack context, which every
				// StepParticle below shares.
				PhysicsEnvironmentContext* physicsEnvironmentContext =
					stackalloc [] {new PhysicsEnvironmentContext {ElapsedTime = layer.ElapsedTime}};

				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);


				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// ProcessLifeTime adds the frame time first; false means the particle has
					// reached the keyframe it was heading to.
					if (ProcessLifeTime(particles + i, layer.KeyFrames, deltaFrame))
					{
						StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + i, deltaFrame);
					}
					else
					{
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
						{
							// A dead particle frees its birth-layer context at the same index, and
							// the last particle moves into slot i. The i-- then reprocesses slot
							// i, which now holds the moved particle.
							layerBirth.RemoveEmitter(i);

							layer.ParticlesCount--;

							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// Undoes the time ProcessLifeTime just added, because the rerun of
							// slot i adds it again. A particle looped back to age 0 goes to
							// -deltaFrame and returns to 0.
							particles[i].ElapsedTime -= deltaFrame;
						}

						i--;
						continue;
					}


					// A kept particle refreshes its paired birth-layer context so child emitters
					// follow it; PrevPosition keeps last frame's point for InitParticle's
					// in-between placement.
					ref EmitterContext emitterContext = ref layerBirth.EmitterContexts[i];

					emitterContext.PrevPosition = emitterContext.Position;
					emitterContext.Position = particles[i].RenderPosition;
					emitterContext.Direction = particles[i].Direction;

					emitterContext.Color.R = particles[i].ColorR;
					emitterContext.Color.G = particles[i].ColorG;
					emitterContext.Color.B = particles[i].ColorB;
					emitterContext.Color.A = particles[i].ColorA;

					emitterContext.Size.X = particles[i].RenderSizeX;
				}


				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;

				// The cap is the smaller of ParticleLimit and the buffer capacity, and both
				// emission loops stop at it.
				uint maxParticles = (uint) layer.EmitterEnvironment.ParticleLimit;
				if (maxParticles > layer.Capacity)
					maxParticles = layer.Capacity;

				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref EmitterContext emitterContext = ref emitterContexts[i];

					// Each context emits its EmitParticleCount at its current point (delta 0). Any
					// count left when the cap is hit stays for a later call.
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < maxParticles)
					{
						InitParticle(random, layer, ref emitterContext, origin, transform,
							particles + layer.ParticlesCount, 0);

						// Sets up deltas toward keyframe 1; the return value is ignored, so a
						// layer needs at least two keyframes, Loopback or not.
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);



						// The child context starts with PrevPosition equal to Position, so its
						// first burst has no in-between offset, and with no carried emission time.
						ref EmitterContext newEmitterContext = ref layerBirth.AddEmitter();

						newEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
						newEmitterContext.PrevPosition = newEmitterContext.Position;
						newEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
							
						newEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
						newEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
						newEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
						newEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
						newEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
							
						newEmitterContext.EmitParticleCount = layerBirth.EmitterEnvironment.InitialParticleCount;
						newEmitterContext.EmitCount = 0;
						newEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
						// An emitter loses its emission chance by starting at float.MinValue;
						// adding frame times never brings it back near zero, and the rate loop
						// skips a context below zero.
						newEmitterContext.ElapsedTime = random.NextFloat() <=
							layerBirth.EmitterEnvironment.EmitProbability
							? 0f
							: float.MinValue;

						layer.ParticlesCount++;



						emitterContext.EmitParticleCount--;

					}
				}


				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				float emitterEmissionRate = emitterEnvironment.EmissionRate;

				// A rate of zero or below turns off emission over time.
				if (emitterEmissionRate > 0)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[i];

						float emitterElapsedTime = emitterContext.ElapsedTime += deltaFrame;
						// A context that failed its probability roll never emits over time.
						if (emitterElapsedTime < 0) continue;

						// A Duration of -1 lets the context emit for as long as it lives.
						// Otherwise its elapsed time must not pass Duration.
						if (emitterEnvironment.Duration == -1 ||
							emitterElapsedTime <= emitterEnvironment.Duration)
						{
							// The default window of 0 to 1 skips this test. Otherwise emission is
							// limited to a share of the context's LifeTime, and time spent outside
							// the window is not carried in EmitCount.
							if (emitterEnvironment.StartEmitTimePercent != 0 ||
								emitterEnvironment.EndEmitTimePercent != 1)
							{
								float minTimeToProcessing = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
								float maxTimeToProcessing = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

								if (emitterContext.ElapsedTime < minTimeToProcessing ||
									emitterContext.ElapsedTime > maxTimeToProcessing)
								{
									continue;
								}
							}

							// EmissionRate acts as seconds between particles. With rate 0.01,
							// carried 0.004 and frame 0.016, local 0.020 yields two particles: the
							// first with 0.010 left (delta 0.625, aged 0.010), the second with 0
							// left, at the current point.
							float local_deltaFrame = emitterContext.EmitCount + deltaFrame;

							while (local_deltaFrame >= emitterEmissionRate &&
								   layer.ParticlesCount < maxParticles)
							{
								local_deltaFrame -= emitterEmissionRate;

								InitParticle(random, layer, ref emitterContext, origin, transform,
									particles + layer.ParticlesCount, local_deltaFrame * deltaFactorInv);

								NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

								// The new particle is aged by its leftover time. If that passes a
								// keyframe, it moves on to its next keyframe as a live particle
								// does, and it is not counted only when NextKeyFrame ends it.
								bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, local_deltaFrame);
								while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
									kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
								if (kept)
								{
									// PrevPosition is taken before the step and Position after, so
									// the child context's last move covers the particle's time
									// since birth.
									ref EmitterContext newEmitterContext = ref layerBirth.AddEmitter();
									newEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

									StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext,
										particles + layer.ParticlesCount, local_deltaFrame);

									newEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
									newEmitterContext.Direction = particles[layer.ParticlesCount].Direction;

									newEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
									newEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
									newEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
									newEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
									newEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;

									newEmitterContext.EmitParticleCount =
										layerBirth.EmitterEnvironment.InitialParticleCount;
									// EmitCount is negative by the time not lived in this frame. A
									// next rate pass with the same frame time brings it to
									// local_deltaFrame, the particle's age.
									newEmitterContext.EmitCount = local_deltaFrame - deltaFrame;
									newEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
									newEmitterContext.ElapsedTime = random.NextFloat() <=
										layerBirth.EmitterEnvironment.EmitProbability
											? 0f
											: float.MinValue;

									layer.ParticlesCount++;

								}
							}

							// When the cap stopped the loop, whole intervals are dropped and only
							// the remainder kept: 0.035 with rate 0.01 becomes 0.005, so no
							// backlog is emitted later.
							if (local_deltaFrame >= emitterEmissionRate)
								local_deltaFrame %= emitterEmissionRate;

							emitterContext.EmitCount = local_deltaFrame;
						}
					}
				}
			}
		}


		/// <summary>
		/// KeyFrameIndex is the keyframe being approached, reached at StartTimePercent times
		/// LifeTime: 0.5 of a 2 s life is 1 s.
		/// </summary>
		protected bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime <
				keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}


		protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Advances one particle by timeInSeconds. Keyframe rates apply linearly, forces change
		/// Direction, and the new Direction then moves Position.
		/// </summary>
		protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;


            particle->Rotate += particle->DeltaRotate * timeInSeconds;


			particle->Frame += timeInSeconds * particle->FrameSpeed;



			Vector2D force = Vector2D.Zero;

			// Radial acceleration points along the offset from the emit point, and tangential is
			// that turned from (x, y) to (y, -x): offset (1, 0) gives tangential (0, -1). At a
			// zero offset both are skipped.
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				Vector2D.Normalize(in particle->Position, out Vector2D radialAccelVector);

				Vector2D tangentialAccelVector = new Vector2D(radialAccelVector.Y, -radialAccelVector.X);

				radialAccelVector.X *= particle->RadialAccel;
				radialAccelVector.Y *= particle->RadialAccel;
				tangentialAccelVector.X *= particle->TangentialAccel;
				tangentialAccelVector.Y *= particle->TangentialAccel;

				force.X = radialAccelVector.X + tangentialAccelVector.X;
				force.Y = radialAccelVector.Y + tangentialAccelVector.Y;
			}

			force.X += context->Gravity.X;
			force.Y += context->Gravity.Y;

			Vector2D magneticVector;

			// The magnetic pull grows with the distance from the unblended point to MagneticPoint.
			// Air resistance opposes the velocity in proportion to it.
			magneticVector.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			magneticVector.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

			Vector2D.Add(force, magneticVector, out force);

			Vector2D air;
			air.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			air.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

			Vector2D.Add(force, air, out force);

			particle->Direction.X += force.X * timeInSeconds;
			particle->Direction.Y += force.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// Wind moves Position directly and does not build up in Direction.
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			// The blend and the Bezier offset change only RenderPosition, which is rebuilt from
			// Position every step, so they do not add up over frames.
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// Both use the age fraction ElapsedTime / LifeTime, which restarts at 0 when a looping
			// particle's age is reset.
			float mixFactor = particle->ElapsedTime / particle->LifeTime *
				physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, mixFactor,
				out particle->RenderPosition);

			float alpha = particle->ElapsedTime / particle->LifeTime;


			Vector2D.CubicBezierInterpolation(
				in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1,
				in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, alpha,
				out Vector2D cubicBezier);

			Vector2D.Add(particle->RenderPosition, cubicBezier, out particle->RenderPosition);
		}

		/// <summary>
		/// Moves the particle to the following keyframe and sets per-second rates that reach that
		/// keyframe's values at its start time. It returns false only when the particle should end.
		/// </summary>
		protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle)
		{
			// At the last keyframe a non-looping particle, or one with no lifetime, dies; a
			// looping one restarts from keyframe 0 with its age reset.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (emitter.Loopback && keyframes.Length >= 2 && particle->LifeTime > 0)
				{
					particle->KeyFrameIndex = 0;
					particle->ElapsedTime = 0;
				}
				else
				{
					return false;
				}
			}


			ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
			// The flags come from the keyframe being left, so they decide which properties change
			// over the coming span.
			ParticlesFlags flags = currentKeyFrame.UpdateFlags;
			
			particle->KeyFrameIndex++;

			float deltaFactor;


			ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];


			// Rates divide by the time left until the next keyframe. With LifeTime 2, next start
			// 0.5 and age 0.25, the span is 0.75 s, and ColorR going from 0.2 to 0.8 gets 0.8 per
			// second.
			float deltaFactorInv =
				1 / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);



			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				deltaFactor = 1 - random.NextFloat() * 2;

				// The target colour is scaled by the mask stored at birth, as keyframe 0 was in
				// InitParticle.
				float next_color_r = nextKeyFrame.Color.R * particle->ColorMaskR;

				particle->DeltaColorR =
					(next_color_r + nextKeyFrame.ColorVariance.R * deltaFactor - particle->ColorR) *
					deltaFactorInv;
			}
			else
			{
				// An unflagged property holds its value over the span.
				particle->DeltaColorR = 0;
			}

			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				deltaFactor = 1 - random.NextFloat() * 2;

				float next_color_g = nextKeyFrame.Color.G * particle->ColorMaskG;

				particle->DeltaColorG =
					(next_color_g + nextKeyFrame.ColorVariance.G * deltaFactor - particle->ColorG) *
					deltaFactorInv;
			}
			else
			{
				particle->DeltaColorG = 0;
			}

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				deltaFactor = 1 - random.NextFloat() * 2;

				float next_color_b = nextKeyFrame.Color.B * particle->ColorMaskB;

				particle->DeltaColorB =
					(next_color_b + nextKeyFrame.ColorVariance.B * deltaFactor - particle->ColorB) *
					deltaFactorInv;
			}
			else
			{
				particle->DeltaColorB = 0;
			}

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				deltaFactor = 1 - random.NextFloat() * 2;

				float next_color_a = nextKeyFrame.Color.A * particle->ColorMaskA;

				particle->DeltaColorA =
					(next_color_a + nextKeyFrame.ColorVariance.A * deltaFactor - particle->ColorA) *
					deltaFactorInv;
			}
			else
			{
				particle->DeltaColorA = 0;
			}


			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				deltaFactor = 1 - random.NextFloat() * 2;

				particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * deltaFactor -
						particle->SizeX) *
					deltaFactorInv;
			}
			else
			{
				particle->DeltaSizeX = 0;
			}


			if ((flags & ParticlesFlags.Rotate) != 0)
			{
				deltaFactor = 1 - random.NextFloat() * 2;

				particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * deltaFactor - particle->Rotate) *
					deltaFactorInv;
			}
			else
			{
				particle->DeltaRotate = 0;
			}



			// This draw is taken whether or not Frame is flagged, so the number of draws is the
			// same either way.
			deltaFactor = 1 - random.NextFloat() * 2;

			if ((flags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * deltaFactor - particle->Frame) *
					deltaFactorInv;
			}
			else
			{
				// Without the Frame flag, the particle gets a new emitter-based frame speed
				// instead of one that lands on a target frame.
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * deltaFactor;
			}

			return true;

		}
	}
}
