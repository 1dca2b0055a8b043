/*
 * Contract for a disposable timer that raises Elapsed, repeating per AutoReset, and is started and
 * stopped explicitly.
 */
using System;

namespace Melretix.Threading.Timers
{
    public interface IPlatformTimer : IDisposable
    {
        bool AutoReset { get; set; }

        double Interval { get; set; }

        event Action Elapsed;

        void Start();

        void Stop();
    }
}
