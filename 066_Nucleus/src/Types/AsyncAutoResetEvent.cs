/*
 * Provides an awaitable auto-reset signal. WaitAsync completes at once and clears the flag if it
 * is set; otherwise it queues a pending task. Set releases the oldest queued waiter first, or sets
 * the flag when nobody waits, so repeated Set calls with no waiters collapse into a single signal.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Nucleus.Types
{
    public class AsyncAutoResetEvent
    {
        private readonly Queue<TaskCompletionSource<object>> _waits = new Queue<TaskCompletionSource<object>>();

        private volatile bool _state = false;

        public AsyncAutoResetEvent(bool initialState)
        {
            _state = initialState;
        }

        public Task WaitAsync()
        {
            lock (_waits)
            {
                if (_state)
                {
                    _state = false;
                    return Task.CompletedTask;
                }
                else
                {
                    // RunContinuationsAsynchronously stops the released waiter's continuation from
                    // running inline on the thread that calls Set.
                    var tcs = new TaskCompletionSource<object>
                    (
                        TaskCreationOptions.RunContinuationsAsynchronously
                    );
                    _waits.Enqueue(tcs);
                    return tcs.Task;
                }
            }
        }

        public void Set()
        {
            TaskCompletionSource<object> toRelease = null;

            lock (_waits)
            {
                if (_waits.Count > 0)
                    toRelease = _waits.Dequeue();
                else if (!_state)
                    _state = true;
            }

            // Completing the task after leaving the lock keeps the waiter's completion out of the
            // locked section.
            toRelease?.SetResult(true);
        }
    }
}
