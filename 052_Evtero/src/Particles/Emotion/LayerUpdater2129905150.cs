/*
 * Drives one particle layer: each Update call ages and moves the live particles, which are stored
 * as raw structs in the layer's byte buffer, then spawns new particles from the layer's emitter
 * contexts. A particle's life is split into keyframe segments. NextKeyFrame sets per-second rates
 * for color, size and frame so that those values reach the next keyframe's targets at its start
 * time. ProcessLifeTime reports whether the particle is still inside its segment, and StepParticle
 * applies the rates and the physics. A particle that runs out of keyframes is removed and leaves
 * an emitter context in the death layer carrying its position, velocity, color and size.
 * InitParticle must be followed by NextKeyFrame before a particle is stepped, because only that
 * call sets its rates.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Particles.Emotion;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	
	/// <summary>
	/// Auto-generated layer updater.
	/// </summary>
	public class LayerUpdater2129905150 : LayerUpdater
	{
		/// <summary>
		/// Tells the base class how many bytes each particle takes in ParticlesData; Update reads
		/// that buffer as an array of this struct, so the two must agree.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle15974472);

		/// <summary>
		/// Fills a fresh particle from the emitter settings and keyframe 0. Every randomized value
		/// uses 1 - 2r for a NextFloat result r, so r of 0.25 gives 0.5 and adds half the variance.
		/// The number and order of NextFloat calls fix the random sequence.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta)
		{
			ref Emitter emitter = ref layer.Emitter;

			float rand0;
			// Keeps the two raw position rolls so the color mask lookup below samples the pixel
			// that matches where the particle was placed.
			Vector2D emitterRand = default;
			
			{
				rand0 = 1.0f - random.NextFloat() * 2.0f;
				
				particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rand0;
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0f;
				
				{
					Vector2D deltaEmitPosition;
					// Places the particle along the emitter's path for this frame. A delta of 0
					// gives the current position and 1 the previous one. Update passes leftover
					// time over frame time, so 0.008 of a 0.016 frame puts the particle halfway
					// back.
					Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaEmitPosition);
					Vector2D.Multiply(in deltaEmitPosition, delta, out deltaEmitPosition);
					Vector2D.Add(in emitterContext.Position, in deltaEmitPosition, out particle->EmitPosition);
				}
				
				
				{
					Vector2D position;
					layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);
					
					// X.
					{
						emitterRand.X = random.NextFloat();
						position.X += (emitterRand.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
						position.X += emitter.EmitterPosition.X - origin.X;
					}
					
					// Y.
					{
						emitterRand.Y = random.NextFloat();
						position.Y += (emitterRand.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
						position.Y += emitter.EmitterPosition.Y - origin.Y;
					}
					
					// Only the 2x2 part of the transform is applied, so Position stays an offset
					// relative to EmitPosition, with no translation.
					particle->Position.X = transform.A * position.X + transform.B * position.Y;
					particle->Position.Y = transform.C * position.X + transform.D * position.Y;
				}
				
				particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
				particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
				
				rand0 = 1.0f - random.NextFloat() * 2.0f;
				
				{
					float sin;
					float cos;
					
					MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rand0), out cos, out sin);
					
					// Rotates the unit angle vector by the same 2x2 part, so the launch angle
					// follows the transform like the position does.
					particle->Direction.X = cos * transform.A + sin * transform.B;
					particle->Direction.Y = cos * transform.C + sin * transform.D;
				}
				
				rand0 = 1.0f - random.NextFloat() * 2.0f;
				
				{
					float speed = (emitter.Speed + emitter.SpeedVariance * rand0);
					
					// From here on Direction holds velocity, not a unit vector, and StepParticle
					// integrates it as such.
					particle->Direction.X *= speed;
					particle->Direction.Y *= speed;
				}
				
				rand0 = 1.0f - random.NextFloat() * 2.0f;
				particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rand0;
				
				rand0 = 1.0f - random.NextFloat() * 2.0f;
				particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rand0;
				
				{
					float speedInheritance = emitter.SpeedInheritance;
					
					// Adds a share of the emitter context's own velocity; a SpeedInheritance of 1
					// carries all of it.
					particle->Direction.X += emitterContext.Direction.X * speedInheritance;
					particle->Direction.Y += emitterContext.Direction.Y * speedInheritance;
				}
				
				{
					// Maps the 0..1 rolls onto pixel indices. A width of 64 and a roll of 0.5 give
					// (int)(0.5 * 63) = 31.
					int maskX = (int)(emitterRand.X * (emitter.ColorMaskImageSize.Width - 1));
					int maskY = (int)(emitterRand.Y * (emitter.ColorMaskImageSize.Height - 1));
				
					var pixels = (uint*)emitter.ColorMaskImage;
					pixels += maskX + maskY * emitter.ColorMaskImageSize.Width;
					
					Color color;
					color.Argb = *pixels;
					
					ColorF colorMask;
					colorMask.R = color.R * (1.0f / 255.0f);
					colorMask.G = color.G * (1.0f / 255.0f);
					colorMask.B = color.B * (1.0f / 255.0f);
					colorMask.A = color.A * (1.0f / 255.0f);
					
					rand0 = 1.0f - random.NextFloat() * 2.0f;
					particle->ColorR = layer.KeyFrames[0].Color.R;
					// The mask is stored on the particle so NextKeyFrame scales each later
					// keyframe target by the same factor.
					particle->ColorMaskR = colorMask.R;
					particle->ColorR *= colorMask.R;
					// Blends the masked keyframe color toward the context color. Keyframe 1.0,
					// mask 0.5, inheritance 0.25 and context 0.2 give 0.5 * 0.75 + 0.2 * 0.25 =
					// 0.425, before variance.
					particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
					particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rand0;
					
					rand0 = 1.0f - random.NextFloat() * 2.0f;
					particle->ColorG = layer.KeyFrames[0].Color.G;
					particle->ColorMaskG = colorMask.G;
					particle->ColorG *= colorMask.G;
					particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
					particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rand0;
					
					rand0 = 1.0f - random.NextFloat() * 2.0f;
					particle->ColorB = layer.KeyFrames[0].Color.B;
					particle->ColorMaskB = colorMask.B;
					particle->ColorB *= colorMask.B;
					particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
					particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rand0;
					
					rand0 = 1.0f - random.NextFloat() * 2.0f;
					particle->ColorA = layer.KeyFrames[0].Color.A;
					particle->ColorMaskA = colorMask.A;
					particle->ColorA *= colorMask.A;
					particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
					particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rand0;
				}
				
				rand0 = 1.0f - random.NextFloat() * 2.0f;
				particle->SizeX = layer.KeyFrames[0].Size.X;
				// Size blends toward the context size in the same way as color, but with no mask.
				particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
				particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rand0;
				
				rand0 = 1.0f - random.NextFloat() * 2.0f;
				particle->SizeY = layer.KeyFrames[0].Size.Y;
				particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
				particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * rand0;
				
				rand0 = 1.0f - random.NextFloat() * 2.0f;
				particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rand0;
				
				rand0 = 1.0f - random.NextFloat() * 2.0f;
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand0;
			}
		}
		
		
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// Scales frameTime by 1/1000 into the unit that lifetimes and rates use, so 16 becomes
			// 0.016.
			float delta = frameTime * 0.001f;
			float deltaInv = 1.0f / delta;
			
			layer.ElapsedTime += delta;

			// Pins the particle buffer; the particles pointer is valid only inside this block.
			fixed (byte *particleData = layer.ParticlesData)
			{
				var particles = (Particle15974472*)particleData;
				
				// Fetch the death layer, if any.
				var deathLayer = layer.DeathLayer;
				
				// Stack the environment transform.
				PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
				{
					physicsContext->ElapsedTime = layer.ElapsedTime;
					
					// Physics values are scaled once per Update into a stack context that every
					// StepParticle call in this frame shares.
					TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);
				}
				
				// Update existing particles.
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// Still inside the current segment, so the particle is integrated for the full
					// frame.
					if (ProcessLifeTime(particles + i, layer.KeyFrames, delta))
					{
						StepParticle(layer.PhysicsEnvironment, physicsContext, particles + i, delta);
					}
					else
					{
						// The segment has ended. Either the particle moves to the next keyframe
						// or, when NextKeyFrame returns false, it dies.
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
						{
							{
								ref var newDeathEmitter = ref deathLayer.AddEmitter();
								
								// PrevPosition equals Position, so particles emitted from this
								// context start at the death point with no path interpolation.
								newDeathEmitter.Position = particles[i].RenderPosition;
								newDeathEmitter.PrevPosition = newDeathEmitter.Position;
								newDeathEmitter.Direction = particles[i].Direction;
								
								newDeathEmitter.Color.R = particles[i].ColorR;
								newDeathEmitter.Color.G = particles[i].ColorG;
								newDeathEmitter.Color.B = particles[i].ColorB;
								newDeathEmitter.Color.A = particles[i].ColorA;
								
								newDeathEmitter.Size.X = particles[i].RenderSizeX;
								newDeathEmitter.Size.Y = particles[i].RenderSizeY;
								
								newDeathEmitter.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
								newDeathEmitter.EmitCount = 0.0f;
								
								newDeathEmitter.LifeTime = particles[i].LifeTime;
								
								// A failed roll parks ElapsedTime at float.MinValue. Adding a
								// frame delta does not change a float of that size, so the context
								// stays negative and the continuous-emission loop skips it.
								newDeathEmitter.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
							}
							
							layer.ParticlesCount--;
							// Swap-remove: the last particle fills the freed slot, so particle
							// order is not kept.
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// Cancels the delta that ProcessLifeTime adds again when the particle
							// is revisited, so it is tested against its new segment without aging
							// twice.
							particles[i].ElapsedTime -= delta;
						}
						
						// Revisits slot i, which now holds either the same particle with a new
						// segment or the particle moved in from the end. The loop repeats until
						// the particle is inside a segment or dies.
						i--;
					}
				}
				
				// Now spawn new ones.
				{
					// Prepare the emitter function for initial burst.
					layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
					
					// Initial burst.
					EmitterContext[] emitterContexts = layer.EmitterContexts;
				
					// A negative limit becomes a huge unsigned value and is then clamped to
					// Capacity.
					uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
					if (particleLimit > layer.Capacity)
					{
						particleLimit = layer.Capacity;
					}
					
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[i];
						while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
						{
							// Burst particles get delta 0, so they start at the context's current
							// position. Any count left over when the limit is reached stays in
							// EmitParticleCount for a later frame.
							InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0.0f);
							// The return value is ignored here, so a burst particle is counted
							// even if keyframe 0 is the last keyframe.
							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
							
							layer.ParticlesCount++;
							emitterContext.EmitParticleCount--;
						}
					}
					
					// Continuous emission.
					ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
					
					// Used as the time between particles: each spawn consumes emissionRate seconds
					// of accumulated time.
					float emissionRate = emitterEnvironment.EmissionRate;
					if (emissionRate > 0.0f)
					{
						for (int i = 0; i < layer.EmittersCount; i++)
						{
							ref EmitterContext emitterContext = ref emitterContexts[i];
							
							float elapseTime = (emitterContext.ElapsedTime += delta);
							// A context that failed its probability roll never emits over time.
							if (elapseTime < 0) continue;
							// A Duration of -1 means the context emits without a time limit.
							if (emitterEnvironment.Duration == -1.0f ||
								elapseTime <= emitterEnvironment.Duration)
							{
								// Test for emission interval.
								if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
								{
									// The emission window is a fraction of the context's LifeTime;
									// the check is skipped when the window is the full 0 to 1
									// range.
									float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
									float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
									
									if (emitterContext.ElapsedTime < startEmitTime ||
										emitterContext.ElapsedTime > endEmitTime)
									{
										continue;
									}
								}
								
								// Carries leftover time between frames. With a rate of 0.01, carry
								// 0.004 and delta 0.016, emission is 0.020: two particles spawn,
								// aged 0.010 and 0, and the carry becomes 0.
								float emission = emitterContext.EmitCount + delta;
								while (emission >= emissionRate && layer.ParticlesCount < particleLimit)
								{
									emission -= emissionRate;
									
									InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, emission * deltaInv);
									NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
									
									// The new particle is aged by the leftover time, so it has
									// already moved as if it had spawned that long ago. If that
									// time passes a keyframe, the particle moves on to its next
									// keyframe as a live particle does, and it is not counted only
									// when NextKeyFrame ends it.
									bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emission);
									while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
										kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
									// An unkept particle is not counted, so its slot is
									// overwritten by the next spawn.
									if (kept)
									{
										StepParticle(layer.PhysicsEnvironment, physicsContext, particles + layer.ParticlesCount, emission);
										
										layer.ParticlesCount++;
									}
								}
								
								// Only reached when the particle limit stopped the loop. Dropping
								// whole intervals prevents a backlog from bursting out once room
								// frees up.
								if (emission >= emissionRate)
								{
									emission %= emissionRate;
								}
								
								emitterContext.EmitCount = emission;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds time and tests it against the start of the keyframe at KeyFrameIndex, which after
		/// NextKeyFrame is the segment's end. ElapsedTime counts from the start of the cycle, so
		/// with LifeTime 2 and StartTimePercent 0.5 the segment ends at 1.0.
		/// </summary>
		protected unsafe bool ProcessLifeTime(
			Particle15974472 *particle,
			KeyFrame2[] keyFrames, 
			float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}
		
		protected unsafe void TransformPhysicsParameters(
			in PhysicsEnvironment environment,
			in Vector2D scale,
			PhysicsEnvironmentContext *context)
		{
			// Scales gravity and wind by the layer scale for this frame.
			Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
			Vector2D.Multiply(scale, environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Advances one particle by timeInSeconds. Color, size and frame move at the rates set by
		/// NextKeyFrame, then forces update velocity before the position moves.
		/// </summary>
		protected unsafe void StepParticle(
			in PhysicsEnvironment physicsEnvironment,
			PhysicsEnvironmentContext *context, 
			Particle15974472 *particle, 
			float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->SizeY += particle->DeltaSizeY * timeInSeconds;
			particle->RenderSizeY = particle->SizeY;

			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D trackPosition = Vector2D.Zero;

			// A zero offset has no direction to normalize, so radial and tangential forces are
			// skipped at the emit point.
			if (particle->Position.X != 0.0f ||
				particle->Position.Y != 0.0f)
			{
				Vector2D radialAccel;
				Vector2D tangentialAccel;
				
				// Apply radial acceleration.
				Vector2D.Normalize(particle->Position, out radialAccel);
				
				// Apply tangential acceleration.
				tangentialAccel = new Vector2D(radialAccel.Y, -radialAccel.X);
				
				radialAccel.X *= particle->RadialAccel;
				radialAccel.Y *= particle->RadialAccel;
				
				tangentialAccel.X *= particle->TangentialAccel;
				tangentialAccel.Y *= particle->TangentialAccel;
				
				trackPosition.X = radialAccel.X + tangentialAccel.X;
				trackPosition.Y = radialAccel.Y + tangentialAccel.Y;
			}

			// Apply gravity.
			trackPosition.X += context->Gravity.X;
			trackPosition.Y += context->Gravity.Y;
			
			// Apply monopole field.
			Vector2D positionDelta;
			// The pull grows with the distance between MagneticPoint and the particle's absolute
			// position, EmitPosition plus offset.
			positionDelta.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			positionDelta.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(trackPosition, positionDelta, out trackPosition);
			
			// Apply air resistance.
			Vector2D airResistance;
			airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
			
			Vector2D.Add(trackPosition, airResistance, out trackPosition);
			
			// Velocity is updated before position, so the position step below already uses the new
			// velocity.
			particle->Direction.X += trackPosition.X * timeInSeconds;
			particle->Direction.Y += trackPosition.Y * timeInSeconds;
			
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			
			// Apply wind.
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;
			
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			
			// Apply blending.
			float blendTime = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendTime, out particle->RenderPosition);
			
			// Apply cubic Bézier path.
			float trackTime = particle->ElapsedTime / particle->LifeTime;
			Vector2D cubicBezierTrack;
			
			Vector2D.CubicBezierInterpolation(
				physicsEnvironment.StartPoint,
				physicsEnvironment.CPoint1,
				physicsEnvironment.CPoint2,
				physicsEnvironment.EndPoint,
				trackTime,
				out cubicBezierTrack);
				
			Vector2D.Add(
				particle->RenderPosition,
				cubicBezierTrack,
				out particle->RenderPosition);
		}
		
		
		/// <summary>
		/// Moves the particle to its next segment and sets rates that carry each flagged channel
		/// from its current value to the next keyframe's target over the time left. Returns false
		/// when there is no next segment.
		/// </summary>
		protected unsafe bool NextKeyFrame(
		    XorshiftRandom random, 
			in Emitter emitter,
			KeyFrame2[] keyframes,
			Particle15974472 *particle)
		{
			// At the last keyframe, loopback restarts the sequence at keyframe 0 with age 0;
			// otherwise there is no next segment. A particle with no lifetime ends even with
			// Loopback.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				// With fewer than two keyframes, a loop would have no second keyframe to aim at.
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
				{
					return false;
				}
				
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0f;
			}
			
			ref var keyFrame = ref keyframes[particle->KeyFrameIndex];
			
			// The flags of the keyframe being left decide which channels animate toward the next
			// one; unflagged channels get a rate of 0 and hold their value.
			var frameOperation = keyFrame.UpdateFlags;
			particle->KeyFrameIndex++;
			
			// Hot calculation.
			float lifeTimeInv; // lifeTimeInverse
			float rand0; // random number0
			
			// Next.
			ref var nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
			
			// The time left until the next keyframe starts. Current 0.2, target 0.8 and 0.5 s left
			// give a rate of 1.2 per second.
			lifeTimeInv = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			
			// Color Red.
			if ((frameOperation & ParticlesFlags.ColorR) != 0)
			{
				rand0 = 1.0f - random.NextFloat() * 2.0f;
				float nextColor = nextKeyFrame.Color.R * particle->ColorMaskR;
				particle->DeltaColorR = (nextColor + nextKeyFrame.ColorVariance.R * rand0 - particle->ColorR) * lifeTimeInv;
			}
			else
			{
				particle->DeltaColorR = 0.0f;
			}
			
			// Color Green.
			if ((frameOperation & ParticlesFlags.ColorG) != 0)
			{
				rand0 = 1.0f - random.NextFloat() * 2.0f;
				float nextColor = nextKeyFrame.Color.G * particle->ColorMaskG;
				particle->DeltaColorG = (nextColor + nextKeyFrame.ColorVariance.G * rand0 - particle->ColorG) * lifeTimeInv;
			}
			else
			{
				particle->DeltaColorG = 0.0f;
			}
			
			// Color Blue.
			if ((frameOperation & ParticlesFlags.ColorB) != 0)
			{
				rand0 = 1.0f - random.NextFloat() * 2.0f;
				float nextColor = nextKeyFrame.Color.B * particle->ColorMaskB;
				particle->DeltaColorB = (nextColor + nextKeyFrame.ColorVariance.B * rand0 - particle->ColorB) * lifeTimeInv;
			}
			else
			{
				particle->DeltaColorB = 0.0f;
			}
			
			// Color Alpha.
			if ((frameOperation & ParticlesFlags.ColorA) != 0)
			{
				rand0 = 1.0f - random.NextFloat() * 2.0f;
				float nextColor = nextKeyFrame.Color.A * particle->ColorMaskA;
				particle->DeltaColorA = (nextColor + nextKeyFrame.ColorVariance.A * rand0 - particle->ColorA) * lifeTimeInv;
			}
			else
			{
				particle->DeltaColorA = 0.0f;
			}
			
			// Size X.
			if ((frameOperation & ParticlesFlags.SizeX) != 0)
			{
				rand0 = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * rand0 - particle->SizeX) * lifeTimeInv;
			}
			else
			{
				particle->DeltaSizeX = 0.0f;
			}
			
			// Size Y.
			if ((frameOperation & ParticlesFlags.SizeY) != 0)
			{
				rand0 = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * rand0 - particle->SizeY) * lifeTimeInv;
			}
			else
			{
				particle->DeltaSizeY = 0.0f;
			}
			
			// Frame.
			rand0 = 1.0f - random.NextFloat() * 2.0f;
			if ((frameOperation & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * rand0 - particle->Frame) * lifeTimeInv;
			}
			else
			{
				// Without the flag, frame speed is rolled again from the emitter instead of aiming
				// at a keyframe frame.
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand0;
			}
			
			return true;
		}
	}
}
