using System;
using XLog;

namespace Core.Threading
{
    /// <summary>
    /// Hands the core services' work to one of the engine's threads. A failing action is logged
    /// instead of breaking the thread it runs on.
    /// </summary>
    public class ThreadEnvironmentDecorator : IThreadEnvironment
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(ThreadEnvironmentDecorator));

        private readonly Evtero.Threading.IThreadEnvironment _threadEnvironment;

        public ThreadEnvironmentDecorator(Evtero.Threading.IThreadEnvironment threadEnvironment)
        {
            _threadEnvironment = threadEnvironment;
        }

        public void MarshalAsync(Action action)
        {
            _threadEnvironment.MarshalAsync(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Log.Error("Marshalled action failed", ex);
                }
            });
        }
    }
}
