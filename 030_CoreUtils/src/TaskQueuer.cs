/*
 * Limits how many async operations run at once: each call awaits a slot on a semaphore created
 * with dop slots, runs the delegate, then frees the slot in a finally. Cancellation while waiting,
 * or an OperationCanceledException thrown by the delegate, becomes cancellationResult (or a plain
 * return) instead of an exception. For example, with dop 2 and three overlapping calls, the third
 * waits until one of the first two finishes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Utils
{
    public class TaskQueuer
    {
        private readonly SemaphoreSlim _semaphoreSlim;

        public TaskQueuer(int dop) => _semaphoreSlim= new SemaphoreSlim(dop);

        public async Task<T?> PerformInQueue<T>(Func<Task<T?>> func, CancellationToken cancellationToken = default, T? cancellationResult = null) 
            where T : class
        {
            try
            {
                // The wait sits outside the try that releases, so a call cancelled before getting
                // a slot returns without releasing a slot it never held.
                await _semaphoreSlim.WaitAsync(cancellationToken); 
            }
            catch (OperationCanceledException exception)
            {
                return cancellationResult;
            }

            try
            {
                try
                {
                    // Exceptions other than OperationCanceledException reach the caller, after the
                    // finally has freed the slot.
                    return await func();
                }
                catch (OperationCanceledException exception)
                {
                    return cancellationResult;
                }
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }
        
        public async Task PerformInQueue(Func<Task> func, CancellationToken cancellationToken = default)
        {
            try
            {
                await _semaphoreSlim.WaitAsync(cancellationToken); 
            }
            catch (OperationCanceledException exception)
            {
                return;
            }

            try
            {
                try
                {
                    // A cancelled delegate ends quietly; any other exception propagates after the
                    // slot is released.
                    await func();
                }
                catch (OperationCanceledException exception)
                {
                }
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }
    }
}
