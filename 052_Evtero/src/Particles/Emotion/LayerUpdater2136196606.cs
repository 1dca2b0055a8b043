/*
 * Runs one particle layer each frame over particle records packed in the layer's byte buffer.
 * Update first ages live particles and moves them across keyframe boundaries, stepping their
 * physics or removing them. A removed particle leaves an emitter context in the death layer at its
 * last render position. New particles then come from each emitter context, first as a fixed burst
 * count and then at a steady rate. InitParticle sets the starting values, NextKeyFrame sets
 * per-second rates toward the next keyframe, ProcessLifeTime checks the keyframe boundary, and
 * StepParticle applies those rates, the forces and the render-only offsets.
 */
using System;
using System.Runtime.CompilerServices;

using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater2136196606 : LayerUpdater
	{
		/// <summary>
		/// Byte size of one particle record; Update reads ParticlesData as an array of records of
		/// this size.
		/// </summary>
		public override unsafe int ParticleSize
		{
			get
			{
				return sizeof(Particle5488712);
			}
		}

		/// <summary>
		/// Fills a fresh particle from the emitter settings and keyframe 0; delta in 0..1 picks
		/// where the emit point lies between the context's current position (0) and its previous
		/// position (1).
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
		{
			float value;
			Vector2D temp, emitPosition;

			ref Emitter emitter = ref layer.Emitter;

			//LifeTime
			value = 1.0f - random.NextFloat() * 2;
			// Each draw of value is 1 - 2r, so r = 0.25 gives 0.5 and every property is its base
			// value plus or minus its variance.
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * value;

			//KeyFrameIndex
			particle->KeyFrameIndex = 0;

			//ElapsedTime
			particle->ElapsedTime = 0;

			//EmitPosition
			temp.X = emitterContext.PrevPosition.X - emitterContext.Position.X;
			temp.Y = emitterContext.PrevPosition.Y - emitterContext.Position.Y;
			temp.X *= delta;
			temp.Y *= delta;
			// EmitPosition = Position + (PrevPosition - Position) * delta; with Position.X 10,
			// PrevPosition.X 0 and delta 0.25 this gives 7.5.
			particle->EmitPosition.X = emitterContext.Position.X + temp.X;
			particle->EmitPosition.Y = emitterContext.Position.Y + temp.Y;

			//Position
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out emitPosition);

			// The local offset is the emitter function's point plus a symmetric jitter, shifted by
			// the emitter position relative to origin.
			temp.X = random.NextFloat();
			emitPosition.X += (temp.X * 2 - 1) * emitter.PositionVariance.X;
			emitPosition.X += emitter.EmitterPosition.X - origin.X;

			temp.Y = random.NextFloat();
			emitPosition.Y += (temp.Y * 2 - 1) * emitter.PositionVariance.Y;
			emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

			// Only the 2x2 part of transform is applied, so Position stays an offset from
			// EmitPosition; RenderPosition is their sum.
			particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
			particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

			//RenderPosition
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			//Direction
			value = 1.0f - random.NextFloat() * 2;
			// The angle is in degrees. The unit direction is turned by the same matrix, then
			// scaled by the rolled speed below.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * value), out float posX, out float posY);
			particle->Direction.X = transform.A * posX + transform.B * posY;
			particle->Direction.Y = transform.C * posX + transform.D * posY;

			//Speed
			value = 1.0f - random.NextFloat() * 2;
			float speed = emitter.Speed + emitter.SpeedVariance * value;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			//RadialAccel
			value = 1.0f - random.NextFloat() * 2;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * value;

			//TangentialAccel
			value = 1.0f - random.NextFloat() * 2;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * value;

			//SpeedInheritance
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			// The inherited emitter velocity is added after speed scaling, so only
			// SpeedInheritance scales it.
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			//Color
			value = 1.0f - random.NextFloat() * 2;
			particle->ColorR = layer.KeyFrames[0].Color.R;
			// Inheritance blends keyframe and context values: keyframe R 1, context R 0 and
			// inheritance 0.25 give 0.75 before variance is added.
			particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * value;

			value = 1.0f - random.NextFloat() * 2;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * value;

			value = 1.0f - random.NextFloat() * 2;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * value;

			value = 1.0f - random.NextFloat() * 2;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * value;

			//SizeX
			value = 1.0f - random.NextFloat() * 2;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * value;
			// RenderSizeX starts equal to SizeX; StepParticle rebuilds it from SizeX each step
			// before adding turbulence.
			particle->RenderSizeX = particle->SizeX;

			//Frame
			value = 1.0f - random.NextFloat() * 2;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * value;

			//FrameSpeed
			value = 1.0f - random.NextFloat() * 2;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * value;
		}

		/// <summary>
		/// frameTime is in milliseconds. Particles are aged and moved first, then new ones are
		/// emitted into the free slots after ParticlesCount, within the particle limit.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			float timeInSeconds = frameTime * 0.001f;
			// Used to turn leftover emission time into a fraction of this frame for InitParticle's
			// delta.
			float timeReciprocal = 1.0f / timeInSeconds;
			layer.ElapsedTime += timeInSeconds;

			fixed (byte* particlesPointer = layer.ParticlesData)
			{
				Particle5488712* particles = (Particle5488712*)particlesPointer;
				Layer deathLayer = layer.DeathLayer;

				// One context per call holds the layer time and the gravity and wind already
				// multiplied by scale; every StepParticle in this frame reads it.
				PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
				physicsContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

				// On a keyframe boundary the same slot is visited again (i--), so a particle can
				// cross several keyframes in one frame.
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					//UPDATE LIFETIME
					if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
					{
						//UPDATE PHYSICS
						StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[i], timeInSeconds);
					}
					else
					{
						//NEXT KEYFRAME
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
						{
							// A particle with no keyframe left becomes an emitter context in the
							// death layer, inheriting its render position, velocity, color, size
							// and lifetime.
							ref EmitterContext emitter = ref deathLayer.AddEmitter();
							emitter.Position = particles[i].RenderPosition;
							emitter.PrevPosition = emitter.Position;
							emitter.Direction = particles[i].Direction;
							emitter.Color.R = particles[i].ColorR;
							emitter.Color.G = particles[i].ColorG;
							emitter.Color.B = particles[i].ColorB;
							emitter.Color.A = particles[i].ColorA;
							emitter.Size.X = particles[i].RenderSizeX;
							emitter.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
							emitter.EmitCount = 0;
							emitter.LifeTime = particles[i].LifeTime;
							// float.MinValue is so far below zero that adding frame time never
							// brings it back to zero, so a failed roll turns off rate emission for
							// that context.
							emitter.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;
							// Removal swaps the last particle into slot i. The i-- below makes the
							// loop process that moved particle, which had not been visited yet.
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// Taking back this frame's time cancels the second add when the slot
							// is visited again, so the time is counted once against the new
							// boundary.
							particles[i].ElapsedTime -= timeInSeconds;
						}

						//PROCESS THIS SLOT AGAIN
						i--;
					}
				}

				//EMIT
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				EmitterContext[] emitters = layer.EmitterContexts;

				// A negative limit becomes a very large uint, e.g. -1 becomes 4294967295, and the
				// clamp then caps it at Capacity.
				uint particleLimit = unchecked((uint)layer.EmitterEnvironment.ParticleLimit);
				if (particleLimit > layer.Capacity)
				{
					particleLimit = layer.Capacity;
				}

				//Emit from KeyFramesEmitter
				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref EmitterContext emitterContext = ref emitters[i];
					// Bursts emit at the context's current position (delta 0). A count left over
					// when the limit is hit stays in EmitParticleCount for the next frame.
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0);
						NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}

				//Emit from EmitterEnvironment
				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				// EmissionRate is used as a period: one particle is emitted for each EmissionRate
				// seconds built up in EmitCount.
				float emitPeriod = emitterEnvironment.EmissionRate;
				if (emitPeriod > 0)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext emitterContext = ref emitters[i];
						emitterContext.ElapsedTime += timeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (emitterContext.ElapsedTime < 0)
						{
							continue;
						}
						// Duration -1 means emit with no end.
						if (emitterEnvironment.Duration != -1 && emitterContext.ElapsedTime > emitterEnvironment.Duration)
						{
							continue;
						}

						// The window is a fraction of the context's lifetime; the defaults 0 and 1
						// skip the check.
						if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
						{
							float start = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
							float end = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
							if (emitterContext.ElapsedTime < start || emitterContext.ElapsedTime > end)
							{
								continue;
							}
						}

						// Contexts skipped above keep their old EmitCount, so time outside the
						// window does not build up.
						float emitCount = emitterContext.EmitCount + timeInSeconds;

						while (emitCount >= emitPeriod && layer.ParticlesCount < particleLimit)
						{
							emitCount -= emitPeriod;
							// emitCount is now the time since this particle's moment of emission
							// within the frame, so it starts nearer PrevPosition and is aged and
							// stepped by that same time.
							InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * timeReciprocal);
							NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

							//UPDATE LIFETIME
							bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
							// A particle whose leftover time already passed its keyframe moves
							// through later keyframes with no extra time; if none remain, it is
							// not counted and its slot is reused.
							while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
								kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
							if (kept)
							{
								//UPDATE PHYSICS
								StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCount);
								layer.ParticlesCount++;
							}
						}

						// Only true when the limit stopped the loop. The modulo drops the backlog,
						// e.g. period 0.1 and 0.35 leave 0.05.
						if (emitCount >= emitPeriod)
						{
							emitCount %= emitPeriod;
						}

						emitterContext.EmitCount = emitCount;
					}
				}
			}
		}

		/// <summary>
		/// ElapsedTime is measured from the particle's start, reset only on loopback. Returns true
		/// while it is before the start of the keyframe at KeyFrameIndex.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Gravity and wind are combined with scale once per frame, not once per particle.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
			Vector2D.Multiply(scale, environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Applies the rates from NextKeyFrame linearly over timeInSeconds, then forces to velocity
		/// and velocity to Position. Blend, Bezier and turbulence change only RenderPosition.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5488712* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;

			// Resetting RenderSizeX from SizeX keeps turbulence size offsets from adding up across
			// steps.
			particle->RenderSizeX = particle->SizeX;
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D accelaration = Vector2D.Zero;
			// Radial and tangential terms use the direction of Position, the offset from the emit
			// point, and are skipped at zero offset, where no direction exists.
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				Vector2D normal;
				Vector2D.Normalize(in particle->Position, out normal);
				// (normal.Y, -normal.X) is normal turned a quarter turn, so tangential
				// acceleration pushes around the emit point.
				Vector2D tangent = new Vector2D(normal.Y, -normal.X);
				normal.X *= particle->RadialAccel;
				normal.Y *= particle->RadialAccel;
				tangent.X *= particle->TangentialAccel;
				tangent.Y *= particle->TangentialAccel;
				accelaration.X = normal.X + tangent.X;
				accelaration.Y = normal.Y + tangent.Y;
			}

			accelaration.X += context->Gravity.X;
			accelaration.Y += context->Gravity.Y;

			Vector2D _, temp;

			// The magnetic pull grows with the distance from the particle's full position
			// (EmitPosition + Position) to MagneticPoint.
			_.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			_.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

			Vector2D.Add(in accelaration, in _, out accelaration);
			// Air resistance is drag against the current velocity, proportional to its size.
			temp.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			temp.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

			Vector2D.Add(in accelaration, in temp, out accelaration);

			//Update Direction
			particle->Direction.X += accelaration.X * timeInSeconds;
			particle->Direction.Y += accelaration.Y * timeInSeconds;

			//Compute Position
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			// Wind moves the position directly and never enters the velocity.
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;
			// RenderPosition is rebuilt here each step, so the offsets below never feed back into
			// the physics.
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// The blend weight grows with the fraction of lifetime used, times
			// BlendAlphaMultiplier.
			float weightBlend = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, weightBlend, out particle->RenderPosition);

			float percent = particle->ElapsedTime / particle->LifeTime;
			// A Bezier point picked by the fraction of lifetime used is added as an offset path.
			Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, percent, out temp);
			Vector2D.Add(particle->RenderPosition, temp, out particle->RenderPosition);

			//TURBULENCE
			{
				// The turbulence map is sampled at the render position shifted by
				// TurbulenceEvolution over layer time, truncated to whole pixels and made
				// positive.
				int x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
				int y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
				x = x < 0 ? -x : x;
				y = y < 0 ? -y : y;

				int xIteration = x / physicsEnvironment.TurbulenceMapImageSize.Width;
				int yIteration = y / physicsEnvironment.TurbulenceMapImageSize.Height;
				int xImage = x - xIteration * physicsEnvironment.TurbulenceMapImageSize.Width;
				int yImage = y - yIteration * physicsEnvironment.TurbulenceMapImageSize.Height;
				// Odd tiles are mirrored so the map tiles with no seams: width 64 and x 70 give
				// tile 1, local 6, mirrored to 63 - 6 = 57.
				xImage += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (xImage << 1)) * (xIteration & 1);
				yImage += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (yImage << 1)) * (yIteration & 1);

				// Turbulence fades in linearly over TurbulenceFadeInTime seconds of particle age,
				// then stays at full weight.
				float weightTurbulence = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
				if (weightTurbulence > 1)
				{
					weightTurbulence = 1;
				}

				byte* turbulenceImageData = (byte*)physicsEnvironment.TurbulenceMapImage.ToPointer();
				Vector2D turb;
				// X is read at (x, y) and Y at the same column in the vertically flipped row, one
				// byte per pixel with a row stride of Width.
				turb.X = turbulenceImageData[xImage + yImage * physicsEnvironment.TurbulenceMapImageSize.Width];
				turb.Y = turbulenceImageData[xImage + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - yImage) * physicsEnvironment.TurbulenceMapImageSize.Width];

				// Bytes 0..255 map to -1..1: 0 gives -1 and 255 gives 1.
				Vector2D.Multiply(turb, 1.0f / 255 * 2, out turb);
				Vector2D.Subtract(turb, 1, out turb);

				Vector2D result;
				Vector2D.Multiply(turb, physicsEnvironment.TurbulenceAffectPosition * weightTurbulence, out result);
				Vector2D.Add(particle->RenderPosition, result, out particle->RenderPosition);

				float turbAffectSize = physicsEnvironment.TurbulenceAffectSize * weightTurbulence;
				// Size turbulence uses only the X sample and never pushes the render size below
				// zero.
				particle->RenderSizeX += turb.X * turbAffectSize;
				if (particle->RenderSizeX < 0)
				{
					particle->RenderSizeX = 0;
				}
			}
		}

		/// <summary>
		/// Moves the particle to its next keyframe and sets per-second rates that reach that
		/// keyframe's values at its start time. Returns false when the particle has no keyframe
		/// left.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle)
		{
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				// Past the last keyframe, looping needs Loopback, at least two keyframes and a
				// positive lifetime; otherwise the particle ends.
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
				{
					return false;
				}

				// Looping restarts the particle's time at 0, so any time past the last boundary is
				// lost.
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}

			ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];

			// Flags on the keyframe being left decide which properties change over the coming
			// segment; any other property gets a zero rate.
			ParticlesFlags updateFlags = currentKeyFrame.UpdateFlags;
			particle->KeyFrameIndex++;

			float valueReciprocal;
			float value;
			float tempValue;
			float R, G, B, A;

			ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
			// The reciprocal of the time left until the next keyframe's start, so each rate is
			// (target - current) / time left.
			valueReciprocal = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			//R
			if ((updateFlags & ParticlesFlags.ColorR) != 0)
			{
				value = 1.0f - random.NextFloat() * 2;
				tempValue = nextKeyFrame.Color.R;
				// With ColorR 1, target 0 and 0.5 s left, DeltaColorR becomes -2 per second.
				R = tempValue + nextKeyFrame.ColorVariance.R * value - particle->ColorR;
				particle->DeltaColorR = R * valueReciprocal;
			}
			else
			{
				particle->DeltaColorR = 0;
			}

			//G
			if ((updateFlags & ParticlesFlags.ColorG) != 0)
			{
				value = 1.0f - random.NextFloat() * 2;
				tempValue = nextKeyFrame.Color.G;
				G = tempValue + nextKeyFrame.ColorVariance.G * value - particle->ColorG;
				particle->DeltaColorG = G * valueReciprocal;
			}
			else
			{
				particle->DeltaColorG = 0;
			}

			//B
			if ((updateFlags & ParticlesFlags.ColorB) != 0)
			{
				value = 1.0f - random.NextFloat() * 2;
				tempValue = nextKeyFrame.Color.B;
				B = tempValue + nextKeyFrame.ColorVariance.B * value - particle->ColorB;
				particle->DeltaColorB = B * valueReciprocal;
			}
			else
			{
				particle->DeltaColorB = 0;
			}

			//A
			if ((updateFlags & ParticlesFlags.ColorA) != 0)
			{
				value = 1.0f - random.NextFloat() * 2;
				tempValue = nextKeyFrame.Color.A;
				A = tempValue + nextKeyFrame.ColorVariance.A * value - particle->ColorA;
				particle->DeltaColorA = A * valueReciprocal;
			}
			else
			{
				particle->DeltaColorA = 0;
			}

			//SizeX
			if ((updateFlags & ParticlesFlags.SizeX) != 0)
			{
				value = 1.0f - random.NextFloat() * 2;
				particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * value - particle->SizeX) * valueReciprocal;
			}
			else
			{
				particle->DeltaSizeX = 0;
			}

			//FrameSpeed
			value = 1.0f - random.NextFloat() * 2;
			// One random value is drawn here whether or not Frame is set. With it set, FrameSpeed
			// is chosen to reach the target frame; otherwise the emitter's frame speed is rolled
			// again.
			if ((updateFlags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * value - particle->Frame) * valueReciprocal;
			}
			else
			{
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * value;
			}

			return true;
		}
	}
}
