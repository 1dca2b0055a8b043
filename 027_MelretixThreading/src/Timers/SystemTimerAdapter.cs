/*
 * Puts a System.Timers.Timer behind IPlatformTimer by forwarding AutoReset, Interval, Start, Stop
 * and Dispose, and re-raising the timer's Elapsed as a parameterless Action.
 */
using System;
using System.Timers;

namespace Melretix.Threading.Timers
{
    /// <summary>
    /// IPlatformTimer over System.Timers.Timer; Elapsed is raised on a pool thread.
    /// </summary>
    internal class SystemTimerAdapter : IPlatformTimer
    {
        private readonly Timer _timer;

        public SystemTimerAdapter(double interval, Action elapsed)
        {
            // System.Timers.Timer throws for an interval of zero or less, and it does not run
            // until Start is called.
            _timer = new Timer(interval);
            _timer.Elapsed += OnElapsed;
            // The constructor's callback becomes the first handler of Elapsed.
            Elapsed += elapsed;
        }

        public bool AutoReset
        {
            get => _timer.AutoReset;
            set => _timer.AutoReset = value;
        }

        public double Interval
        {
            get => _timer.Interval;
            set => _timer.Interval = value;
        }

        public event Action Elapsed;

        public void Start() => _timer.Start();

        public void Stop() => _timer.Stop();

        public void Dispose() => _timer.Dispose();

        /// <summary>
        /// If every handler has been removed, nothing is invoked.
        /// </summary>
        private void OnElapsed(object sender, ElapsedEventArgs e) => Elapsed?.Invoke();
    }
}
