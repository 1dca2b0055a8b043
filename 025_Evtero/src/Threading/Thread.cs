/*
 * Blocks the calling thread for ms milliseconds by waiting on an event nobody signals.
 */
using System.Threading;

namespace Evtero.Threading
{
    public class Thread
    {
        public static void Sleep(int ms)
        {
            using (var m = new ManualResetEvent(false))
            {
                m.WaitOne(ms);
            }
        }
    }
}
