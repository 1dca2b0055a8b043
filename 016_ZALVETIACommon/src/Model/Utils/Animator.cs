using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Utils;

namespace ZALVETIA.Common.Model.Utils
{
    /// <summary>
    /// The engine's animator, on a game's frame pulse or on a clock of its own: for animations of
    /// things outside a game's frame loop. While it lives, the clock's timer pulses it about sixty
    /// times a second with the milliseconds passed.
    /// </summary>
    public class Animator : Evtero.Ext.Utils.Animator, IDisposable
    {
        private const int PulseIntervalMs = 16;

        private readonly Timer _timer;

        public Animator()
            : this(new ManualFramePulse())
        {
        }

        /// <summary>
        /// An animator that runs on the game's frame pulse.
        /// </summary>
        public Animator(IFramePulse framePulse)
            : base(framePulse)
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

        /// <summary>
        /// Sets the values between from and to that the interpolator gives over the duration; the
        /// task ends when the last is set, or is cancelled (and the animation stopped) with the token.
        /// </summary>
        public async Task InterpolateAsync<T>(float durationMilliseconds, T from, T to, Action<T> setter,
            Func<T, T, float, T> interpolator, CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            Task done = CustomInterpolationAsync(durationMilliseconds, 0f, 1f, amount => setter(interpolator(from, to, amount)),
                MathHelper.LinearInterpolation, time => time);
            var cancelled = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            using (token.Register(() => cancelled.TrySetResult(true)))
            {
                if (await Task.WhenAny(done, cancelled.Task) != done)
                {
                    base.Dispose();
                    token.ThrowIfCancellationRequested();
                }
            }
        }

        /// <summary>
        /// A linear interpolation that calls onDone once the last value is set.
        /// </summary>
        public void LinearInterpolation(float time, float from, float to, Action<float> action, Action onDone)
        {
            LinearInterpolationWithDone(time, from, to, action, null, onDone);
        }

        public new void Dispose()
        {
            _timer?.Dispose();
            base.Dispose();
        }
    }
}
