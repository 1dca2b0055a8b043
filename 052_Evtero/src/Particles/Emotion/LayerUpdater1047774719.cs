using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion{
	/// <summary>
	/// Runs one particle layer per frame. It ages and moves each particle through its keyframes,
	/// and turns particles that end into emitters in the death layer. It also emits new particles
	/// from the layer's emitter contexts, and each particle that is kept gets a matching emitter
	/// context in the birth layer.
	/// </summary>
	public class LayerUpdater1047774719 : LayerUpdater{
		/// <summary>
		/// The byte size of one particle record, which is the stride used when Update reads the
		/// layer's byte buffer as an array of particles.
		/// </summary>
		public override unsafe int ParticleSize{
			get{
				return sizeof(Particle7585864);
			}
		}
		/// <summary>
		/// Builds a new particle from the emitter settings, keyframe 0 and the emitter context, so
		/// the layer needs at least one keyframe. The delta argument picks where along the
		/// context's last move the particle starts: 0 means the current position.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7585864* particle, float delta){
			Emitter emitter = layer.Emitter;
			// Maps a random value r to 1 - 2r, so r = 0.25 gives 0.5, and LifeTime 2 with variance
			// 0.5 becomes 2.25.
			float multiplier = (1F - (random.NextFloat() * 2F));
			particle->LifeTime = (emitter.LifeTime + (emitter.LifeTimeVariance * multiplier));
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0F;
			Vector2D subtract;
			// EmitPosition = Position + (PrevPosition - Position) * delta. With Position (10,0),
			// PrevPosition (0,0) and delta 0.25, this gives (7.5,0).
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out subtract);
			Vector2D.Multiply(in subtract, delta, out subtract);
			Vector2D.Add(in emitterContext.Position, in subtract, out particle->EmitPosition);
			Vector2D emitterFunction;
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out emitterFunction);
			// The X random value is drawn before the Y one, so reordering these draws changes the
			// values each axis gets for the same seed.
			Vector2D randomVector = new Vector2D(random.NextFloat(), 0F);
			emitterFunction.X += ((randomVector.X * 2F) - 1F) * emitter.PositionVariance.X;
			emitterFunction.X += emitter.EmitterPosition.X - origin.X;
			randomVector.Y = random.NextFloat();
			emitterFunction.Y += ((randomVector.Y * 2F) - 1F) * emitter.PositionVariance.Y;
			emitterFunction.Y += emitter.EmitterPosition.Y - origin.Y;
			// Only the 2x2 part of the transform is applied, so Position stays an offset from
			// EmitPosition, and RenderPosition is their sum.
			particle->Position.X = (transform.A * emitterFunction.X) + (transform.B * emitterFunction.Y);
			particle->Position.Y = (transform.C * emitterFunction.X) + (transform.D * emitterFunction.Y);
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			multiplier = (1F - (random.NextFloat() * 2F));
			float cos;
			float sin;
			// The angle plus its variance goes through ToRadians, and the resulting unit vector is
			// then rotated by the same transform as the position.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + (emitter.AngleVariance * multiplier)), out cos, out sin);
			particle->Direction.X = (transform.A * cos) + (transform.B * sin);
			particle->Direction.Y = (transform.C * cos) + (transform.D * sin);
			multiplier = (1F - (random.NextFloat() * 2F));
			// Scales the transformed unit direction into a velocity.
			var speed = (emitter.Speed + (emitter.SpeedVariance * multiplier));
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;
			multiplier = (1F - (random.NextFloat() * 2F));
			particle->RadialAccel = (emitter.RadialAccel + (emitter.RadialAccelVariance * multiplier));
			multiplier = (1F - (random.NextFloat() * 2F));
			particle->TangentialAccel = (emitter.TangentialAccel + (emitter.TangentialAccelVariance * multiplier));
			// The inherited velocity is added after the transform and the speed are applied, so it
			// is neither rotated nor rescaled. For example, SpeedInheritance 0.5 with a context
			// direction of (4,0) adds (2,0).
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
			// Each channel blends keyframe 0 with the context by the inheritance factor, then adds
			// variance. For example, keyframe R 1.0, context R 0.0 and ColorInheritance 0.25 give
			// 0.75, before the variance times the multiplier is added.
			multiplier = (1F - (random.NextFloat() * 2F));
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorR = ((particle->ColorR * (1F - emitter.ColorInheritance)) + (emitterContext.Color.R * emitter.ColorInheritance));
			particle->ColorR += (layer.KeyFrames[0].ColorVariance.R * multiplier);
			multiplier = (1F - (random.NextFloat() * 2F));
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = ((particle->ColorG * (1F - emitter.ColorInheritance)) + (emitterContext.Color.G * emitter.ColorInheritance));
			particle->ColorG += (layer.KeyFrames[0].ColorVariance.G * multiplier);
			multiplier = (1F - (random.NextFloat() * 2F));
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = ((particle->ColorB * (1F - emitter.ColorInheritance)) + (emitterContext.Color.B * emitter.ColorInheritance));
			particle->ColorB += (layer.KeyFrames[0].ColorVariance.B * multiplier);
			multiplier = (1F - (random.NextFloat() * 2F));
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = ((particle->ColorA * (1F - emitter.ColorInheritance)) + (emitterContext.Color.A * emitter.ColorInheritance));
			particle->ColorA += (layer.KeyFrames[0].ColorVariance.A * multiplier);
			multiplier = (1F - (random.NextFloat() * 2F));
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = ((particle->SizeX * (1F - emitter.SizeInheritance)) + (emitterContext.Size.X * emitter.SizeInheritance));
			particle->SizeX += (layer.KeyFrames[0].SizeVariance.X * multiplier);
			// The render size starts equal to the simulated size, and StepParticle keeps the two
			// in step.
			particle->RenderSizeX = particle->SizeX;
			multiplier = (1F - (random.NextFloat() * 2F));
			particle->SizeY = layer.KeyFrames[0].Size.Y;
			particle->SizeY = ((particle->SizeY * (1F - emitter.SizeInheritance)) + (emitterContext.Size.Y * emitter.SizeInheritance));
			particle->SizeY += (layer.KeyFrames[0].SizeVariance.Y * multiplier);
			particle->RenderSizeY = particle->SizeY;
			multiplier = (1F - (random.NextFloat() * 2F));
			particle->Frame = layer.KeyFrames[0].Frame + (layer.KeyFrames[0].FrameVariance * multiplier);
			multiplier = (1F - (random.NextFloat() * 2F));
			// NextKeyFrame, which runs right after this in Update, replaces FrameSpeed when it
			// advances. With a single keyframe it returns before that, so this value stays.
			particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * multiplier);
		}
		/// <summary>
		/// Runs three stages in order: it advances the existing particles, then it emits bursts,
		/// then it emits over time. Particles emitted in this call are not aged by the first stage.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime){
			// Turns milliseconds into seconds, so a frameTime of 16 becomes 0.016.
			float frameTimeDesired = frameTime * 0.001F;
			// Used to turn the leftover time of an emission into a fraction of the frame. For
			// example, 0.012 s left out of a 0.016 s frame gives 0.75.
			float frameTimeDesiredInverted = 1F / frameTimeDesired;
			layer.ElapsedTime += frameTimeDesired;
			// Pins the byte buffer so it can be read through a particle pointer for the whole
			// update.
			fixed(byte* particlesData = layer.ParticlesData){
				Particle7585864* particles = (Particle7585864*)particlesData;
				Layer birthLayer = layer.BirthLayer;
				Layer deathLayer = layer.DeathLayer;
				// Gravity and Wind in this context are scaled once per call and shared by every
				// StepParticle call below.
				PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
				physicsContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);
				for(int i = 0; i < layer.ParticlesCount; i++){
					// True while the particle is still before the start of its next keyframe, so
					// it only needs a physics step.
					if(ProcessLifeTime(&particles[i], layer.KeyFrames, frameTimeDesired)){
						StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[i], frameTimeDesired);
					} else{
						// A false result means the particle has run out of keyframes and must be
						// removed.
						if(!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i])){
							// The context at birthLayer.EmitterContexts[i] belongs to particle i,
							// so this removal and the swap below must keep both lists in the same
							// order.
							birthLayer.RemoveEmitter(i);
							ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
							// The new death-layer emitter starts where the particle was shown and
							// takes on its velocity, color, size and lifetime.
							emitterContext.Position = particles[i].RenderPosition;
							emitterContext.PrevPosition = emitterContext.Position;
							emitterContext.Direction = particles[i].Direction;
							emitterContext.Color.R = particles[i].ColorR;
							emitterContext.Color.G = particles[i].ColorG;
							emitterContext.Color.B = particles[i].ColorB;
							emitterContext.Color.A = particles[i].ColorA;
							emitterContext.Size.X = particles[i].RenderSizeX;
							emitterContext.Size.Y = particles[i].RenderSizeY;
							// Sets the burst size that the death layer emits in its own burst
							// stage.
							emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
							emitterContext.EmitCount = 0F;
							emitterContext.LifeTime = particles[i].LifeTime;
							// When the roll fails, the context gets float.MinValue, which keeps
							// its elapsed time negative, so the emission-over-time stage skips it.
							// For example, EmitProbability 0.3 with a roll of 0.5 fails.
							emitterContext.ElapsedTime = (random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0F : float.MinValue);
							layer.ParticlesCount--;
							// Removes the particle by moving the last one into slot i. When i is
							// the last slot, the particle is copied onto itself.
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// Takes back the time ProcessLifeTime just added, because the i--
							// below processes the same particle again, and the full frame is then
							// applied against its new keyframe.
							particles[i].ElapsedTime -= frameTimeDesired;
						}
						// Revisits slot i, which now holds either the advanced particle or the one
						// moved in from the end.
						i--;
						continue;
					}
					// Makes the birth-layer context follow its particle. The old position becomes
					// PrevPosition, which InitParticle uses to spread emissions along the move.
					ref EmitterContext currentEmitterContext = ref birthLayer.EmitterContexts[i];
					currentEmitterContext.PrevPosition = currentEmitterContext.Position;
					currentEmitterContext.Position = particles[i].RenderPosition;
					currentEmitterContext.Direction = particles[i].Direction;
					currentEmitterContext.Color.R = particles[i].ColorR;
					currentEmitterContext.Color.G = particles[i].ColorG;
					currentEmitterContext.Color.B = particles[i].ColorB;
					currentEmitterContext.Color.A = particles[i].ColorA;
					currentEmitterContext.Size.X = particles[i].RenderSizeX;
					currentEmitterContext.Size.Y = particles[i].RenderSizeY;
				}
				// Must run before the Emit calls in InitParticle below.
				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// Both emission loops stop at this limit, and it is capped at the layer's
				// Capacity.
				uint particlesLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if(particlesLimit > layer.Capacity){
					particlesLimit = layer.Capacity;
				}
				for(int i = 0; i < layer.EmittersCount; i++){
					ref EmitterContext currentEmitterContext = ref emitterContexts[i];
					// Emits the context's whole pending burst. If the limit is reached, the rest
					// stays in EmitParticleCount for a later frame.
					while((currentEmitterContext.EmitParticleCount > 0) && (layer.ParticlesCount < particlesLimit)){
						InitParticle(random, layer, ref currentEmitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0F);
						NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
						ref EmitterContext emitterContext = ref birthLayer.AddEmitter();
						emitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
						emitterContext.PrevPosition = emitterContext.Position;
						emitterContext.Direction = particles[layer.ParticlesCount].Direction;
						emitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
						emitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
						emitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
						emitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
						emitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
						emitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
						emitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
						emitterContext.EmitCount = 0F;
						emitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
						emitterContext.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0F : float.MinValue);
						layer.ParticlesCount++;
						currentEmitterContext.EmitParticleCount--;
					}
				}
				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				// The rate is seconds per particle, because emitCount collects seconds and loses
				// one rate for each particle. A rate of 0.05 gives 20 particles a second.
				float emissionRate = emitterEnvironment.EmissionRate;
				if(emissionRate > 0F){
					for(int i = 0; i < layer.EmittersCount; i++){
						ref EmitterContext currentEmitterContext = ref emitterContexts[i];
						float elapsedTime = currentEmitterContext.ElapsedTime += frameTimeDesired;
						// A context that failed its probability roll never emits over time.
						if(elapsedTime < 0) continue;
						// A Duration of -1 means the context emits with no time limit.
						if((emitterEnvironment.Duration == -1F) || (elapsedTime <= emitterEnvironment.Duration)){
							// This limits emission to a window of the context's lifetime. For
							// example, LifeTime 2 with start 0.25 and end 0.5 emits only while
							// ElapsedTime is between 0.5 and 1.0.
							if((emitterEnvironment.StartEmitTimePercent != 0F) || (emitterEnvironment.EndEmitTimePercent != 1F)){
								float startTime = emitterEnvironment.StartEmitTimePercent * currentEmitterContext.LifeTime;
								float endTime = emitterEnvironment.EndEmitTimePercent * currentEmitterContext.LifeTime;
								if((currentEmitterContext.ElapsedTime < startTime) || (currentEmitterContext.ElapsedTime > endTime)){
									continue;
								}
							}
							float emitCount = currentEmitterContext.EmitCount + frameTimeDesired;
							while((emitCount >= emissionRate) && (layer.ParticlesCount < particlesLimit)){
								emitCount -= emissionRate;
								// Each particle is placed by how long ago it was due. For example,
								// EmitCount 0.046 plus 0.016 gives 0.062, which emits one particle
								// with 0.012 left, so delta is 0.75 and the particle starts 75% of
								// the way back toward PrevPosition.
								InitParticle(random, layer, ref currentEmitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * frameTimeDesiredInverted);
								NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
								// The particle is aged and moved by the time since it was due, as
								// if it had been emitted mid-frame. If that time passes a keyframe,
								// the particle moves on to its next keyframe as a live particle
								// does, and it is not counted only when NextKeyFrame ends it.
								bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
								while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
									kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
								if(kept){
									ref EmitterContext emitterContext = ref birthLayer.AddEmitter();
									// PrevPosition is set before the step and Position after it,
									// so the new context's first move covers the time the particle
									// already lived.
									emitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
									StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCount);
									emitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
									emitterContext.Direction = particles[layer.ParticlesCount].Direction;
									emitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
									emitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
									emitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
									emitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
									emitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
									emitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
									emitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
									// For example, emitCount 0.012 with a 0.016 s frame starts the
									// child's accumulator at -0.004.
									emitterContext.EmitCount = emitCount - frameTimeDesired;
									emitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
									emitterContext.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0F : float.MinValue);
									layer.ParticlesCount++;
								}
							}
							// Only happens when the limit stopped the loop. It caps the backlog
							// below one interval, so 0.13 with a rate of 0.05 becomes 0.03.
							if(emitCount >= emissionRate){
								emitCount %= emissionRate;
							}
							currentEmitterContext.EmitCount = emitCount;
						}
					}
				}
			}
		}
		/// <summary>
		/// Ages the particle. KeyFrameIndex points at the keyframe it is heading toward, so with
		/// LifeTime 2 and a StartTimePercent of 0.5 the boundary is at 1.0 s.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds){
			particle->ElapsedTime += timeInSeconds;
			float startTime = keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
			return (particle->ElapsedTime < startTime);
		}
		/// <summary>
		/// Applies the layer scale to gravity and wind through Vector2D.Multiply and writes the
		/// results into the shared context.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context){
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}
		/// <summary>
		/// Advances a particle by timeInSeconds. Color, size and frame move at the rates set by
		/// NextKeyFrame, then forces change the velocity and the velocity changes the position.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7585864* particle, float timeInSeconds){
			particle->ColorR += (particle->DeltaColorR * timeInSeconds);
			particle->ColorG += (particle->DeltaColorG * timeInSeconds);
			particle->ColorB += (particle->DeltaColorB * timeInSeconds);
			particle->ColorA += (particle->DeltaColorA * timeInSeconds);
			particle->SizeX += (particle->DeltaSizeX * timeInSeconds);
			particle->RenderSizeX = particle->SizeX;
			particle->SizeY += (particle->DeltaSizeY * timeInSeconds);
			particle->RenderSizeY = particle->SizeY;
			particle->Frame += (timeInSeconds * particle->FrameSpeed);
			Vector2D hack = Vector2D.Zero;
			// Radial and tangential acceleration need a direction away from EmitPosition, so they
			// are skipped when the offset is zero and Normalize is never given a zero vector.
			if((particle->Position.X != 0F) || (particle->Position.Y != 0F)){
				Vector2D radial;
				Vector2D tangential;
				Vector2D.Normalize(in particle->Position, out radial);
				// The radial direction turned by a quarter turn, so that a radial of (1,0) gives
				// (0,-1).
				tangential = new Vector2D(radial.Y, -radial.X);
				radial.X *= particle->RadialAccel;
				radial.Y *= particle->RadialAccel;
				tangential.X *= particle->TangentialAccel;
				tangential.Y *= particle->TangentialAccel;
				hack.X = radial.X + tangential.X;
				hack.Y = radial.Y + tangential.Y;
			}
			hack.X += context->Gravity.X;
			hack.Y += context->Gravity.Y;
			Vector2D distance;
			// Pulls toward MagneticPoint in proportion to its distance from the particle's
			// absolute position, EmitPosition + Position.
			distance.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			distance.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(in hack, in distance, out hack);
			Vector2D drag;
			// Drag works against the current velocity in proportion to it.
			drag.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			drag.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(in hack, in drag, out hack);
			// The velocity is updated first, so the position change below uses the new velocity.
			particle->Direction.X += hack.X * timeInSeconds;
			particle->Direction.Y += hack.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			// Wind moves the position directly and never builds up in the velocity.
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			// The blend factor grows with age: at half the lifetime with a BlendAlphaMultiplier of
			// 1 it is 0.5. Only RenderPosition is blended, and it is rebuilt from Position on
			// every step, so the blend neither builds up nor feeds back into the physics.
			var multiplier = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, multiplier, out particle->RenderPosition);
		}
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle){
			// The last keyframe has no successor. Without Loopback, or with no lifetime, the
			// particle dies; with it, the particle starts again from keyframe 0 at age 0.
			if(particle->KeyFrameIndex >= (keyframes.Length - 1)){
				if(!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0F){
					return false;
				}
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0F;
			}
			// After a loopback this is keyframe 0, and the new rates run from the particle's
			// current values rather than keyframe 0's values.
			ref KeyFrame2 currentKeyframe = ref keyframes[particle->KeyFrameIndex];
			ParticlesFlags currentFlags = currentKeyframe.UpdateFlags;
			particle->KeyFrameIndex++;
			ref KeyFrame2 nextKeyframe = ref keyframes[particle->KeyFrameIndex];
			// One over the time left until the next keyframe starts, so each delta reaches its
			// target exactly then. For example, with ColorR 1.0, a target of 0.2, a start at 1.0 s
			// and an ElapsedTime of 0.6, the inverter is 2.5 and DeltaColorR is -2.0 per second.
			float inverter = 1F / ((nextKeyframe.StartTimePercent * particle->LifeTime) - particle->ElapsedTime);
			// The flags of the keyframe being left decide which channels change. A channel without
			// a flag holds its value, and it draws no random number, so the flags also shift the
			// random sequence.
			if(((currentFlags & ParticlesFlags.ColorR) != 0)){
				float multiplier = (1F - (random.NextFloat() * 2F));
				float target = nextKeyframe.Color.R;
				particle->DeltaColorR = ((target + (nextKeyframe.ColorVariance.R * multiplier)) - particle->ColorR) * inverter;
			} else{
				particle->DeltaColorR = 0F;
			}
			if(((currentFlags & ParticlesFlags.ColorG) != 0)){
				float multiplier = (1F - (random.NextFloat() * 2F));
				float target = nextKeyframe.Color.G;
				particle->DeltaColorG = ((target + (nextKeyframe.ColorVariance.G * multiplier)) - particle->ColorG) * inverter;
			} else{
				particle->DeltaColorG = 0F;
			}
			if(((currentFlags & ParticlesFlags.ColorB) != 0)){
				float multiplier = (1F - (random.NextFloat() * 2F));
				float target = nextKeyframe.Color.B;
				particle->DeltaColorB = ((target + (nextKeyframe.ColorVariance.B * multiplier)) - particle->ColorB) * inverter;
			} else{
				particle->DeltaColorB = 0F;
			}
			if(((currentFlags & ParticlesFlags.ColorA) != 0)){
				float multiplier = (1F - (random.NextFloat() * 2F));
				float target = nextKeyframe.Color.A;
				particle->DeltaColorA = ((target + (nextKeyframe.ColorVariance.A * multiplier)) - particle->ColorA) * inverter;
			} else{
				particle->DeltaColorA = 0F;
			}
			if(((currentFlags & ParticlesFlags.SizeX) != 0)){
				float multiplier = (1F - (random.NextFloat() * 2F));
				particle->DeltaSizeX = ((nextKeyframe.Size.X + (nextKeyframe.SizeVariance.X * multiplier)) - particle->SizeX) * inverter;
			} else{
				particle->DeltaSizeX = 0F;
			}
			if(((currentFlags & ParticlesFlags.SizeY) != 0)){
				float multiplier = (1F - (random.NextFloat() * 2F));
				particle->DeltaSizeY = ((nextKeyframe.Size.Y + (nextKeyframe.SizeVariance.Y * multiplier)) - particle->SizeY) * inverter;
			} else{
				particle->DeltaSizeY = 0F;
			}
			{
				// Drawn whether or not the Frame flag is set. The flag only chooses between
				// reaching the next keyframe's frame and using the emitter's base speed plus
				// variance.
				float multiplier = (1F - (random.NextFloat() * 2F));
				if(((currentFlags & ParticlesFlags.Frame) != 0)){
					particle->FrameSpeed = ((nextKeyframe.Frame + (nextKeyframe.FrameVariance * multiplier)) - particle->Frame) * inverter;
				} else{
					particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * multiplier);
				}
			}
			return true;
		}
	}
}
