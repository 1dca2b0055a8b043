/*
 * Runs one layer's particles each frame. Update first ages the live particles, moves each on
 * through the layer's keyframes and drops those that finish, then emits new ones from each emitter
 * context at a fixed time interval. Particles are held in the layer's byte buffer, viewed as an
 * array of Particle1277960, packed at the front with ParticlesCount marking the end. InitParticle
 * fills a new particle from the emitter and keyframe 0. NextKeyFrame sets per-second rates that
 * carry green, blue, alpha and SizeX linearly to the next keyframe's values, and StepParticle
 * applies those rates and moves the particle along Direction. Gravity is zero here, so each
 * particle moves in a straight line.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    using static MathHelper;

    public class LayerUpdater1277976: LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle, the same stride Update uses when it casts ParticlesData to
        /// Particle1277960*.
        /// </summary>
        public override unsafe int ParticleSize => sizeof( Particle1277960 );

        /// <summary>
        /// Fills a new particle in place. delta is the share of the frame the particle has already
        /// lived, used to place it back along the emitter's path. Random draws happen in a fixed
        /// order, so adding or moving one shifts every later value taken from the same generator
        /// state.
        /// </summary>
        protected unsafe void InitParticle( XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1277960* particle, float delta )
        {
            Vector2D t1;

            ref Emitter emitter = ref layer.Emitter;
            // t = 1 - 2u gives 1 at u = 0 and -1 at u = 1, so each variance spreads evenly on both
            // sides of its base value.
            float t = 1f - random.NextFloat() * 2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * t;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D t2 = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta. With a 16 ms frame and
            // 4 ms of leftover time, delta is 0.25, so the particle starts a quarter of the way
            // back toward last frame's emitter position instead of every particle stacking on the
            // current one.
            Vector2D.Subtract( in emitterContext.PrevPosition, in emitterContext.Position, out t2 );
            Vector2D.Multiply( in t2, delta, out t2 );
            Vector2D.Add( in emitterContext.Position, in t2, out particle->EmitPosition );

            // The emitter function's offset gets jitter and the emitter's position relative to
            // origin added to it. The 2x2 transform then rotates or scales the sum with no
            // translation, so Position stays relative to EmitPosition.
            layer.EmitterFunction.Emit( random, in layer.EmitterFunctionParameters, out Vector2D position );

            t1.X  = random.NextFloat();
            position.X += ( t1.X * 2.0f - 1.0f ) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X  - origin.X;

            t1.Y  = random.NextFloat();
            position.Y += ( t1.Y * 2.0f - 1.0f ) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            // RenderPosition is always EmitPosition + Position, and StepParticle rebuilds it the
            // same way after each move.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            t = 1f - random.NextFloat() * 2.0f;

            // Angle is in degrees. There is no speed factor here, so the transformed unit vector
            // for that angle is used directly as the velocity per second.
            CosSin( ToRadians( emitter.Angle + emitter.AngleVariance * t ), out float cos, out float sin );

            particle->Direction.X  = transform.A * cos + transform.B * sin;
            particle->Direction.Y  = transform.C * cos + transform.D * sin;

            t = 1f - random.NextFloat() * 2.0f;

            // Starting values are keyframe 0 plus variance. The NextKeyFrame call that follows
            // emission sets the rates toward keyframe 1.
            particle->ColorG = layer.KeyFrames[ 0 ].Color.G;
            particle->ColorG += layer.KeyFrames[ 0 ].ColorVariance.G * t;
            t = 1f - random.NextFloat() * 2.0f;

            particle->ColorB = layer.KeyFrames[ 0 ].Color.B;
            particle->ColorB += layer.KeyFrames[ 0 ].ColorVariance.B * t;
            t = 1f - random.NextFloat() * 2.0f;

            particle->ColorA = layer.KeyFrames[ 0 ].Color.A;
            particle->ColorA += layer.KeyFrames[ 0 ].ColorVariance.A * t;
            t = 1f - random.NextFloat() * 2.0f;

            particle->SizeX = layer.KeyFrames[ 0 ].Size.X;
            particle->SizeX += layer.KeyFrames[ 0 ].SizeVariance.X * t;
        }

        /// <summary>
        /// frameTime is in milliseconds. Live particles are advanced before any emission, and new
        /// particles are appended after them, so the first loop never touches a particle created
        /// this frame.
        /// </summary>
        public override unsafe void Update( Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime )
        {
            ref Emitter emitter = ref layer.Emitter;
            ref EmitterEnvironment emitterEnv = ref layer.EmitterEnvironment;
            float timeInSeconds = frameTime * 0.001f;
            float frameRate = 1f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // Pinning ParticlesData keeps every raw particle pointer valid for the whole update.
            fixed( byte* data = layer.ParticlesData )
            {
                Particle1277960* sourceParticles = (Particle1277960 *)data;

                // One context is shared by every StepParticle call this frame. In this updater
                // TransformPhysicsParameters is empty and StepParticle does not read the context.
                var environmentCtx = stackalloc PhysicsEnvironmentContext[ 1 ];
                environmentCtx->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters( in layer.PhysicsEnvironment, in scale, environmentCtx );

                // Update and remove particles which reached their lifetime
                for( int i = 0; i < layer.ParticlesCount; i++ )
                {
                    // After NextKeyFrame, KeyFrameIndex points at the keyframe being moved toward,
                    // so true means the particle has not yet reached that keyframe's start.
                    if( ProcessLifeTime( &sourceParticles[ i ], layer.KeyFrames, timeInSeconds ) )
                        StepParticle( in layer.PhysicsEnvironment, environmentCtx, &sourceParticles[ i ], timeInSeconds );
                    else
                    {
                        // Removal swaps the last particle into slot i, so particle order is not
                        // kept. When loopback restarts a particle, its ElapsedTime becomes 0, the
                        // subtraction makes it -timeInSeconds and the re-pass brings it back to 0,
                        // so time past the last keyframe is dropped.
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
                        // Reprocesses slot i: either the swapped-in particle or the same particle
                        // against its new keyframe, whose time was taken back above so it is added once.
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare( in layer.EmitterFunctionParameters );

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // The cap is the smaller of the environment limit and Capacity, so the write index
                // for new particles stays below Capacity.
                uint maxParticles = ( uint )layer.EmitterEnvironment.ParticleLimit;

                if( maxParticles > layer.Capacity )
                    maxParticles = layer.Capacity;

                // Generate new particles
                float emissionRate = emitterEnv.EmissionRate;

                // EmissionRate acts as seconds between particles: each context banks time in
                // EmitCount and spends emissionRate on each particle. A value of zero or below
                // turns emission off.
                if( emissionRate > 0f )
                {
                    for( int e = 0; e < layer.EmittersCount; e++ )
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[ e ];
                        float timeElapsed = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if( timeElapsed < 0 )
                            continue;

                        // A Duration of -1 means no end. Otherwise a context stops once its own
                        // elapsed time passes Duration.
                        if( emitterEnv.Duration != -1f && timeElapsed > emitterEnv.Duration )
                            continue;

                        // The window is a fraction of the context's LifeTime, and the check is
                        // skipped for the defaults 0 and 1. A skipped context leaves EmitCount
                        // untouched, so time outside the window is not banked.
                        if( emitterEnv.StartEmitTimePercent != 0f || emitterEnv.EndEmitTimePercent != 1f )
                        {
                            float minTimeAllowed = emitterEnv.StartEmitTimePercent * emitterContext.LifeTime;
                            float maxTimeAllowed = emitterEnv.EndEmitTimePercent * emitterContext.LifeTime;

                            if( emitterContext.ElapsedTime < minTimeAllowed || emitterContext.ElapsedTime > maxTimeAllowed )
                                continue;
                        }

                        // Example: an interval of 0.005 s, 0.003 s banked and a 0.016 s frame give
                        // rate 0.019. Three particles come out with leftovers 0.014, 0.009 and
                        // 0.004, and 0.004 is banked.
                        float rate = emitterContext.EmitCount + timeInSeconds;
                        while( rate >= emissionRate && layer.ParticlesCount < maxParticles )
                        {
                            rate -= emissionRate;

                            Particle1277960* particle = &sourceParticles[ layer.ParticlesCount ];

                            // rate is the time this particle has already lived within the frame,
                            // and multiplying by frameRate turns it into a fraction of the frame.
                            InitParticle( random, layer, ref emitterContext, in origin, transform, particle, rate * frameRate );
                            // The result is not checked. With a single keyframe this returns false
                            // and leaves the index at 0, so the lifetime check below compares
                            // against keyframe 0.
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

                        // This is reached with a backlog only when the cap stopped the loop. The
                        // modulo drops whole intervals so a full layer does not burst once slots
                        // free up; 0.019 with interval 0.005 keeps 0.004.
                        if( rate >= emissionRate )
                            rate %= emissionRate;
                        emitterContext.EmitCount = rate;
                    }
                }
            }
        }

        /// <summary>
        /// Advances the particle's clock and tests it against StartTimePercent * LifeTime of the
        /// target keyframe. It never changes the keyframe index.
        /// </summary>
        protected unsafe bool ProcessLifeTime( Particle1277960* particle, KeyFrame2[] keyFrames, float timeInSeconds )
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < ( keyFrames[ particle->KeyFrameIndex ].StartTimePercent * particle->LifeTime );
        }

        protected unsafe void TransformPhysicsParameters( in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context )
        {
        }

        /// <summary>
        /// Each field moves by its rate times the step, a linear ramp that lands on the target
        /// value at the keyframe's start. Velocity is updated before position, but with zero
        /// gravity that step changes nothing.
        /// </summary>
        protected unsafe void StepParticle( in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1277960* particle, float timeInSeconds )
        {
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            particle->RenderSizeX = particle->SizeX;

            Vector2D gravity = Vector2D.Zero;
            particle->Direction.X += gravity.X * timeInSeconds;
            particle->Direction.Y += gravity.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Returns false only on the last keyframe when looping is not possible: loopback is off,
        /// there are fewer than two keyframes, or LifeTime is not positive. A loop restarts at
        /// index 0 but keeps the current colour and size as the start of the next ramp.
        /// </summary>
        protected unsafe bool NextKeyFrame( XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1277960* particle )
        {
            if( particle->KeyFrameIndex >= ( keyframes.Length - 1 ) )
            {
                if( !emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0 )
                    return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 keyframe = ref keyframes[ particle->KeyFrameIndex ];
            // The flags of the keyframe being left decide which fields ramp. A cleared flag sets
            // that field's rate to 0, so the field holds its value.
            ParticlesFlags updateFlags = keyframe.UpdateFlags;
            particle->KeyFrameIndex++;

            float handler, norm;

            ref KeyFrame2 nextKeyFrame = ref keyframes[ particle->KeyFrameIndex ];

            // handler is 1 over the time left until the next keyframe starts. With LifeTime 2 s,
            // StartTimePercent 0.5 and ElapsedTime 0.25 s, 0.75 s remain, so alpha going from 1.0
            // to 0.4 gets a rate of -0.8 per second.
            handler = 1f / ( nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime );

            // Field updates
            if( ( updateFlags & ParticlesFlags.ColorG ) != 0 )
            {
                norm = 1f - random.NextFloat() * 2f;
                float ctrl = nextKeyFrame.Color.G;
                particle->DeltaColorG = ( ctrl + nextKeyFrame.ColorVariance.G * norm - particle->ColorG ) * handler;
            }
            else
                particle->DeltaColorG = 0f;

            if( ( updateFlags & ParticlesFlags.ColorB ) != 0 )
            {
                norm = 1f - random.NextFloat() * 2f;
                float ctrl = nextKeyFrame.Color.B;
                particle->DeltaColorB = ( ctrl + nextKeyFrame.ColorVariance.B * norm - particle->ColorB ) * handler;
            }
            else
                particle->DeltaColorB = 0f;

            if( ( updateFlags & ParticlesFlags.ColorA ) != 0 )
            {
                norm = 1f - random.NextFloat() * 2f;
                float ctrl = nextKeyFrame.Color.A;
                particle->DeltaColorA = ( ctrl + nextKeyFrame.ColorVariance.A * norm - particle->ColorA ) * handler;
            }
            else
                particle->DeltaColorA = 0f;

            if( ( updateFlags & ParticlesFlags.SizeX ) != 0 )
            {
                norm = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = ( nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * norm - particle->SizeX ) * handler;
            }
            else
                particle->DeltaSizeX = 0f;

            return true;
        }
    }
}
