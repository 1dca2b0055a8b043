/*
 * Limits concurrent HTTP requests and counts those in progress. When enabled, AcquireRequestLock
 * waits on a semaphore with maxCount slots and returns a handle whose disposal frees the slot.
 * When disabled, it returns a shared handle at once. In both cases RequestsOnAir rises on acquire
 * and falls when the handle is disposed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Core.Utils;

namespace Core.Http
{
    public class HttpThrottler
    {
        /// <summary>
        /// Disabled, so its one-slot semaphore is never awaited.
        /// </summary>
        public static readonly HttpThrottler NullThrottler = new HttpThrottler();

        private readonly bool _enabled;
        private readonly SemaphoreSlim _semaphore;
        private readonly IDisposable NullDisposable;

        private int _requestsOnAir;
        public int RequestsOnAir
        {
            get { return _requestsOnAir; }
        }

        public HttpThrottler(bool enabled = false, int maxCount = 1)
        {
            _enabled = enabled;
            _semaphore = new SemaphoreSlim(maxCount);
            NullDisposable = new Disposable(() => Interlocked.Decrement(ref _requestsOnAir));
        }

        public Task<IDisposable> AcquireRequestLock(CancellationToken token = default(CancellationToken))
        {
            if (_enabled)
                return AquireRequestLockInternal(token);

            Interlocked.Increment(ref _requestsOnAir);
            return Task.FromResult(NullDisposable);
        }

        private async Task<IDisposable> AquireRequestLockInternal(CancellationToken token)
        {
            var self = this;
            var acquired = false;

            try {
                await _semaphore.WaitAsync(token);
                acquired = true;
            } catch (OperationCanceledException) {
            }

            // WaitAsync throws only on cancellation; a slot taken just as the token fired is
            // released before rethrowing, so it is not lost.
            if (token.IsCancellationRequested)
            {
                if (acquired)
                    _semaphore.Release();
                throw new OperationCanceledException();
            }

            Interlocked.Increment(ref _requestsOnAir);
            return new Disposable(() =>
            {
                Interlocked.Decrement(ref self._requestsOnAir);
                self._semaphore.Release();
            });
        }
    }
}
