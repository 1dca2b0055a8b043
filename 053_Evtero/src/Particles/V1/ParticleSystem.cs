/*
 * Runs the base particle simulation from a frame pulse: each pulse event calls Step with its time
 * value. Replacing the pulse moves the subscription from the old source to the new one.
 */
using System;
using Evtero.Particles;

namespace Evtero.Particles.V1
{
	public class ParticleSystem : Evtero.Particles.ParticleSystem
	{
		private IFramePulse _framePulse;

		public ParticleSystem(Random random, IFramePulse pulse, int particlesCount)
            : base(random, particlesCount)
        {
			// Assigning through the property, rather than the field, makes the constructor
			// subscribe to the pulse.
			FramePulse = pulse;
		}

		public IFramePulse FramePulse
		{
			get
			{
				return _framePulse;
			}
			set
			{
				// Unhooking first keeps the old pulse from stepping the system, and keeps a
				// reassigned pulse from being subscribed twice; null detaches completely.
				if (_framePulse != null)
				{
					_framePulse.FramePulsate -= FramePulse_FramePulsate;
				}
				_framePulse = value;
				if (_framePulse != null)
				{
					_framePulse.FramePulsate += FramePulse_FramePulsate;
				}
			}
		}

		private void FramePulse_FramePulsate(float t)
		{
			Step(t);
		}
	}
}
