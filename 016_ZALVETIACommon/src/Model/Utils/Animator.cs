using System;
using System.Diagnostics;
using System.Threading;
using Evtero;

namespace ZALVETIA.Common.Model.Utils
{
    /// <summary>
    /// The engine's animator on a clock of its own: for animations of things outside a game's
    /// frame loop. While it lives, a timer pulses it about sixty times a second with the
    /// milliseconds passed.
    /// </summary>
    public class Animator : Evtero.Ext.Utils.Animator, IDisposable
    {
        private const int PulseIntervalMs = 16;

        private readonly Timer _timer;

        public Animator()
            : this(new ManualFramePulse())
        {
        }

        private Animator(ManualFramePulse pulse)
            : base(pulse)
        {
            var clock = Stopwatch.StartNew();
            long last = 0;
            uint frame = 0;
            _timer = new Timer(_ =>
            {
                long now = clock.ElapsedMilliseconds;
                pulse.Pulsate(++frame, now - last);
                last = now;
            }, null, PulseIntervalMs, PulseIntervalMs);
        }

        public new void Dispose()
        {
            _timer.Dispose();
            base.Dispose();
        }
    }
}
