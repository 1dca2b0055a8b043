/*
 * Runs one layer of a particle system for each frame: it ages and moves the layer's particles
 * along their keyframes, retires the ones that finish, and spawns new ones from the layer's
 * emitter contexts. Update drives the work. Each live particle is advanced by ProcessLifeTime and
 * StepParticle, and when it passes a keyframe NextKeyFrame either sets new per-second deltas or
 * reports that none remain. Update treats birth-layer context i as tied to particle i, so that
 * particle's state feeds the context. Each retired particle seeds a new death-layer context. New
 * particles come from per-context bursts and from the emission rate; InitParticle builds each one
 * and NextKeyFrame gives it its first deltas.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater2128070127 : LayerUpdater
	{
		/// <summary>
		/// Byte size of one particle record; Update reads the layer's byte buffer as an array of
		/// records of this size.
		/// </summary>
		public override unsafe int ParticleSize { get =>sizeof(Particle14139464); }

		/// <summary>
		/// Fills one particle slot in place from emitter base values plus random variance; callers
		/// then run NextKeyFrame to set its first deltas. delta is a fraction of the way back from
		/// the context's current position toward its previous one, so spawns can be spread along
		/// the context's path.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
	    {
	        Vector2D point = default;
	        Vector2D position;
	        ref Emitter emitter = ref layer.Emitter;
	        // Maps a random t to 1 - 2t, so a t between 0 and 1 gives a factor from 1 down to -1;
	        // base plus variance times this factor is the pattern used throughout. Example:
	        // LifeTime 2, variance 0.5, t 0.75 gives a factor of -0.5 and a lifetime of 1.75.
	        float rnd = 1.0f - (random.NextFloat() * 2.0f);

	        particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rnd;
	        particle->KeyFrameIndex = 0;
	        particle->ElapsedTime = 0;

	        Vector2D delta1 = default;
	        // Example: Position (10,0), PrevPosition (0,0), delta 0.25 gives (-10,0) times 0.25,
	        // which is (-2.5,0), so EmitPosition is (7.5,0); a delta of 0 uses the current
	        // position.
	        Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta1);
	        Vector2D.Multiply(in delta1, delta, out delta1);
	        Vector2D.Add(in emitterContext.Position, in delta1, out particle->EmitPosition);

	        // Yields the offset inside the emitter shape; the lines that follow add positional
	        // jitter and shift the offset by EmitterPosition minus origin.
	        layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);

	        // point.X and point.Y are kept because the colour-mask lookup below reuses them, so a
	        // particle's jitter and its mask pixel come from the same random values.
	        point.X = random.NextFloat();
	        position.X += (point.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
	        position.X += emitter.EmitterPosition.X - origin.X;

	        point.Y = random.NextFloat();
	        position.Y += (point.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
	        position.Y += emitter.EmitterPosition.Y - origin.Y;

	        // Position is stored relative to EmitPosition and passes through the transform's four
	        // coefficients as a 2x2 linear map with no translation term.
	        particle->Position.X = transform.A * position.X + transform.B * position.Y;
	        particle->Position.Y = transform.C * position.X + transform.D * position.Y;

	        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
	        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

	        // The launch direction is built from the offset before the transform, shifted by
	        // DirectionOrigin.
	        position.X += emitter.DirectionOrigin.X;
	        position.Y += emitter.DirectionOrigin.Y;

	        // Normalising a zero vector is skipped; the direction then stays zero, speed has no
	        // effect, and only inherited motion moves the particle.
	        if (position.X != 0.0f || position.Y != 0.0f)
	        {
	            Vector2D.Normalize(in position, out position);
	        }

	        particle->Direction.X = transform.A * position.X + transform.B * position.Y;
	        particle->Direction.Y = transform.C * position.X + transform.D * position.Y;

	        rnd = 1.0f - (random.NextFloat() * 2.0f);

	        float speed = emitter.Speed + emitter.SpeedVariance * rnd;

	        particle->Direction.X *= speed;
	        particle->Direction.Y *= speed;

	        rnd = 1.0f - (random.NextFloat() * 2.0f);

	        particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rnd;

	        rnd = 1.0f - (random.NextFloat() * 2.0f);

	        particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rnd;

	        // Adds a share of the context's own direction; a SpeedInheritance of 0 ignores it and
	        // 1 adds it fully.
	        particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
	        particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

	        // Turns the 0..1 random values into pixel indices; using size minus one maps 1 to the
	        // last column. Example: width 64 and point.X 0.5 give (int)31.5, which is 31.
	        int x = (int)(point.X * (emitter.ColorMaskImageSize.Width - 1));
	        int y = (int)(point.Y * (emitter.ColorMaskImageSize.Height - 1));

	        uint* dataPtr = (uint*)emitter.ColorMaskImage;
	        // Row-major addressing with one 32-bit value per pixel.
	        dataPtr += x + y * emitter.ColorMaskImageSize.Width;

	        Color pixel;
	        pixel.Argb = *dataPtr;

	        ColorF maskColor;
	        // 0.003921569 is about 1/255, which scales each 0..255 channel into 0..1; a channel
	        // value of 128 gives about 0.502.
	        maskColor.R = pixel.R * 0.003921569f;
	        maskColor.G = pixel.G * 0.003921569f;
	        maskColor.B = pixel.B * 0.003921569f;
	        maskColor.A = pixel.A * 0.003921569f;

			rnd = 1.0f - (random.NextFloat() * 2.0f);

	        // Each channel is keyframe 0's colour times the mask, then blended with the context
	        // colour by ColorInheritance, then given variance. Example: colour 1, mask 0.5,
	        // inheritance 0.25, context 0.8 gives 0.5 * 0.75 + 0.2 = 0.575 before variance. The
	        // mask is stored so NextKeyFrame can scale later targets by it.
	        particle->ColorR = layer.KeyFrames[0].Color.R;
	        particle->ColorMaskR = maskColor.R;
	        particle->ColorR *= maskColor.R;
	        particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;

	        particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rnd;

			rnd = 1.0f - (random.NextFloat() * 2.0f);

	        particle->ColorG = layer.KeyFrames[0].Color.G;
	        particle->ColorMaskG = maskColor.G;
	        particle->ColorG *= maskColor.G;
	        particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;

	        particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rnd;

			rnd = 1.0f - (random.NextFloat() * 2.0f);

	        particle->ColorB = layer.KeyFrames[0].Color.B;
	        particle->ColorMaskB = maskColor.B;
	        particle->ColorB *= maskColor.B;
	        particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;

	        particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rnd;

			rnd = 1.0f - (random.NextFloat() * 2.0f);

	        particle->ColorA = layer.KeyFrames[0].Color.A;
	        particle->ColorMaskA = maskColor.A;
	        particle->ColorA *= maskColor.A;
	        particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;

	        particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rnd;

	        rnd = 1.0f - (random.NextFloat() * 2.0f);

			// Size uses only the X component, with the same inheritance blend as colour.
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rnd;
			// RenderSizeX is the value copied into child contexts; StepParticle keeps it equal to
			// SizeX.
			particle->RenderSizeX = particle->SizeX;

	        rnd = 1.0f - (random.NextFloat() * 2.0f);

			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * rnd;

	        rnd = 1.0f - (random.NextFloat() * 2.0f);

			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rnd;

	        rnd = 1.0f - (random.NextFloat() * 2.0f);

	        // NextKeyFrame overwrites this FrameSpeed right away, either with a rate toward the
	        // target frame or with a fresh roll.
	        particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
	   }

	//	======================================================================================

		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
	    {
	        // frameTime is in milliseconds; 16 ms becomes 0.016 s, and invDeltaTime is then 62.5.
	        var deltaTime = frameTime * 0.001f;
	        var invDeltaTime = 1.0f / deltaTime;

			layer.ElapsedTime += deltaTime;

	        // Pinning keeps the raw particle pointers valid for the whole update, including every
	        // spawn written at particles + ParticlesCount.
	        fixed (byte* dataPtr = layer.ParticlesData)
	        {
				Particle14139464* particles = (Particle14139464*)dataPtr;

				Layer birthLayer = layer.BirthLayer;
				Layer deathLayer = layer.DeathLayer;

				PhysicsEnvironmentContext physContext;
	            physContext.ElapsedTime = layer.ElapsedTime;

				// Gravity and wind are scaled once per frame into physContext, which every
				// StepParticle call in this update shares.
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, &physContext);

	  //      -  Update particles and emit birth and death particles -
				for (int i1 = 0; i1 < layer.ParticlesCount; i1++)
	            {
					Particle14139464* particle = &particles[i1];

					// True while the particle is still short of its current target keyframe; only
					// then is physics applied.
					if (ProcessLifeTime(particle, layer.KeyFrames, deltaTime))
	                {
	                    StepParticle(in layer.PhysicsEnvironment, &physContext, particle, deltaTime);
	                }
	                else
	                {
						// The particle has reached its target keyframe. NextKeyFrame either moves
						// on to the next segment, and the same slot is processed again, or returns
						// false, and the particle is retired.
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle))
	                    {
	                        // Retiring drops the tied birth context and starts a death-layer
	                        // context seeded from the particle's final state.
	                        birthLayer.RemoveEmitter(i1);
	                        ref EmitterContext emitter = ref deathLayer.AddEmitter();
	                        emitter.Position = particle->RenderPosition;
	                        emitter.PrevPosition = emitter.Position;
	                        emitter.Direction = particle->Direction;
							emitter.Color.R = particle->ColorR;
							emitter.Color.G = particle->ColorG;
							emitter.Color.B = particle->ColorB;
							emitter.Color.A = particle->ColorA;
							emitter.Size.X = particle->RenderSizeX;
	                        // The burst loop, when the death layer is updated, emits this many
	                        // particles from the new context.
	                        emitter.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
	                        emitter.EmitCount = 0.0f;
	                        emitter.LifeTime = particle->LifeTime;
	                        // Float.MinValue marks an emitter that lost the probability roll: its
	                        // elapsed time stays below zero, which the rate loop skips, so it
	                        // never emits by rate.
	                        emitter.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
	                        // Swap-remove: the last particle is copied into this slot, and the
	                        // i1-- below makes the loop process the moved particle at the same
	                        // index.
	                        layer.ParticlesCount--;
	                        *particle = particles[layer.ParticlesCount];
	                    }
						else
						{
							// Undoes the time ProcessLifeTime just added, so the retry adds it
							// once against the new target. Example: age 0.99, step 0.02, target
							// 1.0: 1.01 fails, the age goes back to 0.99, and the retry reaches
							// 1.01 against the next keyframe. After a loopback the age reset to 0
							// becomes -0.02 and returns to 0.
							particle->ElapsedTime -= deltaTime;
						}
	                    i1--;
	                    continue;
	                }

	                // The survivor's birth context follows it; PrevPosition keeps last frame's
	                // spot so InitParticle can interpolate between the two.
	                ref EmitterContext birthEmitter = ref birthLayer.EmitterContexts[i1];
	                birthEmitter.PrevPosition = birthEmitter.Position;
	                birthEmitter.Position = particle->RenderPosition;
	                birthEmitter.Direction = particle->Direction;
					birthEmitter.Color.R = particle->ColorR;
					birthEmitter.Color.G = particle->ColorG;
					birthEmitter.Color.B = particle->ColorB;
					birthEmitter.Color.A = particle->ColorA;
					birthEmitter.Size.X = particle->RenderSizeX;
	            }

	            // Called once before any Emit call in this frame.
	            layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

	            EmitterContext[] layerEmitters = layer.EmitterContexts;
	            // The limit is capped at buffer capacity so that every write at particles +
	            // ParticlesCount stays inside the buffer.
	            uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

	            if (particleLimit > layer.Capacity)
	            {
	                particleLimit = layer.Capacity;
	            }

	    //      -  Emit birth particles -

	            for (int i1 = 0; i1 < layer.EmittersCount; i1++)
	            {
	                ref EmitterContext emitterContext = ref layerEmitters[i1];

	                // Burst emission: each context releases its remaining EmitParticleCount
	                // immediately; if the limit stops it, the rest stays for a later frame.
	                while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
	                {
	                    // A delta of 0 places burst particles at the context's current position,
	                    // and they get no physics step this frame.
	                    InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, 0.0f);
	                    // Moves from keyframe 0 toward keyframe 1 and sets the deltas; the return
	                    // value is not checked here.
	                    NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

	                    // The birth context is appended together with the particle, which keeps
	                    // the index pairing used above.
	                    ref EmitterContext emitter = ref birthLayer.AddEmitter();

	                    emitter.Position = particles[layer.ParticlesCount].RenderPosition;
	                    emitter.PrevPosition = emitter.Position;
	                    emitter.Direction = particles[layer.ParticlesCount].Direction;
						emitter.Color.R = particles[layer.ParticlesCount].ColorR;
						emitter.Color.G = particles[layer.ParticlesCount].ColorG;
						emitter.Color.B = particles[layer.ParticlesCount].ColorB;
						emitter.Color.A = particles[layer.ParticlesCount].ColorA;
						emitter.Size.X = particles[layer.ParticlesCount].RenderSizeX;

						emitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
	                    emitter.EmitCount = 0.0f;
	                    emitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
	                    emitter.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

	                    layer.ParticlesCount++;
	                    emitterContext.EmitParticleCount--;
	                }
	            }

	    //      -  Emit particles -

	            ref EmitterEnvironment emitterEnv = ref layer.EmitterEnvironment;
				// EmissionRate is compared against accumulated seconds, so it is the time between
				// emissions per context. Example: rate 0.05, carried-over time 0.02 and step 0.04
				// give 0.06, so one particle is emitted and 0.01 is left.
				float emissionRate = emitterEnv.EmissionRate;
	            if (emissionRate > 0.0f)
	            {
	                for (int i1 = 0; i1 < layer.EmittersCount; i1++)
	                {
	                    ref EmitterContext emitterContext = ref layerEmitters[i1];

	                    var elapsedTime = emitterContext.ElapsedTime += deltaTime;
	                    // A context that failed its probability roll never emits over time.
	                    if (elapsedTime < 0) continue;

	                    // A Duration of -1 means no limit; otherwise the context stops emitting
	                    // once its age passes Duration.
	                    if (emitterEnv.Duration == -1 || elapsedTime <= emitterEnv.Duration)
	                    {
	                        // An optional window given as fractions of the context's LifeTime; the
	                        // values 0 and 1 skip the check. Example: LifeTime 2 with 0.25..0.5
	                        // emits only between 0.5 s and 1.0 s of age.
	                        if (emitterEnv.StartEmitTimePercent != 0.0f || emitterEnv.EndEmitTimePercent != 1.0f)
	                        {
	                            float startEmitTime = emitterEnv.StartEmitTimePercent * emitterContext.LifeTime;
	                            float endEmitTime = emitterEnv.EndEmitTimePercent * emitterContext.LifeTime;

	                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
	                            {
	                                continue;
	                            }
	                        }

	                        // EmitCount carries unused time over from frame to frame.
	                        float emitDelay = emitterContext.EmitCount + deltaTime;

	                        while (emitDelay >= emissionRate && layer.ParticlesCount < particleLimit)
	                        {
	                            // After the subtraction, emitDelay is how long before the end of
	                            // the frame this particle was born; times invDeltaTime, it places
	                            // the particle back along the context's path.
	                            emitDelay -= emissionRate;

	                            InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, emitDelay * invDeltaTime);
	                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

								// Ages the new particle by emitDelay and advances keyframes as
								// needed. If NextKeyFrame runs out first, the particle is not
								// counted and its slot is reused by the next spawn.
								bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitDelay);
								while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
									kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
								if (kept)
								{
									ref EmitterContext emitter = ref birthLayer.AddEmitter();

									// PrevPosition takes the birth spot before the step, and
									// Position takes the spot after it, so the child context's
									// first interpolation covers this partial step.
									emitter.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

									StepParticle(in layer.PhysicsEnvironment, &physContext, particles + layer.ParticlesCount, emitDelay);

									emitter.Position = particles[layer.ParticlesCount].RenderPosition;
									emitter.Direction = particles[layer.ParticlesCount].Direction;
									emitter.Color.R = particles[layer.ParticlesCount].ColorR;
									emitter.Color.G = particles[layer.ParticlesCount].ColorG;
									emitter.Color.B = particles[layer.ParticlesCount].ColorB;
									emitter.Color.A = particles[layer.ParticlesCount].ColorA;
									emitter.Size.X = particles[layer.ParticlesCount].RenderSizeX;

									emitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
									// Starts negative; for example 0.01 - 0.016 = -0.006, so a
									// later addition of one full 0.016 step leaves exactly the
									// 0.01 s the child has existed.
									emitter.EmitCount = emitDelay - deltaTime;
									emitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
									emitter.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

									layer.ParticlesCount++;
								}
							}
	                            // When the particle limit stops the loop, the leftover time is
	                            // wrapped so it cannot pile up; 0.13 % 0.05 leaves 0.03.
	                            if (emitDelay >= emissionRate)
	                            {
	                                emitDelay %= emissionRate;
	                            }

	                        emitterContext.EmitCount = emitDelay;
	                    }
	                }
	            }
	        }
	    }

	//	======================================================================================

	    protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
	    {
	        // The current keyframe index points at the segment's target, so the particle is in
	        // range while its age is below that keyframe's StartTimePercent times LifeTime; with
	        // LifeTime 2 and 0.5, until 1.0 s.
	        particle->ElapsedTime += timeInSeconds;

	        return (particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
	    }

	    protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
	    {
	        Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
	        Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
	    }

	    /// <summary>
	    /// Applies the per-second deltas set by NextKeyFrame, then integrates motion. Velocity is
	    /// updated first and position then uses the new velocity.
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

	        Vector2D force = Vector2D.Zero;
			Vector2D normal = default, tangent, forceFromMagnet, airResistance;

		    Vector2D temp1 = default;

	        // Radial and tangential forces use Position relative to EmitPosition; the tangent (y,
	        // -x) is the normal turned a quarter turn. An exact zero offset has no direction, so
	        // both forces are skipped.
	        if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
	        {
	            Vector2D.Normalize(in particle->Position, out normal);

	            tangent = new Vector2D(normal.Y, -normal.X);

	            normal.X *= particle->RadialAccel;
	            normal.Y *= particle->RadialAccel;
	            tangent.X *= particle->TangentialAccel;
	            tangent.Y *= particle->TangentialAccel;

	            force.X = normal.X + tangent.X;
	            force.Y = normal.Y + tangent.Y;
	        }

	        force.X += context->Gravity.X;
	        force.Y += context->Gravity.Y;

	        // The magnet pull grows linearly with the distance from the particle's absolute
	        // position, EmitPosition plus Position, to MagneticPoint.
	        forceFromMagnet.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
	        forceFromMagnet.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
	        Vector2D.Add(in force, in forceFromMagnet, out force);

	        // Drag is proportional to the current velocity and opposes it.
	        airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
	        airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
	        Vector2D.Add(in force, in airResistance, out force);

	        particle->Direction.X += force.X * timeInSeconds;
	        particle->Direction.Y += force.Y * timeInSeconds;
	        particle->Position.X += particle->Direction.X * timeInSeconds;
	        particle->Position.Y += particle->Direction.Y * timeInSeconds;
	        // Wind shifts position directly and never enters velocity, so drag does not act on it.
	        particle->Position.X += context->Wind.X * timeInSeconds;
	        particle->Position.Y += context->Wind.Y * timeInSeconds;

	        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
	        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

	        // The pull toward BlendPosition grows with the particle's life fraction; at half its
	        // life with a multiplier of 0.5 the weight is 0.25.
	        float blendAlpha = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;

	        Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);

	        // The Bezier offset is added only to RenderPosition; Position is unchanged, so the
	        // offset does not build up from step to step.
	        float t = particle->ElapsedTime / particle->LifeTime;

	        Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, t, out temp1);

	        Vector2D.Add(in particle->RenderPosition, in temp1, out particle->RenderPosition);
	    }

	//	======================================================================================

	    protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle)
	    {
            // At the last keyframe the particle loops back to keyframe 0 only when Loopback is
            // set, there are at least two keyframes and LifeTime is positive; otherwise false
            // tells the caller to retire or drop it.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;

            }

            // Update flags come from the keyframe being left, before the index increment, while
            // targets come from the keyframe being entered.
            ref KeyFrame2 next = ref keyframes[particle->KeyFrameIndex];
			ParticlesFlags next_updateFlags = next.UpdateFlags;

            particle->KeyFrameIndex++;

            float invKeyFrameTime;
            float rnd;

            ref KeyFrame2 frame = ref keyframes[particle->KeyFrameIndex];

            // The reciprocal of the seconds left until the target keyframe, so each delta reaches
            // its target just then. Example: LifeTime 2, StartTimePercent 0.75, age 1.0 gives
            // 1/0.5 = 2, and red going from 0.2 to 0.8 moves at 1.2 per second.
            invKeyFrameTime = 1.0f / ((frame.StartTimePercent * particle->LifeTime) - particle->ElapsedTime);

            if ((next_updateFlags & ParticlesFlags.ColorR) != 0)
            {
                rnd = 1.0f - (random.NextFloat() * 2.0f);

                // The target is scaled by the stored mask, so the mask applies at every keyframe
                // and not only at spawn.
                float direction = frame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = ((direction + frame.ColorVariance.R * rnd) - particle->ColorR) * invKeyFrameTime;
            }
            else
            {
                // With the flag clear the channel is held at its current value for this segment.
                particle->DeltaColorR = 0;
            }

            if ((next_updateFlags & ParticlesFlags.ColorG) != 0)
            {
                rnd = 1.0f - (random.NextFloat() * 2.0f);

                float direction = frame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = ((direction + frame.ColorVariance.G * rnd) - particle->ColorG) * invKeyFrameTime;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((next_updateFlags & ParticlesFlags.ColorB) != 0)
            {
                rnd = 1.0f - (random.NextFloat() * 2.0f);

                float direction = frame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = ((direction + frame.ColorVariance.B * rnd) - particle->ColorB) * invKeyFrameTime;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((next_updateFlags & ParticlesFlags.ColorA) != 0)
            {
                rnd = 1.0f - (random.NextFloat() * 2.0f);

                float direction = frame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = ((direction + frame.ColorVariance.A * rnd) - particle->ColorA) * invKeyFrameTime;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((next_updateFlags & ParticlesFlags.SizeX) != 0)
            {
                rnd = 1.0f - (random.NextFloat() * 2.0f);

                particle->DeltaSizeX = ((frame.Size.X + frame.SizeVariance.X * rnd) - particle->SizeX) * invKeyFrameTime;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((next_updateFlags & ParticlesFlags.Rotate) != 0)
            {
                rnd = 1.0f - (random.NextFloat() * 2.0f);

                particle->DeltaRotate = ((frame.Rotate + frame.RotateVariance * rnd) - particle->Rotate) * invKeyFrameTime;

            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // Drawn in both cases, because each branch below uses it.
            rnd = 1.0f - (random.NextFloat() * 2.0f);

            // With the Frame flag set, FrameSpeed heads toward the target frame; otherwise it is
            // rolled again from the emitter.
            if ((next_updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = ((frame.Frame + frame.FrameVariance * rnd) - particle->Frame) * invKeyFrameTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
            }

            return true;
		}
	}
}
