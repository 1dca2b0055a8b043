/*
 * Platform abstraction that creates timers and semaphores, letting each platform supply its own
 * implementations of both contracts.
 */
using System;
using Melretix.Threading.Semaphore;
using Melretix.Threading.Timers;

namespace Melretix.Threading
{
    public interface IPlatformThreading
    {
        IPlatformTimer CreateTimer(double interval, Action elapsed);
        ISemaphore CreateSemaphore(int initialCount, int maxCount = Int32.MaxValue);
    }
}
