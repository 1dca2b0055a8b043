using System;
using System.Threading.Tasks;
using XLog;

namespace RemoteResources
{
    /// <summary>
    /// Runs an action again and again on a thread while awake. Sleep lets the running pass end and
    /// stops there; WakeUp starts the passes again.
    /// </summary>
    public class TaskRepeater : IDisposable
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(TaskRepeater));
        private readonly Func<Task> _action;
        private readonly ThreadWithContext _thread;
        private readonly object _lock = new object();
        private volatile bool _sleeping = true;
        private bool _running;
        private bool _disposed;

        public TaskRepeater(Func<Task> action, ThreadWithContext thread)
        {
            _action = action;
            _thread = thread;
        }

        public bool IsSleeping => _sleeping;

        public void WakeUp()
        {
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }

                _sleeping = false;
                if (!_running)
                {
                    _running = true;
                    _thread.Post(_ => Loop(), null);
                }
            }
        }

        public void Sleep()
        {
            _sleeping = true;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
                _sleeping = true;
            }
        }

        private async void Loop()
        {
            while (!_sleeping)
            {
                try
                {
                    await _action();
                }
                catch (Exception e)
                {
                    Log.Error("Repeated task failed", e);
                }
            }

            lock (_lock)
            {
                // A WakeUp that came after the loop saw it asleep starts it again.
                _running = !_sleeping;
                if (_running)
                {
                    _thread.Post(_ => Loop(), null);
                }
            }
        }
    }
}
