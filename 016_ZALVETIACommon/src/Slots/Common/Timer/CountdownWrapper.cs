/*
 * Counts down to an end time in one-second steps. Initialize sets the end, reports the time left
 * at once, then drives Tick from either a frame pulse's frames or a thread-pool timer. Tick
 * reports the time left each step and, on reaching zero, stops its source and reports the end
 * once. A new Initialize or Dispose first stops the countdown already running.
 */
using System;
using System.Threading;

namespace Slots.Common.Timer
{
    /// <summary>
    /// Counts a remaining time down once a second, reporting each step, and reports the end once.
    /// Made with a frame pulse, it counts on that pulse's frames (the game's thread) instead of a
    /// timer's thread.
    /// </summary>
    public class CountdownWrapper : IDisposable
    {
        private readonly object _sync = new object();
        private readonly Evtero.IFramePulse _framePulse;
        /// <summary>
        /// Milliseconds of frame time gathered since the last frame-driven tick.
        /// </summary>
        private float _sinceTick;
        private System.Threading.Timer _timer;
        private Action<TimeSpan> _onTick;
        private Action _onFinished;
        private DateTime _endTime;

        public CountdownWrapper()
        {
        }

        public CountdownWrapper(Evtero.IFramePulse framePulse)
        {
            _framePulse = framePulse;
        }

        public TimeSpan TimeLeft
        {
            get
            {
                TimeSpan left = _endTime - DateTime.UtcNow;
                // Clamped at zero, so an end already past reads as zero and Tick's equality check
                // catches it.
                return left > TimeSpan.Zero ? left : TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Counts down to the given moment (UTC).
        /// </summary>
        public void Initialize(Action<TimeSpan> onTick, DateTime endTime, Action onFinished = null)
        {
            // A moment already past gives a negative span, which ends the countdown at once.
            Initialize(onTick, endTime - DateTime.UtcNow, onFinished);
        }

        public void Initialize(Action<TimeSpan> onTick, TimeSpan? remaining, Action onFinished = null)
        {
            lock (_sync)
            {
                // Drops the previous subscription or timer so a repeated Initialize never drives
                // two countdowns.
                Stop();
                _onTick = onTick;
                _onFinished = onFinished;
                // A null remaining counts as zero, so the immediate tick reports zero and the end.
                _endTime = DateTime.UtcNow + (remaining ?? TimeSpan.Zero);
                Tick(null);
                if (TimeLeft > TimeSpan.Zero && _framePulse != null)
                {
                    _sinceTick = 0;
                    _framePulse.FramePulsate += OnFrame;
                }
                else if (TimeLeft > TimeSpan.Zero)
                {
                    _timer = new System.Threading.Timer(Tick, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
                }
            }
        }

        private void Tick(object state)
        {
            TimeSpan left = TimeLeft;
            _onTick?.Invoke(left);
            if (left == TimeSpan.Zero)
            {
                // Cleared before Stop and the call, so the end is reported only once.
                Action finished = _onFinished;
                _onFinished = null;
                Stop();
                finished?.Invoke();
            }
        }

        /// <summary>
        /// The pulse's frame time is in milliseconds.
        /// </summary>
        private void OnFrame(float frameTime)
        {
            _sinceTick += frameTime;
            if (_sinceTick >= 1000f)
            {
                // Subtracting keeps the overshoot: 16 ms frames reach 1008 after 63 frames, tick,
                // and carry 8 ms on; at most one tick fires per frame.
                _sinceTick -= 1000f;
                Tick(null);
            }
        }

        private void Stop()
        {
            if (_framePulse != null)
            {
                // Removing a handler that was never added leaves the event unchanged.
                _framePulse.FramePulsate -= OnFrame;
            }
            _timer?.Dispose();
            _timer = null;
        }

        public void Dispose()
        {
            lock (_sync)
            {
                Stop();
                // Clearing the callbacks drops the wrapper's references to the caller's actions.
                _onTick = null;
                _onFinished = null;
            }
        }
    }
}
