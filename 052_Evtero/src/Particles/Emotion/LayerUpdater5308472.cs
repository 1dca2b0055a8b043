/*
 * Advances one layer's particles each frame, with the same structure as the other layer updaters
 * but a particle that carries blue, SizeX and an animation frame. Update ages and retires live
 * particles first, then emits new ones per emitter context, banking time and spending EmissionRate
 * seconds per particle. InitParticle seeds a particle from the emitter and keyframe 0, and
 * NextKeyFrame computes linear per-second rates toward the next keyframe. StepParticle applies
 * those rates, advances Frame by FrameSpeed and moves the particle by its speed-scaled Direction
 * with no gravity. Particles sit packed at the front of ParticlesData, and ParticlesCount marks
 * the end.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    using static MathHelper;

    public class LayerUpdater5308472: LayerUpdater
    {
        /// <summary>
        /// Stride used when Update reinterprets ParticlesData as Particle5308424 records.
        /// </summary>
        public override unsafe int ParticleSize => sizeof( Particle5308424 );

        /// <summary>
        /// delta is the particle's leftover time as a fraction of the frame. Draw order is fixed,
        /// and changing it alters every later random value from the same generator state.
        /// </summary>
        protected unsafe void InitParticle( XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5308424* particle, float delta )
        {
            Vector2D t1;

            ref Emitter emitter = ref layer.Emitter;
            // A draw u maps to 1 - 2u, a factor from 1 down to -1 applied to each variance.
            float t = 1f - random.NextFloat() * 2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * t;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D t2 = default;
            // Places the start point back along the emitter's motion: delta 0.5 puts it halfway
            // between the current and previous emitter positions.
            Vector2D.Subtract( in emitterContext.PrevPosition, in emitterContext.Position, out t2 );
            Vector2D.Multiply( in t2, delta, out t2 );
            Vector2D.Add( in emitterContext.Position, in t2, out particle->EmitPosition );

            // The offset plus jitter plus emitter position minus origin goes through the
            // transform's linear part only, keeping Position relative to EmitPosition.
            layer.EmitterFunction.Emit( random, in layer.EmitterFunctionParameters, out Vector2D position );

            t1.X  = random.NextFloat();
            position.X += ( t1.X * 2.0f - 1.0f ) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X  - origin.X;

            t1.Y  = random.NextFloat();
            position.Y += ( t1.Y * 2.0f - 1.0f ) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            // StepParticle keeps this same sum after every move.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            t = 1f - random.NextFloat() * 2.0f;

            // Angle is given in degrees and converted before CosSin.
            CosSin( ToRadians( emitter.Angle + emitter.AngleVariance * t ), out float cos, out float sin );

            particle->Direction.X  = transform.A * cos + transform.B * sin;
            particle->Direction.Y  = transform.C * cos + transform.D * sin;

            t = 1f - random.NextFloat() * 2.0f;

            // Scaling the transformed unit direction by a random speed makes Direction the
            // velocity in units per second; a speed of 50 moves the particle 0.8 units in a 16 ms
            // step.
            float speed = emitter.Speed + emitter.SpeedVariance * t;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            t = 1f - random.NextFloat() * 2.0f;

            particle->ColorB = layer.KeyFrames[ 0 ].Color.B;
            particle->ColorB += layer.KeyFrames[ 0 ].ColorVariance.B * t;
            t = 1f - random.NextFloat() * 2.0f;

            particle->SizeX = layer.KeyFrames[ 0 ].Size.X;
            particle->SizeX += layer.KeyFrames[ 0 ].SizeVariance.X * t;
            t = 1f - random.NextFloat() * 2.0f;

            // Frame starts from keyframe 0 plus variance, and FrameSpeed from the emitter;
            // NextKeyFrame may replace FrameSpeed right after emission.
            particle->Frame = layer.KeyFrames[ 0 ].Frame + layer.KeyFrames[ 0 ].FrameVariance * t;
            t = 1f - random.NextFloat() * 2.0f;

            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * t;
        }

        /// <summary>
        /// frameTime arrives in milliseconds and is turned into seconds. Aging runs before emission
        /// so new particles are stepped only by their leftover time.
        /// </summary>
        public override unsafe void Update( Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime )
        {
            ref Emitter emitter = ref layer.Emitter;
            ref EmitterEnvironment emitterEnv = ref layer.EmitterEnvironment;
            float timeInSeconds = frameTime * 0.001f;
            float frameRate = 1f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // ParticlesData is pinned for the pointer work below.
            fixed( byte* data = layer.ParticlesData )
            {
                Particle5308424* sourceParticles = (Particle5308424 *)data;

                // TransformPhysicsParameters is empty here and StepParticle ignores the context.
                var environmentCtx = stackalloc PhysicsEnvironmentContext[ 1 ];
                environmentCtx->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters( in layer.PhysicsEnvironment, in scale, environmentCtx );

                // Update and remove particles which reached their lifetime
                for( int i = 0; i < layer.ParticlesCount; i++ )
                {
                    // True while the particle's clock is still short of its target keyframe's
                    // start time.
                    if( ProcessLifeTime( &sourceParticles[ i ], layer.KeyFrames, timeInSeconds ) )
                        StepParticle( in layer.PhysicsEnvironment, environmentCtx, &sourceParticles[ i ], timeInSeconds );
                    else
                    {
                        // A finished particle is replaced by the last one, so order changes. A
                        // looped particle restarts from ElapsedTime 0 and loses any time beyond
                        // the final keyframe.
                        if( !NextKeyFrame( random, in emitter, layer.KeyFrames, &sourceParticles[ i ] ) )
                        {
                            //Last one is placed instead of a removed one
                            layer.ParticlesCount--;
                            sourceParticles[ i ] = sourceParticles[ layer.ParticlesCount ];
                        }
                        else
                        {
                            sourceParticles[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare( in layer.EmitterFunctionParameters );

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // The emission cap never exceeds Capacity, the buffer's particle count.
                uint maxParticles = ( uint )layer.EmitterEnvironment.ParticleLimit;

                if( maxParticles > layer.Capacity )
                    maxParticles = layer.Capacity;

                // Generate new particles
                float emissionRate = emitterEnv.EmissionRate;

                // A non-positive interval disables emission entirely; live particles still age
                // above.
                if( emissionRate > 0f )
                {
                    for( int e = 0; e < layer.EmittersCount; e++ )
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[ e ];
                        float timeElapsed = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if( timeElapsed < 0 )
                            continue;

                        // Duration -1 means the context emits indefinitely.
                        if( emitterEnv.Duration != -1f && timeElapsed > emitterEnv.Duration )
                            continue;

                        // The check runs only when the window is narrower than the full 0 to 1
                        // range. Skipped contexts keep their EmitCount, so no time builds up while
                        // outside the window.
                        if( emitterEnv.StartEmitTimePercent != 0f || emitterEnv.EndEmitTimePercent != 1f )
                        {
                            float minTimeAllowed = emitterEnv.StartEmitTimePercent * emitterContext.LifeTime;
                            float maxTimeAllowed = emitterEnv.EndEmitTimePercent * emitterContext.LifeTime;

                            if( emitterContext.ElapsedTime < minTimeAllowed || emitterContext.ElapsedTime > maxTimeAllowed )
                                continue;
                        }

                        // Banked time plus this frame's time; each full interval yields one
                        // particle, with earlier ones keeping more leftover time.
                        float rate = emitterContext.EmitCount + timeInSeconds;
                        while( rate >= emissionRate && layer.ParticlesCount < maxParticles )
                        {
                            rate -= emissionRate;

                            Particle5308424* particle = &sourceParticles[ layer.ParticlesCount ];

                            // rate at this point is how long the particle has existed this frame.
                            InitParticle( random, layer, ref emitterContext, in origin, transform, particle, rate * frameRate );
                            // Unchecked: with one keyframe it fails and leaves index 0 for the
                            // lifetime check.
                            NextKeyFrame( random, in emitter, layer.KeyFrames, particle );

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particle, layer.KeyFrames, rate);
                            while (!kept && NextKeyFrame( random, in emitter, layer.KeyFrames, particle ))
                                kept = ProcessLifeTime(particle, layer.KeyFrames, 0);
                            if( kept )
                            {
                                StepParticle( in layer.PhysicsEnvironment, environmentCtx, particle, rate );
                                layer.ParticlesCount++;
                            }
                        }

                        // Trims a backlog left when the cap stopped emission, so a full layer does
                        // not later emit many particles in one frame.
                        if( rate >= emissionRate )
                            rate %= emissionRate;
                        emitterContext.EmitCount = rate;
                    }
                }
            }
        }

        /// <summary>
        /// Only adds time and compares. Advancing the keyframe is left to NextKeyFrame.
        /// </summary>
        protected unsafe bool ProcessLifeTime( Particle5308424* particle, KeyFrame2[] keyFrames, float timeInSeconds )
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < ( keyFrames[ particle->KeyFrameIndex ].StartTimePercent * particle->LifeTime );
        }

        protected unsafe void TransformPhysicsParameters( in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context )
        {
        }

        /// <summary>
        /// Linear ramps for blue and size, then frame animation, then semi-implicit motion with
        /// velocity before position; gravity is zero.
        /// </summary>
        protected unsafe void StepParticle( in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5308424* particle, float timeInSeconds )
        {
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            particle->RenderSizeX = particle->SizeX;

            // Frame grows by FrameSpeed per second, so with FrameSpeed 12, a 0.5 s step adds 6
            // frames.
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D gravity = Vector2D.Zero;
            particle->Direction.X += gravity.X * timeInSeconds;
            particle->Direction.Y += gravity.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Fails only at the last keyframe when loopback is off, there are fewer than two
        /// keyframes, or LifeTime is not positive. Looping resets the index and clock but keeps the
        /// current values.
        /// </summary>
        protected unsafe bool NextKeyFrame( XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5308424* particle )
        {
            if( particle->KeyFrameIndex >= ( keyframes.Length - 1 ) )
            {
                if( !emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0 )
                    return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 keyframe = ref keyframes[ particle->KeyFrameIndex ];
            // Flags come from the departing keyframe, and unflagged fields get a rate of 0.
            ParticlesFlags updateFlags = keyframe.UpdateFlags;
            particle->KeyFrameIndex++;

            float handler, norm;

            ref KeyFrame2 nextKeyFrame = ref keyframes[ particle->KeyFrameIndex ];

            // Rate factor: one over the seconds left before the next keyframe starts. A field then
            // moves its whole difference by then.
            handler = 1f / ( nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime );

            // Field updates
            if( ( updateFlags & ParticlesFlags.ColorB ) != 0 )
            {
                norm = 1f - random.NextFloat() * 2f;
                float ctrl = nextKeyFrame.Color.B;
                particle->DeltaColorB = ( ctrl + nextKeyFrame.ColorVariance.B * norm - particle->ColorB ) * handler;
            }
            else
                particle->DeltaColorB = 0f;

            if( ( updateFlags & ParticlesFlags.SizeX ) != 0 )
            {
                norm = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = ( nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * norm - particle->SizeX ) * handler;
            }
            else
                particle->DeltaSizeX = 0f;

            // Drawn whether or not the Frame flag is set, so the random sequence consumed here
            // does not depend on that flag.
            norm = 1f - random.NextFloat() * 2f;

            // With the flag, FrameSpeed is set to reach the target frame exactly at the next
            // keyframe: going from frame 2 to frame 8 over 0.5 s gives 12 frames per second.
            // Without it, a fresh random emitter speed is used.
            if( ( updateFlags & ParticlesFlags.Frame ) != 0 )
                particle->FrameSpeed = ( ( nextKeyFrame.Frame + nextKeyFrame.FrameVariance * norm ) - particle->Frame ) * handler;
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * norm;
            return true;
        }
    }
}
