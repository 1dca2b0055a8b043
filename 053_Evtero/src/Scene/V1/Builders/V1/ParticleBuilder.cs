/*
 * Turns a particle resource description into a running particle system: the random generator,
 * frame pulse and maximum particle count go to the constructor, and every other setting is copied
 * field by field from the resource. The caller owns the random generator and pulse, so several
 * systems built here may share them.
 */
using System;
using Evtero.Particles.V1;
using Evtero.Resource.Scene.V1;


namespace Evtero.Scene.V1.Builders.V1
{
    /// <summary>
    /// Holds no state, so calls need no ordering.
    /// </summary>
    public static class ParticleBuilder
    {
        /// <summary>
        /// A null resource throws a NullReferenceException when MaxParticles is read for the
        /// constructor.
        /// </summary>
        public static Particles.AbstractParticleSystem BuildParticle(
            ParticleResource resource,
            IFramePulse pulse,
            Random random )
        {
            // The initializer setters run after the constructor returns. Resource names differ
            // from system names (Finish maps to End, LifeSpan to LifeTime, RotationStart to
            // StartRotate), so a new resource field must be mapped here by hand or the system
            // keeps its default.
            var emitter = new ParticleSystem( random , pulse , resource.MaxParticles )
                {
                    Duration = resource.Duration ,
                    Angle = resource.Angle ,
                    AngleVariance = resource.AngleVariance ,
                    EmitterPosition = resource.SourcePosition ,
                    PositionVariance = resource.SourcePositionVariance ,
                    EndColor = resource.FinishColor ,
                    EndColorVariance =                                         resource.FinishColorVariance ,
                    StartColor = resource.StartColor ,
                    StartColorVariance =
                                            resource.StartColorVariance ,
                    Speed = resource.Speed ,
                    SpeedVariance =                             resource.SpeedVariance ,
                    RadialAccel = resource.RadialAcceleration ,
                    RadialAccelVariance =                                  resource.RadialAccelVariance ,
                    TangentialAccel =        resource.TangentialAcceleration ,
                    TangentialAccelVariance =                       resource.TangentialAccelVariance ,
                    StartSize = resource.StartParticleSize ,
                    StartSizeVariance =                                          resource.StartParticleSizeVariance ,
                    EndSize = resource.FinishParticleSize ,
                    EndSizeVariance =                                         resource.FinishParticleSizeVariance ,
                    Gravity = resource.Gravity , 
                    StartRotate = resource.RotationStart ,
                    StartRotateVariance = resource.RotationStartVariance ,
                    EndRotate = resource.RotationEnd ,
                    EndRotateVariance = resource.RotationEndVariance ,
                    LifeTime = resource.LifeSpan ,
                    LifeTimeVariance = resource.LifeSpanVariance ,
                };

            // Returned as the abstract base type, so callers do not depend on the V1 concrete
            // class.
            return emitter;
        }
    }
}
