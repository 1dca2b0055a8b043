/*
 * Advances one particle layer per frame over a raw byte buffer read as Particle5750856 structs,
 * and spawns new particles from the layer's emitter contexts. Update first ages and moves the live
 * particles, then emits each context's pending burst, then emits at a fixed interval with timing
 * inside the frame. Live particles pass through keyframes with NextKeyFrame, and finished ones are
 * swap-removed. Each spawned particle appends a context to the birth layer and each finished one
 * appends a context to the death layer, copying its position, velocity, color, size and lifetime
 * so those layers can emit from it. InitParticle sets starting values, NextKeyFrame turns the gap
 * to the next keyframe into per-second rates, and StepParticle applies those rates plus forces.
 */
using System;
using Evtero.Particles;
using Evtero.Utils;
using static Evtero.Utils.MathHelper;

namespace Evtero.Particles.Emotion
{ 
    /// <summary>
    /// Holds no fields of its own; all particle state lives in the layer's buffer and contexts.
    /// </summary>
    public class LayerUpdater1045940223 : LayerUpdater
    {
        public override unsafe int ParticleSize
        {
            get 
            {
				// The layer's byte buffer is read as an array of this struct, so its size fixes
				// the stride of every pointer offset below.
				return sizeof(Particle5750856);
            }
        }
 
		/// <summary>
		/// Writes a fresh particle into the given slot from keyframe 0 and the emitter context.
		/// delta is the fraction of the way back from the context's Position toward its
		/// PrevPosition at which to place it: 0 puts it at Position and 1 at PrevPosition. Rates
		/// for animation are set by the NextKeyFrame call that Update makes right after this.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
        {
			Vector2D temp1, temp2;
			float randomVariance;

			// Each randomVariance is 1 - 2r for r from NextFloat, so r = 0 gives +1 and r = 1
			// gives -1. For example, LifeTime 2 with variance 0.5 and r = 0.25 gives 2.25.
			randomVariance = 1.0f - random.NextFloat() * 2.0f;
			(*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomVariance;
			(*particle).KeyFrameIndex = 0;
			(*particle).ElapsedTime = 0.0f;
        
			Vector2D delta1 = default;
			// EmitPosition = Position + (PrevPosition - Position) * delta, so with delta 0.25 the
			// particle starts a quarter of the way back along the context's last movement.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta1);
			Vector2D.Multiply(in delta1, delta, out delta1);
			Vector2D.Add(in emitterContext.Position, in delta1, out (*particle).EmitPosition);
        
			// The emitter's shape function supplies the base offset in temp2, before jitter and
			// the emitter's own offset from origin are added.
			emitter.Function.Function(random, emitter, out temp2);
        
			// temp1 only holds random draws; each axis gets an offset from -PositionVariance to
			// +PositionVariance as r goes from 0 to 1.
			temp1.X = random.NextFloat();
			temp2.X += (temp1.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			temp2.X += emitter.EmitterPosition.X - origin.X;
        
			temp1.Y = random.NextFloat();
			temp2.Y += (temp1.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			// Next, the offset is multiplied by the matrix rows (A, B) and (C, D) to give
			// Position, which stays relative to EmitPosition. RenderPosition is their sum and is
			// the value the contexts copy.
			temp2.Y += emitter.EmitterPosition.Y - origin.Y;
        
			(*particle).Position.X = transform.A * temp2.X + transform.B * temp2.Y;
			(*particle).Position.Y = transform.C * temp2.X + transform.D * temp2.Y;
			
			(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
        
			randomVariance = 1.0f - random.NextFloat() * 2.0f;
			// Angle and AngleVariance are in degrees. The unit direction is turned by the same
			// matrix as the offset, then scaled by speed to become the velocity.
			CosSin(ToRadians(emitter.Angle + emitter.AngleVariance * randomVariance), out var cos, out var sin);
			(*particle).Direction.X = transform.A * cos + transform.B * sin;
			(*particle).Direction.Y = transform.C * cos + transform.D * sin;
        
			randomVariance = 1.0f - random.NextFloat() * 2.0f;
			float speed = emitter.Speed + emitter.SpeedVariance * randomVariance;
			(*particle).Direction.X *= speed;
			(*particle).Direction.Y *= speed;
        
			// Radial and tangential accelerations are fixed per particle here and applied by
			// StepParticle along and across the particle's offset from EmitPosition.
			randomVariance = 1.0f - random.NextFloat() * 2.0f;
			(*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomVariance;
        
			// The lines after this add the context's velocity scaled by SpeedInheritance, and that
			// added velocity is not passed through the matrix.
			randomVariance = 1.0f - random.NextFloat() * 2.0f;
			(*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomVariance;
        
			(*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			(*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			// Each color channel blends keyframe 0 with the context color by ColorInheritance,
			// then adds variance. With inheritance 0.25, keyframe R 1.0 and context R 0.2, R
			// starts at 0.8 plus jitter.
			randomVariance = 1.0f - random.NextFloat() * 2.0f;
			(*particle).ColorR = emitter.KeyFrames[0].Color.R;
            (*particle).ColorR = (*particle).ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			(*particle).ColorR += emitter.KeyFrames[0].ColorVariance.R * randomVariance;

			randomVariance = 1.0f - random.NextFloat() * 2.0f;
			(*particle).ColorG = emitter.KeyFrames[0].Color.G;
			(*particle).ColorG = (*particle).ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += emitter.KeyFrames[0].ColorVariance.G * randomVariance;
        
			randomVariance = 1.0f - random.NextFloat() * 2.0f; 
			(*particle).ColorB = emitter.KeyFrames[0].Color.B;
			(*particle).ColorB = (*particle).ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			(*particle).ColorB += emitter.KeyFrames[0].ColorVariance.B * randomVariance;

			randomVariance = 1.0f - random.NextFloat() * 2.0f; 
			(*particle).ColorA = emitter.KeyFrames[0].Color.A;
			(*particle).ColorA = (*particle).ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			(*particle).ColorA += emitter.KeyFrames[0].ColorVariance.A * randomVariance;
        
			// Size is blended the same way but only on X, and RenderSizeX starts equal to SizeX.
			randomVariance = 1.0f - random.NextFloat() * 2.0f;
			(*particle).SizeX = emitter.KeyFrames[0].Size.X;
			(*particle).SizeX = (*particle).SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			(*particle).SizeX += emitter.KeyFrames[0].SizeVariance.X * randomVariance;
			(*particle).RenderSizeX = (*particle).SizeX;
        
			randomVariance = 1.0f - random.NextFloat() * 2.0f;
			(*particle).Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * randomVariance;

			randomVariance = 1.0f - random.NextFloat() * 2.0f;
			(*particle).Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * randomVariance;
        
			// NextKeyFrame, which Update calls right after each InitParticle, replaces this value
			// whenever it returns true.
			randomVariance = 1.0f - random.NextFloat() * 2.0f;
			(*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomVariance;
        }

        /// <summary>
        /// frameTime is in milliseconds. The passes run in order, so particles spawned this frame
        /// are stepped only by their own leftover time and not by the full delta as well.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            float delta = frameTime * 0.001f;
            // frameTime2 turns a leftover time within this frame into a fraction of the frame for
            // InitParticle's placement.
            float frameTime2 = 1.0f / delta;
			// Pinning keeps the buffer from moving while raw pointers into it are in use, so every
			// particle access must stay inside this block.
			fixed (byte* particlesData = layer.ParticlesData)
			{ 
                Particle5750856* particles = (Particle5750856*)particlesData;
				var birthLayer = layer.BirthLayer;
				var deathLayer = layer.DeathLayer;
				var emitter = layer.Emitter;

				// Particle i is paired with birth layer context i, since each spawn below appends
				// one birth context as it appends one particle.
				for (int emitterIndex = 0; emitterIndex < layer.ParticlesCount; emitterIndex++)
				{ 
					// ProcessLifeTime adds delta first; true means the target keyframe has not
					// been reached, so the particle is moved by the full delta.
					if (ProcessLifeTime(particles + emitterIndex, emitter.KeyFrames, delta))
					{
						StepParticle(emitter, particles + emitterIndex, delta);
					}
					else
					{
						if (!NextKeyFrame(random, emitter, particles + emitterIndex))
						{
							// The finished particle's birth context is dropped and a death context
							// is seeded from its final state, so the death layer can emit from
							// where it ended.
							birthLayer.RemoveEmitter(emitterIndex);

                            ref var deathContext = ref deathLayer.AddEmitter();
							deathContext.Position = particles[emitterIndex].RenderPosition;
							deathContext.PrevPosition = deathContext.Position;
							deathContext.Direction = particles[emitterIndex].Direction;
							deathContext.Color.R = particles[emitterIndex].ColorR;
							deathContext.Color.G = particles[emitterIndex].ColorG;
							deathContext.Color.B = particles[emitterIndex].ColorB;
							deathContext.Color.A = particles[emitterIndex].ColorA;
							deathContext.Size.X = particles[emitterIndex].SizeX;
							deathContext.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
							deathContext.EmitCount = 0.0f;
							deathContext.LifeTime = particles[emitterIndex].LifeTime;
							// Passing the probability check starts the context at time 0.
							// Otherwise float.MinValue keeps ElapsedTime so far negative that
							// added deltas never reach an emit window starting at zero or later,
							// so the context only gives its InitialParticleCount burst.
							deathContext.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;

							// Swap-remove: the last particle moves into this slot, and the index
							// steps back so the moved particle is processed in this same pass.
							// Particle order is not preserved.
							layer.ParticlesCount--;
							particles[emitterIndex] = particles[layer.ParticlesCount];
							emitterIndex--;
							continue;
						}
						else
						{
							// This undoes the delta that ProcessLifeTime added, because the rerun
							// below adds it again. The net effect is one delta checked against the
							// new target keyframe. Several keyframes crossed in one frame are
							// handled by repeating this.
							particles[emitterIndex].ElapsedTime -= delta;
						}

						emitterIndex--;
						continue;
					}

                    // The paired birth context follows the particle. PrevPosition keeps last
                    // frame's spot, so the birth layer can spread its emissions along this frame's
                    // movement.
                    ref var emitterContext = ref birthLayer.EmitterContexts[emitterIndex];
					emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles[emitterIndex].RenderPosition;
                    emitterContext.Direction = particles[emitterIndex].Direction;
                    emitterContext.Color.R = particles[emitterIndex].ColorR;
                    emitterContext.Color.G = particles[emitterIndex].ColorG;
                    emitterContext.Color.B = particles[emitterIndex].ColorB;
                    emitterContext.Color.A = particles[emitterIndex].ColorA;
                    emitterContext.Size.X = particles[emitterIndex].SizeX;

                }

				var emitterContexts = layer.EmitterContexts;
				// The spawn cap is the smaller of ParticleLimit and the buffer capacity, so no
				// write goes past Capacity.
				uint particleLimit = (uint)emitter.ParticleLimit;
				if (particleLimit > layer.Capacity)
				{
					particleLimit = layer.Capacity;
				}

                // Burst pass: each context emits its remaining EmitParticleCount at its current
                // position (fraction 0). When the cap is hit, the rest is left for a later update.
                for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                {
                    ref var emitterContext = ref emitterContexts[emitterIndex];
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, emitter, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0.0f);
                        // Sets up the move from keyframe 0 toward keyframe 1. The result is not
                        // checked, and the particle is kept either way.
                        NextKeyFrame(random, emitter, particles + layer.ParticlesCount);

						ref var birthContext = ref birthLayer.AddEmitter();
                        birthContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        birthContext.PrevPosition = birthContext.Position;
                        birthContext.Direction = particles[layer.ParticlesCount].Direction;
                        birthContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        birthContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        birthContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        birthContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        birthContext.Size.X = particles[layer.ParticlesCount].SizeX;
                        birthContext.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
                        birthContext.EmitCount = 0.0f;
                        birthContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        birthContext.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;

						layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // EmissionRate is the interval in seconds between particles, not a count per
                // second. Zero or less turns timed emission off.
                float emissionRate = emitter.EmissionRate;
				if (emissionRate > 0.0f)
				{
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        ref var emitterContext = ref emitterContexts[emitterIndex];

                        // Duration -1 means no limit. Past Duration, the context stops timed
                        // emission but keeps counting time.
                        emitterContext.ElapsedTime += delta;
                        if (emitter.Duration != -1.0f && emitterContext.ElapsedTime > emitter.Duration)
                        {
                            continue;
                        }

                        // The emit window is a share of the context's LifeTime. For example,
                        // LifeTime 2 with start 0.1 and end 0.5 emits only while ElapsedTime is
                        // from 0.2 up to, but not including, 1.0.
                        float startEmitTime = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                        float endEmitTime = emitter.EndEmitTimePercent * emitterContext.LifeTime;
                        if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime >= endEmitTime)
                        {
                            continue;
                        }

                        // EmitCount carries leftover time between frames. For example, leftover
                        // 0.002, delta 0.016 and interval 0.005 give 0.018. This emits particles
                        // with 0.013, 0.008 and 0.003 seconds of the frame left and carries 0.003
                        // over.
                        float emitterTime = emitterContext.EmitCount + delta;
                        while (emitterTime >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            emitterTime -= emissionRate;

                            // emitterTime * frameTime2 is the leftover as a fraction of the frame:
                            // 0.013 / 0.016 = 0.8125 places the earliest-born particle that far
                            // back toward PrevPosition.
                            InitParticle(random, emitter, ref emitterContext, origin, transform, particles + layer.ParticlesCount, emitterTime * frameTime2);
                            NextKeyFrame(random, emitter, particles + layer.ParticlesCount);

                            // Nasty hack to check for dead particles. If the particle LifeTime is shorter then the
                            // update delta it might have to be deleted immediately.
                            if (ProcessLifeTime(particles + layer.ParticlesCount, emitter.KeyFrames, emitterTime))
                            { 
								// Only a particle still alive after its leftover time is counted.
								// Otherwise ParticlesCount is unchanged, and the next spawn
								// overwrites the slot without a birth context.
								ref var birthContext = ref birthLayer.AddEmitter();
                                birthContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                // The particle is stepped by its leftover time only, and the birth
                                // context's PrevPosition and Position cover that step.
                                StepParticle(emitter, particles + layer.ParticlesCount, emitterTime);
                                birthContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                birthContext.Direction = particles[layer.ParticlesCount].Direction;
                                birthContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                birthContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                birthContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                birthContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                birthContext.Size.X = particles[layer.ParticlesCount].SizeX;
                                birthContext.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
                                // This negative start means a later update adding the same delta
                                // brings the accumulator to the leftover time.
                                birthContext.EmitCount = emitterTime - delta;
                                birthContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                birthContext.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;
                                layer.ParticlesCount++;
                            }
                        }

                        // This is reached only when the cap stopped emission. The modulo drops
                        // whole missed intervals, so 0.012 with interval 0.005 becomes 0.002
                        // instead of a backlog.
                        if (emitterTime >= emissionRate)
                        {
                            emitterTime %= emissionRate;
                        }

                        emitterContext.EmitCount = emitterTime;
                    }
				}
			}
        }

        /// <summary>
        /// Adds the time, then reports whether the particle is still before the start of the
        /// keyframe at KeyFrameIndex, which NextKeyFrame has made the one being approached.
        /// LifeTime 2 and StartTimePercent 0.5 put that boundary at 1 second.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        
		/// <summary>
		/// Applies the per-second rates set by NextKeyFrame, then integrates velocity and position
		/// step by step from the emitter's forces.
		/// </summary>
		protected unsafe void StepParticle(Emitter description, Particle5750856* particle, float timeInSeconds)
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
        
			// Radial and tangential forces need a direction from EmitPosition. A zero offset has
			// none, so they are skipped rather than normalizing a zero vector.
			if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
			{
				Vector2D temp = default;
				Vector2D.Normalize(in particle->Position, out temp);
				// (y, -x) is the normalized offset turned a quarter turn, which gives the
				// tangential direction.
				Vector2D temp2 = new Vector2D(temp.Y, -temp.X);
				temp.X *= particle->RadialAccel;
				temp.Y *= particle->RadialAccel;
				temp2.X *= particle->TangentialAccel;
				temp2.Y *= particle->TangentialAccel;
				force.X = temp.X + temp2.X;
				force.Y = temp.Y + temp2.Y;
			}
        
			force.X += description.Gravity.X;
			force.Y += description.Gravity.Y;
			Vector2D temp1;
			// The magnetic pull grows linearly with the distance from the particle's absolute
			// position to MagneticPoint.
			temp1.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
			temp1.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;
			Vector2D.Add(in force, in temp1, out force);
        
			Vector2D resistance;
			// Air resistance opposes the current velocity in proportion to it.
			resistance.X = -particle->Direction.X * description.AirResistance;
			resistance.Y = -particle->Direction.Y * description.AirResistance;
			Vector2D.Add(in force, in resistance, out force);
        
			particle->Direction.X += force.X * timeInSeconds;
			particle->Direction.Y += force.Y * timeInSeconds;
        
			// Viscosity is applied once per whole millisecond of the step, with the fraction cut
			// off, so 16.7 ms raises it to the 16th power.
			float viscosity = Power(description.Viscosity, (int)(timeInSeconds * 1000f));
			particle->Direction.X *= viscosity;
			particle->Direction.Y *= viscosity;
			
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			// Wind moves the position directly and never enters the velocity, so drag and
			// viscosity do not slow it.
			particle->Position.X += description.Wind.X * timeInSeconds;
			particle->Position.Y += description.Wind.Y * timeInSeconds;
        
			// RenderPosition is rebuilt from EmitPosition and Position on each step, so the blend
			// below does not build up across frames.
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        
			// The blend factor grows with age: at half the lifetime with BlendAlphaMultiplier 1,
			// it is 0.5.
			float blendAlphaMultiplier = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, blendAlphaMultiplier, out particle->RenderPosition);
        }
        
		/// <summary>
		/// Moves the particle from the keyframe at KeyFrameIndex to the next one. It sets
		/// per-second rates that carry the current values to the next keyframe's values, with
		/// variance, by that keyframe's start time.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle5750856* particle)
        {
			// At the last keyframe a looping particle restarts its keyframe sequence and its
			// elapsed time; otherwise it reports that it is finished. A particle with no lifetime
			// ends even with Loopback.
			if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
			{
				if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0.0f)
				{
					return false;
				}
            
				// A restart keeps the current color, size, rotation and frame. Only the index and
				// clock go back, so the next move starts from where the particle is.
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0f;
            }

			ref var keyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
			// The flags come from the keyframe being left and choose which values move toward the
			// next one.
			var flags = keyFrame.UpdateFlags;
            particle->KeyFrameIndex++;

			float frameTime;
			float randomVariance;

			ref var nextKeyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // frameTime is the inverse of the seconds left until the next keyframe. LifeTime 2,
            // StartTimePercent 0.5 and ElapsedTime 0.2 give 1 / 0.8 = 1.25, so a color going from
            // 0.2 to 1.0 changes by 1.0 per second.
            frameTime = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			// A channel draws a random number only when its flag is set, so the flags decide how
			// much of the random sequence each call uses. Channels whose flag is clear stay fixed.
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				randomVariance = 1.0f - random.NextFloat() * 2.0f;
				float nextColorR = nextKeyFrame.Color.R;
				particle->DeltaColorR = (nextColorR + nextKeyFrame.ColorVariance.R * randomVariance - particle->ColorR) * frameTime;
			}
			else
			{
				particle->DeltaColorR = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				randomVariance = 1.0f - random.NextFloat() * 2.0f;
				float nextColorG = nextKeyFrame.Color.G;
				particle->DeltaColorG = (nextColorG + nextKeyFrame.ColorVariance.G * randomVariance - particle->ColorG) * frameTime;
			}
			else
			{
				particle->DeltaColorG = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				randomVariance = 1.0f - random.NextFloat() * 2.0f;
				float nextColorB = nextKeyFrame.Color.B;
				particle->DeltaColorB = (nextColorB + nextKeyFrame.ColorVariance.B * randomVariance - particle->ColorB) * frameTime;
			}
			else
			{
				particle->DeltaColorB = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				randomVariance = 1.0f - random.NextFloat() * 2.0f;
				float nextColorA = nextKeyFrame.Color.A;
				particle->DeltaColorA = (nextColorA + nextKeyFrame.ColorVariance.A * randomVariance - particle->ColorA) * frameTime;
			}
			else
			{
				particle->DeltaColorA = 0.0f;
			}

			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				randomVariance = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * randomVariance - particle->SizeX) * frameTime;
			}
			else
			{
				particle->DeltaSizeX = 0.0f;
			}

			if ((flags & ParticlesFlags.Rotate) != 0)
			{
				randomVariance = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * randomVariance - particle->Rotate) * frameTime;
			}
			else
			{
				particle->DeltaRotate = 0.0f;
			}

			// This draw happens whatever the Frame flag is. With the flag set, FrameSpeed becomes
			// the rate needed to reach the next frame; without it, FrameSpeed is drawn again from
			// the emitter's FrameSpeed and variance.
			randomVariance = 1.0f - random.NextFloat() * 2.0f;
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * randomVariance - particle->Frame) * frameTime;
			}
			else
			{
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomVariance;
			}
        
			return true;
        }
    }
}
