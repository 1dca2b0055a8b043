/*
 * Wraps a Stopwatch. Every method is compiled away unless PROFILE is defined. In that case
 * GetMilliseconds leaves ms unchanged, which is why it takes ref: conditional methods cannot have
 * out parameters.
 */
using System.Diagnostics;

namespace Evtero.Physics.Common
{

    public class ProfileTimer
    {

        private readonly Stopwatch _stopwatch = new Stopwatch();

        [Conditional("PROFILE")]
        public void Start()
        {
            _stopwatch.Restart();
        }

        [Conditional("PROFILE")]
        public void Stop()
        {
            _stopwatch.Stop();
        }

        [Conditional("PROFILE")]
        public void Reset()
        {
            _stopwatch.Reset();
        }

        [Conditional("PROFILE")]
        public void GetMilliseconds(ref float ms)
        {
            ms = (float)_stopwatch.Elapsed.TotalMilliseconds;
        }
    }

}
