/*
 * Advances one particle layer per frame: it ages and moves live particles, retires those past
 * their last keyframe, and spawns new ones from the layer's emitter contexts. Update runs the
 * whole pass, and the other methods are its helpers. ProcessLifeTime and NextKeyFrame move a
 * particle through its keyframe segments. StepParticle integrates color, size, frame and motion.
 * InitParticle seeds a fresh particle. Each particle at index i drives the emitter context at
 * index i in the birth layer, so particles and birth-layer emitters are added and removed together
 * to keep that pairing by index.
 */
using System;
using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Particles.Emotion{
	/// <summary>
	/// Particle updater for layers whose particles use the Particle5488712 layout, stored packed in
	/// the layer's raw byte buffer.
	/// </summary>
	public class LayerUpdater1045677565 : LayerUpdater{
		/// <summary>
		/// Update reinterprets layer.ParticlesData as an array of this struct, so this size is the
		/// stride of one slot in that buffer.
		/// </summary>
		public unsafe override Int32 ParticleSize => sizeof(Particle5488712);
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer,ref EmitterContext emitterContext,in Vector2D origin, in Matrix2D transform, Particle5488712* particle,Single delta){
			Single randomVariance;
			ref Emitter emitter=ref layer.Emitter;
			// Maps NextFloat's result r to 1-2r, so r of 0.25 gives 0.5. For example, LifeTime 2
			// with variance 0.5 then gives 2.25 seconds.
			randomVariance=1.0f-random.NextFloat() * 2.0f;
			particle->LifeTime=emitter.LifeTime + emitter.LifeTimeVariance * randomVariance;

			particle->KeyFrameIndex=0;
			particle->ElapsedTime=0.0f;

			Vector2D deltaPositionNorm=default;
			// EmitPosition is Position + (PrevPosition - Position) * delta, which places the
			// particle back along the emitter's last move. A delta of 0 gives the current position
			// and 1 gives the previous one, which spreads particles emitted within one frame.
			Vector2D.Subtract(in emitterContext.PrevPosition,in emitterContext.Position,out deltaPositionNorm);
			Vector2D.Multiply(in deltaPositionNorm,delta,out deltaPositionNorm);

			Vector2D.Add(in emitterContext.Position , in deltaPositionNorm,out particle->EmitPosition);
			// The emitter function picks a local spawn offset. Per-axis jitter in
			// ±PositionVariance is then added, along with the emitter's offset from origin.
			layer.EmitterFunction.Emit(random,layer.EmitterFunctionParameters,out Vector2D positionToEmit);
			randomVariance=random.NextFloat();
			positionToEmit.X+=(randomVariance * 2.0f - 1.0f) * emitter.PositionVariance.X;
			positionToEmit.X+=emitter.EmitterPosition.X - origin.X;
			randomVariance=random.NextFloat();
			positionToEmit.Y+=(randomVariance * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			positionToEmit.Y+=emitter.EmitterPosition.Y - origin.Y;
			
			// Only the 2x2 part of the transform is applied, so the offset is rotated and scaled
			// but not translated. Translation comes from EmitPosition.
			particle->Position.X=transform.A * positionToEmit.X + transform.B * positionToEmit.Y;
			particle->Position.Y=transform.C * positionToEmit.X + transform.D * positionToEmit.Y;
			particle->RenderPosition.X=particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y=particle->EmitPosition.Y + particle->Position.Y;

			randomVariance=1.0f-random.NextFloat() * 2.0f;
			// The launch angle is in degrees with ±AngleVariance. Its unit vector goes through the
			// same 2x2 transform and is then scaled by the randomized speed.
			Evtero.Utils.MathHelper.CosSin(
				Evtero.Utils.MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomVariance),
				out Single cosine,
				out Single sine
			);
			particle->Direction.X=transform.A * cosine + transform.B * sine;
			particle->Direction.Y=transform.C * cosine + transform.D * sine;

			randomVariance=1.0f - random.NextFloat() * 2.0f;
			Single speed=emitter.Speed + emitter.SpeedVariance * randomVariance;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			randomVariance=1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel=emitter.RadialAccel + emitter.RadialAccelVariance * randomVariance;
			
			randomVariance=1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel=emitter.TangentialAccel + emitter.TangentialAccelVariance * randomVariance;
			// A share of the emitter's own velocity is added, so children of a moving parent carry
			// its motion.
			particle->Direction.X+=emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y+=emitterContext.Direction.Y * emitter.SpeedInheritance;

			//Particle color
			randomVariance=1.0f - random.NextFloat() * 2.0f;
			particle->ColorR=layer.KeyFrames[0].Color.R;
			// Each channel blends the first keyframe's color with the emitter's color by
			// ColorInheritance, then adds random variance. For example, keyframe R 1, emitter R 0
			// and inheritance 0.25 give 0.75 before variance.
			particle->ColorR=particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR+=layer.KeyFrames[0].ColorVariance.R * randomVariance;

			randomVariance=1.0f - random.NextFloat() * 2.0f;
			particle->ColorG=layer.KeyFrames[0].Color.G;
			particle->ColorG=particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG+=layer.KeyFrames[0].ColorVariance.G * randomVariance;

			randomVariance=1.0f - random.NextFloat() * 2.0f;
			particle->ColorB=layer.KeyFrames[0].Color.B;
			particle->ColorB=particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB+=layer.KeyFrames[0].ColorVariance.B * randomVariance;
			
			randomVariance=1.0f - random.NextFloat() * 2.0f;
			particle->ColorA=layer.KeyFrames[0].Color.A;
			particle->ColorA=particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA+=layer.KeyFrames[0].ColorVariance.A * randomVariance;
		
			//Particle size
			randomVariance=1.0f - random.NextFloat() * 2.0f;
			
			particle->SizeX=layer.KeyFrames[0].Size.X;
			particle->SizeX=particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX+=layer.KeyFrames[0].SizeVariance.X * randomVariance;
			// RenderSizeX starts equal to SizeX. StepParticle keeps the two in step afterward.
			particle->RenderSizeX=particle->SizeX;
		
			//Particle frame
			randomVariance=1.0f - random.NextFloat() * 2.0f;
			particle->Frame=layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomVariance;

			randomVariance=1.0f - random.NextFloat() * 2.0f;
			// This frame speed is provisional: NextKeyFrame, always called right after
			// InitParticle, overwrites FrameSpeed.
			particle->FrameSpeed=emitter.FrameSpeed + emitter.FrameSpeedVariance * randomVariance;
		}

		public unsafe override void Update(
			Layer layer,
			XorshiftRandom random,
			in Vector2D origin,
			in Matrix2D transform,
			in Vector2D scale,
			Single frameTime
		){
			// frameTime arrives in milliseconds. For example, 16 ms becomes 0.016 s with an
			// inverse of 62.5, which later converts leftover emission time into the interpolation
			// fraction.
			Single frameTimeInSeconds=frameTime * 0.001f;
			Single invFrameTimeInSeconds=1.0f/frameTimeInSeconds;
			layer.ElapsedTime+=frameTimeInSeconds;
			fixed(Byte* rawData=layer.ParticlesData){
				Particle5488712* particles=(Particle5488712*)rawData;
				Layer birthLayer=layer.BirthLayer;
				// Gravity and wind are scaled once per call into this stack context and shared by
				// every StepParticle below.
				PhysicsEnvironmentContext* physicsEnvironmentContext=stackalloc PhysicsEnvironmentContext[1];
				physicsEnvironmentContext->ElapsedTime=layer.ElapsedTime;

				this.TransformPhysicsParameters(layer.PhysicsEnvironment,scale,physicsEnvironmentContext);
				for(Int32 i=0;i < layer.ParticlesCount;++i){
					// While the particle is still inside its current keyframe segment, it is
					// simply integrated for the frame.
					if(this.ProcessLifeTime(&particles[i],layer.KeyFrames,frameTimeInSeconds)){
						this.StepParticle(layer.PhysicsEnvironment,physicsEnvironmentContext,&particles[i],frameTimeInSeconds);
					} else{
						// When the particle has no further keyframe, it and the birth-layer
						// emitter at the same index are dropped. The last particle is swapped into
						// slot i to keep the array dense.
						if(!this.NextKeyFrame(random,layer.Emitter,layer.KeyFrames,&particles[i])){
							birthLayer.RemoveEmitter(i);
							--layer.ParticlesCount;
							particles[i]=particles[layer.ParticlesCount];
						}
						else
						{
							// The frame time was already added by ProcessLifeTime. Subtracting it
							// lets the revisit below add it again against the new segment instead
							// of counting it twice.
							particles[i].ElapsedTime -= frameTimeInSeconds;
						}
						// Revisits slot i: either the same particle in its next segment or the
						// particle swapped in from the end.
						--i;
						continue;
					}
					ref EmitterContext emitterContext=ref birthLayer.EmitterContexts[i];
					// The child emitter follows its particle. Keeping the old position in
					// PrevPosition lets InitParticle interpolate the child's spawns along this
					// frame's move.
					emitterContext.PrevPosition=emitterContext.Position;
					emitterContext.Position=particles[i].RenderPosition;
					emitterContext.Direction=particles[i].Direction;

					emitterContext.Color.R=particles[i].ColorR;
					emitterContext.Color.G=particles[i].ColorG;
					emitterContext.Color.B=particles[i].ColorB;
					emitterContext.Color.A=particles[i].ColorA;

					emitterContext.Size.X=particles[i].RenderSizeX;
				}
				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
				EmitterContext[] emitterContexts=layer.EmitterContexts;
				// The effective limit is the smaller of the configured ParticleLimit and the
				// buffer Capacity, so writes at ParticlesCount stay inside the buffer.
				UInt32 particleLimit=(UInt32)layer.EmitterEnvironment.ParticleLimit;
				if(particleLimit > layer.Capacity) particleLimit=layer.Capacity;
				for(Int32 i=0;i < layer.EmittersCount;++i){
					ref EmitterContext emitterContext=ref emitterContexts[i];
					// Burst emission: each context spends its pending EmitParticleCount at once
					// until the limit is hit. Any remainder stays pending for later frames.
					while(emitterContext.EmitParticleCount > 0
						  && layer.ParticlesCount < particleLimit){
						this.InitParticle(random,layer,ref emitterContext,origin,transform,&particles[layer.ParticlesCount],0.0f);
						
						// Sets the per-second deltas toward keyframe 1. The return value is not
						// checked here.
						this.NextKeyFrame(random,layer.Emitter,layer.KeyFrames,&particles[layer.ParticlesCount]);
					
						ref EmitterContext birthEmitterContext=ref birthLayer.AddEmitter();
						birthEmitterContext.Position=particles[layer.ParticlesCount].RenderPosition;
						// A new child emitter has no prior movement, so PrevPosition equals
						// Position and its first spawns get no interpolation offset.
						birthEmitterContext.PrevPosition=birthEmitterContext.Position;
						birthEmitterContext.Direction=particles[layer.ParticlesCount].Direction;

						birthEmitterContext.Color.R=particles[layer.ParticlesCount].ColorR;
						birthEmitterContext.Color.G=particles[layer.ParticlesCount].ColorG;
						birthEmitterContext.Color.B=particles[layer.ParticlesCount].ColorB;
						birthEmitterContext.Color.A=particles[layer.ParticlesCount].ColorA;

						birthEmitterContext.Size.X=particles[layer.ParticlesCount].RenderSizeX;

						birthEmitterContext.EmitParticleCount=birthLayer.EmitterEnvironment.InitialParticleCount;
						birthEmitterContext.EmitCount=0.0f;
						birthEmitterContext.LifeTime=particles[layer.ParticlesCount].LifeTime;
						// The roll against EmitProbability decides whether the child emits over
						// time. Single.MinValue keeps its ElapsedTime negative whatever frame
						// times are added.
						birthEmitterContext.ElapsedTime=(random.NextFloat()<=birthLayer.EmitterEnvironment.EmitProbability?0.0f:Single.MinValue);
						
						++layer.ParticlesCount;
						--emitterContext.EmitParticleCount;
					}
				}
				ref EmitterEnvironment emitterEnvironment=ref layer.EmitterEnvironment;
				// EmissionRate is used as the interval in seconds between timed spawns. Zero or
				// negative disables timed emission.
				Single emissionInterval=emitterEnvironment.EmissionRate;
				//Nowe cząstki
				if(emissionInterval > 0.0f){
					for(Int32 i=0;i < layer.EmittersCount;++i){
						ref EmitterContext emitterContext=ref emitterContexts[i];
						Single temp=(emitterContext.ElapsedTime+=frameTimeInSeconds);
						// A context that failed its probability roll never emits over time.
						if(temp < 0) continue;
						// A Duration of -1 means the emitter runs without end. When the start/end
						// percents are not the full 0..1 range, emission is also limited to that
						// fraction of the context's LifeTime.
						if(emitterEnvironment.Duration==(-1.0f) || temp <= emitterEnvironment.Duration){
							if(emitterEnvironment.StartEmitTimePercent!=0.0f || emitterEnvironment.EndEmitTimePercent!=1.0f){
								Single startEmitTime=emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
								Single endEmitTime=emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
								if(emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime){
									continue;
								}
							}
							// EmitCount carries the unspent time from earlier frames. For example,
							// with interval 0.01, carry 0.004 and frame 0.016, the total is 0.020:
							// the first spawn leaves 0.010 (delta 0.625) and the second leaves 0
							// (delta 0).
							Single emissionTime=emitterContext.EmitCount + frameTimeInSeconds;
							while(emissionTime >= emissionInterval
								  && layer.ParticlesCount < particleLimit){
								emissionTime-= emissionInterval;
								this.InitParticle(random,layer,ref emitterContext,origin,transform,&particles[layer.ParticlesCount],emissionTime * invFrameTimeInSeconds);
								
								this.NextKeyFrame(random,layer.Emitter,layer.KeyFrames,&particles[layer.ParticlesCount]);
								
								// The remaining emissionTime is how long ago within the frame the
								// particle was born. The particle is aged and stepped by that
								// amount so earlier spawns sit further along.
								bool kept = this.ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emissionTime);
								// If that age already passes the first segment's end, the particle
								// advances through keyframes. If none remain, it is not counted
								// and its slot is reused.
								while (!kept && this.NextKeyFrame(random,layer.Emitter,layer.KeyFrames,&particles[layer.ParticlesCount]))
									kept = this.ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
								if(kept){
									ref EmitterContext birthEmitterContext=ref birthLayer.AddEmitter();
									// PrevPosition holds the spawn point before the sub-frame
									// step, and Position holds the point after it.
									birthEmitterContext.PrevPosition=particles[layer.ParticlesCount].RenderPosition;

									this.StepParticle(layer.PhysicsEnvironment,physicsEnvironmentContext,&particles[layer.ParticlesCount],emissionTime);
									birthEmitterContext.Position=particles[layer.ParticlesCount].RenderPosition;
									birthEmitterContext.Direction=particles[layer.ParticlesCount].Direction;

									birthEmitterContext.Color.R=particles[layer.ParticlesCount].ColorR;
									birthEmitterContext.Color.G=particles[layer.ParticlesCount].ColorG;
									birthEmitterContext.Color.B=particles[layer.ParticlesCount].ColorB;
									birthEmitterContext.Color.A=particles[layer.ParticlesCount].ColorA;

									birthEmitterContext.Size.X=particles[layer.ParticlesCount].RenderSizeX;

									birthEmitterContext.EmitParticleCount=birthLayer.EmitterEnvironment.InitialParticleCount;
									// This is negative, so the child's first frame lines up with
									// the particle's birth time. For example, 0.010 - 0.016 =
									// -0.006, and adding a later frame time of 0.016 yields 0.010.
									birthEmitterContext.EmitCount=emissionTime - frameTimeInSeconds;
									birthEmitterContext.LifeTime=particles[layer.ParticlesCount].LifeTime;
									birthEmitterContext.ElapsedTime=(random.NextFloat()<=birthLayer.EmitterEnvironment.EmitProbability?0.0f:Single.MinValue);
									++layer.ParticlesCount;
								}
							}
							// When the particle limit stopped the loop early, whole unspent
							// intervals are discarded rather than queued. For example, 0.035 %
							// 0.01 leaves 0.005.
							if(emissionTime >= emissionInterval){
								emissionTime%=emissionInterval;
							}
							emitterContext.EmitCount=emissionTime;
						}
					}
				}
			}
		}

		//Processing
		protected unsafe Boolean ProcessLifeTime(Particle5488712* particle,KeyFrame2[] keyframes,Single timeInSeconds){
			particle->ElapsedTime+=timeInSeconds;
			// KeyFrameIndex points at the segment's target keyframe, whose StartTimePercent times
			// LifeTime is the moment the segment ends. The method returns true while the particle
			// is before that moment.
			return particle->ElapsedTime < keyframes[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment,in Vector2D scale,PhysicsEnvironmentContext* context){
			// Both values are multiplied by scale and written into the shared context, so
			// StepParticle uses the scaled values instead of the raw environment ones.
			Vector2D.Multiply(scale,environment.Gravity,out context->Gravity);
			Vector2D.Multiply(scale,environment.Wind,out context->Wind);
		}
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,PhysicsEnvironmentContext* context,Particle5488712* particle,Single timeInSeconds){
			//Kolor
			particle->ColorR+=particle->DeltaColorR * timeInSeconds;
			particle->ColorG+=particle->DeltaColorG * timeInSeconds;
			particle->ColorB+=particle->DeltaColorB * timeInSeconds;
			particle->ColorA+=particle->DeltaColorA * timeInSeconds;
			//Rozmiar
			particle->SizeX+=particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX=particle->SizeX;
			//Rama
			particle->Frame+=timeInSeconds * particle->FrameSpeed;
			Vector2D nextPosition=Vector2D.Zero;
			// Radial and tangential acceleration act along and perpendicular to the particle's
			// offset from its emit point. At zero offset there is no direction, so both are
			// skipped.
			if(particle->Position.X!=0.0f || particle->Position.Y!=0.0f){
				Vector2D.Normalize(particle->Position,out Vector2D posNorm);
				Vector2D tangVector=new Vector2D(posNorm.Y,-posNorm.X);
				posNorm.X*=particle->RadialAccel;
				posNorm.Y*=particle->RadialAccel;
				tangVector.X*=particle->TangentialAccel;
				tangVector.Y*=particle->TangentialAccel;
				nextPosition.X=posNorm.X + tangVector.X;
				nextPosition.Y=posNorm.Y + tangVector.Y;
			}
			//Uwzględnij grawitację
			nextPosition.X+=context->Gravity.X;
			nextPosition.Y+=context->Gravity.Y;
			// The magnetic pull grows with the distance from the particle's world position to
			// MagneticPoint, acting like a spring scaled by MagneticForce.
			Vector2D difference=new Vector2D(
				(physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce,
				(physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce
			);
			Vector2D.Add(nextPosition,difference,out nextPosition);

			Vector2D airResistance=new Vector2D(
				-particle->Direction.X * physicsEnvironment.AirResistance,
				-particle->Direction.Y * physicsEnvironment.AirResistance
			);
			Vector2D.Add(nextPosition,airResistance,out nextPosition);
			// Velocity is updated first and the new velocity then moves the position. Wind is
			// added to position directly, so it drifts particles without building up velocity.
			particle->Direction.X+=nextPosition.X*timeInSeconds;
			particle->Direction.Y+=nextPosition.Y*timeInSeconds;
			particle->Position.X+=particle->Direction.X*timeInSeconds;
			particle->Position.Y+=particle->Direction.Y*timeInSeconds;
			//Wiatr
			particle->Position.X+=context->Wind.X*timeInSeconds;
			particle->Position.Y+=context->Wind.Y*timeInSeconds;
			particle->RenderPosition.X=particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y=particle->EmitPosition.Y + particle->Position.Y;
			//Mieszanie
			Single mix=(particle->ElapsedTime / particle->LifeTime)*physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(particle->RenderPosition,physicsEnvironment.BlendPosition,mix,out particle->RenderPosition);
		}
		protected unsafe Boolean NextKeyFrame(XorshiftRandom random,in Emitter emitter,KeyFrame2[] keyframes,Particle5488712* particle){
			// On the last keyframe, a particle without Loopback or a lifetime expires. With
			// Loopback it restarts at keyframe 0 with its elapsed time reset, but its current
			// color and size are kept as the new start values.
			if(particle->KeyFrameIndex >= keyframes.Length - 1){
				if(!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f){
					return false;
				}
				particle->KeyFrameIndex=0;
				particle->ElapsedTime=0.0f;
			}
			ref KeyFrame2 currentKeyframe=ref keyframes[particle->KeyFrameIndex];
			// The flags of the keyframe being left decide which channels animate toward the next
			// one. Channels without a flag get a delta of 0 and hold their value.
			ParticlesFlags updateFlags=currentKeyframe.UpdateFlags;
			++particle->KeyFrameIndex;
			
			Single randomVariance;
			Single endTime=keyframes[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
			// Deltas are per second, so a value reaches its target exactly at the segment's end.
			// For example, alpha 1 to 0 with 2 seconds remaining gives divide 0.5 and a delta of
			// -0.5 per second.
			Single divide=1.0f/(endTime - particle->ElapsedTime);
			ref KeyFrame2 keyframe=ref keyframes[particle->KeyFrameIndex];
			if((updateFlags & ParticlesFlags.ColorR)!=0){
				randomVariance=1.0f-random.NextFloat() * 2.0f;
				Single colorR=keyframe.Color.R;
				particle->DeltaColorR=(colorR + keyframe.ColorVariance.R * randomVariance - particle->ColorR) * divide;
			} else{
				particle->DeltaColorR=0.0f;
			}

			if((updateFlags & ParticlesFlags.ColorG)!=0){
				randomVariance=1.0f-random.NextFloat() * 2.0f;
				Single colorG=keyframe.Color.G;
				particle->DeltaColorG=(colorG + keyframe.ColorVariance.G * randomVariance - particle->ColorG) * divide;
			} else{
				particle->DeltaColorG=0.0f;
			}

			if((updateFlags & ParticlesFlags.ColorB)!=0){
				randomVariance=1.0f-random.NextFloat() * 2.0f;
				Single colorB=keyframe.Color.B;
				particle->DeltaColorB=(colorB + keyframe.ColorVariance.B * randomVariance - particle->ColorB) * divide;
			} else{
				particle->DeltaColorB=0.0f;
			}

			if((updateFlags & ParticlesFlags.ColorA)!=0){
				randomVariance=1.0f-random.NextFloat() * 2.0f;
				Single colorA=keyframe.Color.A;
				particle->DeltaColorA=(colorA + keyframe.ColorVariance.A * randomVariance - particle->ColorA) * divide;
			} else{
				particle->DeltaColorA=0.0f;
			}

			if((updateFlags & ParticlesFlags.SizeX)!=0){
				randomVariance=1.0f-random.NextFloat() * 2.0f;
				particle->DeltaSizeX=(keyframe.Size.X + keyframe.SizeVariance.X * randomVariance - particle->SizeX) * divide;
			} else{
				particle->DeltaSizeX=0.0f;
			}
			
			// One random value is drawn before the branch, so the same number of values is taken
			// whichever path runs. Without the Frame flag, FrameSpeed is re-randomized from the
			// emitter.
			randomVariance=1.0f-random.NextFloat() * 2.0f;
			if((updateFlags & ParticlesFlags.Frame)!=0){
				particle->FrameSpeed= (keyframe.Frame + keyframe.FrameVariance * randomVariance - particle->Frame) * divide;
			} else{
				particle->FrameSpeed=emitter.FrameSpeed + emitter.FrameSpeedVariance * randomVariance;
			}
			return true;
		}
	}
}
