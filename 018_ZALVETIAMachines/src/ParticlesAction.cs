/*
 * Wraps a particle system as an interval action whose length covers the emission time plus the
 * longest particle life. Begin starts the particle system before the base action begins. Each
 * Update pulses a private frame pulse with the elapsed time and reports the base IsDone state.
 */
using Evtero.Actions.Interval;
using System;
using Evtero.Particles;

namespace ZALVETIA.Machines
{
    public class ParticlesAction : AbstractIntervalAction
    {
        private AbstractParticleSystem particleSystem;
        private ObsoleteFramePulse manualFramePulse;

        public ParticlesAction(AbstractParticleSystem particleSystem)
        {
            manualFramePulse = new ObsoleteFramePulse();
            this.particleSystem = particleSystem;

            if (particleSystem.Duration >= 0)
            {
                // Adds Duration, LifeTime and LifeTimeVariance in seconds and rounds to
                // milliseconds, so 2 + 1.5 + 0.25 gives 3750.
                DurationInMilliseconds = (int)Math.Round((particleSystem.Duration + particleSystem.LifeTime + particleSystem.LifeTimeVariance) * 1000);
            }
            else
            {
                // A negative particle Duration maps to -1 instead of a computed length.
                DurationInMilliseconds = -1;
            }
        }

        public override void Begin()
        {
            if (particleSystem != null)
            {
                particleSystem.Begin();
            }
            base.Begin();
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            // Passes frame id 1 on every call; Pulsate ignores the id and forwards only the time.
            manualFramePulse.Pulsate(1, elapsedtime);
            return IsDone;
        }

        /// <summary>
        /// TimeScale is stored but not read, and Pulsate raises FramePulsate with the given time
        /// only when it has subscribers.
        /// </summary>
        private sealed class ObsoleteFramePulse : Evtero.IManualFramePulse
        {
            public float TimeScale { get; set; }

            public void Pulsate(uint frameUID, float time)
            {
                if (FramePulsate != null)
                {
                    FramePulsate(time);
                }
            }

            public event Action<float> FramePulsate;
        }
    }
}
