/*
 * Static entry point that forwards CreateTimer and CreateSemaphore to one MobilePlatformThreading
 * instance, created when the class is initialized.
 */
using Melretix.Threading.Semaphore;
using Melretix.Threading.Timers;

namespace Melretix.Threading
{
    public static class PlatformThreading
    {
        private static readonly IPlatformThreading PlatformThreadingImpl = new MobilePlatformThreading();
    
        public static IPlatformTimer CreateTimer(double interval, System.Action elapsed)
        {
            return PlatformThreadingImpl.CreateTimer(interval, elapsed);
        }

        /// <summary>
        /// Unlike the implementation, maxCount has no default here, so callers must always pass it.
        /// </summary>
        public static ISemaphore CreateSemaphore(int initialCount, int maxCount)
        {
            return PlatformThreadingImpl.CreateSemaphore(initialCount, maxCount);
        }
    }
}
