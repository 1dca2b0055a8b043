/*
 * Counting semaphore contract with an asynchronous, timed and cancellable wait and a release of
 * several slots at once.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Melretix.Threading.Semaphore
{
    public interface ISemaphore : IDisposable
    {
        int CurrentCount { get; }

        Task<bool> WaitAsync(int millisecondsTimeout, CancellationToken token);

        int Release(int releaseCount);
    }
}
