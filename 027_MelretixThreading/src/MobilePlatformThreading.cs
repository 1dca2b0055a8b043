/*
 * Implements IPlatformThreading by handing timer and semaphore requests to SystemTimerAdapter and
 * MobileSemaphore, passing the arguments through unchanged. The semaphore cap defaults to
 * int.MaxValue.
 */
using Melretix.Threading.Semaphore;
using Melretix.Threading.Timers;

namespace Melretix.Threading
{
    class MobilePlatformThreading : IPlatformThreading
    {
        public IPlatformTimer CreateTimer(double interval, System.Action elapsed)
        {
            return new SystemTimerAdapter(interval, elapsed);
        }
    
        public ISemaphore CreateSemaphore(int initialCount, int maxCount = int.MaxValue)
        {
            return new MobileSemaphore(initialCount, maxCount);      
        }
    }
}
