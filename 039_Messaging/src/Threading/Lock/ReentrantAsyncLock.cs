using System;
using System.Threading;
using System.Threading.Tasks;
using Nucleus.Logging;
using Nucleus.Threading.Atomic;

namespace Messaging.Threading.Lock {
    //this lock serializes T functions execution
    //it also can lock (serialize) nested Execute with the same lock
    //note that there is no reentrancy support for all possible intermediate awaited statements

    /// <inheritdoc />
    public class ReentrantAsyncLock : AbstractAsyncLock {
        /// <summary>
        /// The logger and log context are static, so every lock instance writes under the same
        /// name.
        /// </summary>
        private static readonly Logger Log = LogManager.GetLogger("ReentrantAsyncLock");
        private static readonly LogContext LogContext = new LogContext("ReentrantAsyncLock");

        /// <summary>
        /// Flows with the async execution context, so only code running inside an Execute body (and
        /// what it awaits) sees it as true; other callers still queue on the semaphore.
        /// </summary>
        private readonly AsyncLocal<bool> _asyncLockAcquired;
        private readonly AtomicBoolean _disposed = new AtomicBoolean(false);
        private readonly SemaphoreSlim _semaphoreSlim;

        public ReentrantAsyncLock() {
            _asyncLockAcquired = new AsyncLocal<bool> {Value = false};
            _semaphoreSlim = new SemaphoreSlim(1, 1);
        }

        //note that we create one task, not separate task per nested execute
        //we await _semaphoreSlim only once and do not await it with nested calls
        /// <inheritdoc />
        public override async Task<T> Execute<T>(Func<Task<T>> asyncFunc) {
            ThrowIfDisposed();
            // Nested call from inside a running body: run directly, since waiting on the semaphore
            // again would deadlock against the outer call.
            if (IsAsyncLockAcquired())
                return await asyncFunc().ConfigureAwait(false);

            try {
                // WaitAsync sits inside the outer try, so if it throws, the finally still calls
                // Release on a semaphore this call never entered.
                await _semaphoreSlim.WaitAsync().ConfigureAwait(false);
                try {
                    SetAsyncLockAcquired(true);
                    return await asyncFunc().ConfigureAwait(false);
                }finally {
                    // Reset before the semaphore is released, so the flag is already cleared when
                    // the next waiter takes the lock.
                    SetAsyncLockAcquired(false);
                }
            }finally {
                _semaphoreSlim.Release();
            }
        }

        /// <inheritdoc />
        public override void Dispose() {
            // Exchange returns the previous value, so only the first Dispose call disposes the
            // semaphore; later calls only log a warning.
            if (_disposed.Exchange(true)) {
                Log.Warn(LogContext, "Try to dispose already disposed ReentrantAsyncLock");
                return;
            }

            try {
                _semaphoreSlim.Dispose();
            } catch (Exception e) {
                Log.Error(LogContext, "Exception on " + GetType().FullName + " dispose", e);
            }
        }

        private void SetAsyncLockAcquired(bool value) {
            lock (_asyncLockAcquired) {
                _asyncLockAcquired.Value = value;
            }
        }

        private bool IsAsyncLockAcquired() {
            lock (_asyncLockAcquired) {
                return _asyncLockAcquired.Value;
            }
        }

        private void ThrowIfDisposed() {
            if (_disposed.GetValue())
                throw new ObjectDisposedException("ReentrantAsyncLock has been already disposed");
        }
    }
}
