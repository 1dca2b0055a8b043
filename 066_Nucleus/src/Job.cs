/*
 * Pairs a payload with a completion task that is settled once, as done, failed or cancelled.
 * Whichever of TryComplete, TryFail or TryCancel runs first decides the outcome, and later calls
 * return false. A non-default token given at construction cancels the task when it fires, and each
 * settling call disposes that registration.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Nucleus
{
    /// <summary>
    /// A wrapper around a task completion source for tasks with no return value.
    /// </summary>
    public class Job<T>
    {
        private readonly TaskCompletionSource<object> _completionTcs;
        private CancellationTokenRegistration _registration;

        public Job(T payload, CancellationToken cancellationToken)
        {
            Payload = payload;
            // Continuations run asynchronously, so code awaiting Completion does not run inline on
            // the thread that settles the job.
            _completionTcs = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            // With a default token nothing is registered, CancellationToken stays default, and
            // disposing the empty registration does nothing.
            if (cancellationToken != default(CancellationToken))
            {
                // If the token is already cancelled, Register runs the callback at once, so the
                // job is cancelled before the constructor returns.
                _registration = cancellationToken.Register(OnCancellationTokenCanceled);
                CancellationToken = cancellationToken;
            }
        }

        public T Payload { get; }

        public Task Completion => _completionTcs.Task;

        public CancellationToken CancellationToken { get; }

        public bool TryComplete()
        {
            _registration.Dispose();
            return _completionTcs.TrySetResult(null);
        }

        public bool TryFail(Exception e)
        {
            _registration.Dispose();
            return _completionTcs.TrySetException(e);
        }

        public bool TryCancel()
        {
            _registration.Dispose();
            return _completionTcs.TrySetCanceled();
        }

        public bool TryCancel(CancellationToken token)
        {
            // Passing the token ties it to the cancellation exception seen by awaiters.
            _registration.Dispose();
            return _completionTcs.TrySetCanceled(token);
        }

        private void OnCancellationTokenCanceled()
        {
            TryCancel();
        }
    }
}
