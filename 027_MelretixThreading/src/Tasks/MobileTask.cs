/*
 * Implements IPlatformTask by forwarding each call straight to the matching System.Threading.Tasks
 * member: ConfigureAwait and ContinueWith on the given task, and Delay and Run as static Task
 * calls. No state is kept, so one instance can serve any number of callers. Results, exceptions
 * and cancellation behave exactly as the framework methods define them.
 */
using System;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Melretix.Threading.Tasks
{
    class MobileTask : IPlatformTask
    {
        /// <summary>
        /// The returned awaitable wraps the task; passing false lets the code after the await run
        /// without returning to the captured synchronization context.
        /// </summary>
        public ConfiguredTaskAwaitable ConfigureAwait(Task task, bool continueOnCapturedContext)
        {
            return task.ConfigureAwait(continueOnCapturedContext);
        }

        public ConfiguredTaskAwaitable<TResult> ConfigureAwait<TResult>(Task<TResult> task, bool continueOnCapturedContext)
        {
            return task.ConfigureAwait(continueOnCapturedContext);
        }

        /// <summary>
        /// Overloads that take an object state hand it to the continuation as its second argument,
        /// which avoids capturing variables in a closure.
        /// </summary>
        public Task ContinueWith(Task task, Action<Task, object> continuationAction, object state, CancellationToken cancellationToken)
        {
            return task.ContinueWith(continuationAction, state, cancellationToken);
        }

        public Task ContinueWith(Task task, Action<Task, object> continuationAction, object state, TaskContinuationOptions continuationOptions)
        {
            return task.ContinueWith(continuationAction, state, continuationOptions);
        }

        public Task ContinueWith(Task task, Action<Task> continuationAction, TaskContinuationOptions continuationOptions)
        {
            return task.ContinueWith(continuationAction, continuationOptions);
        }

        public Task ContinueWith(Task task, Action<Task> continuationAction, CancellationToken cancellationToken)
        {
            return task.ContinueWith(continuationAction, cancellationToken);
        }

        /// <summary>
        /// This is the only continuation overload that takes a token, options and a scheduler
        /// together; the others leave the omitted ones at the framework defaults, such as
        /// TaskScheduler.Current for the scheduler.
        /// </summary>
        public Task<TResult> ContinueWith<TResult>(Task task, Func<Task, TResult> continuationFunction, CancellationToken cancellationToken, TaskContinuationOptions continuationOptions, TaskScheduler scheduler)
        {
            return task.ContinueWith(continuationFunction, cancellationToken, continuationOptions, scheduler);
        }

        public Task<TResult> ContinueWith<TResult>(Task task, Func<Task, TResult> continuationFunction, CancellationToken cancellationToken)
        {
            return task.ContinueWith(continuationFunction, cancellationToken);
        }

        public Task<TResult> ContinueWith<TResult>(Task task, Func<Task, TResult> continuationFunction, TaskContinuationOptions continuationOptions)
        {
            return task.ContinueWith(continuationFunction, continuationOptions);
        }

        public Task<TResult> ContinueWith<TResult>(Task task, Func<Task, object, TResult> continuationFunction, object state, CancellationToken cancellationToken)
        {
            return task.ContinueWith(continuationFunction, state, cancellationToken);
        }

        public Task<TResult> ContinueWith<TResult>(Task task, Func<Task, object, TResult> continuationFunction, object state, TaskContinuationOptions continuationOptions)
        {
            return task.ContinueWith(continuationFunction, state, continuationOptions);
        }

        /// <summary>
        /// With neither token nor options, the continuation runs whether the antecedent completed,
        /// faulted or was cancelled, so it should inspect the task it receives.
        /// </summary>
        public Task ContinueWith(Task task, Action<Task, object> continuationAction, object state)
        {
            return task.ContinueWith(continuationAction, state);
        }

        public Task ContinueWith(Task task, Action<Task> continuationAction)
        {
            return task.ContinueWith(continuationAction);
        }

        public Task<TResult> ContinueWith<TResult>(Task task, Func<Task, TResult> continuationFunction)
        {
            return task.ContinueWith(continuationFunction);
        }

        public Task<TResult> ContinueWith<TResult>(Task task, Func<Task, object, TResult> continuationFunction, object state)
        {
            return task.ContinueWith(continuationFunction, state);
        }

        /// <summary>
        /// A value of -1 waits indefinitely, and any other negative value makes Task.Delay throw
        /// ArgumentOutOfRangeException; for example, Delay(250) completes roughly 250 ms later.
        /// </summary>
        public Task Delay(int millisecondsDelay)
        {
            return Task.Delay(millisecondsDelay);
        }

        public Task Delay(int millisecondsDelay, CancellationToken cancellationToken)
        {
            return Task.Delay(millisecondsDelay, cancellationToken);
        }

        public Task Delay(TimeSpan delay)
        {
            return Task.Delay(delay);
        }

        /// <summary>
        /// If the token is cancelled before the delay ends, the returned task ends as Canceled
        /// rather than RanToCompletion.
        /// </summary>
        public Task Delay(TimeSpan delay, CancellationToken cancellationToken)
        {
            return Task.Delay(delay, cancellationToken);
        }

        public Task Run(Action action)
        {
            return Task.Run(action);
        }

        /// <summary>
        /// If the token is already cancelled when the work would start, the task is cancelled
        /// without running the action; cancelling later does not stop an action that is already
        /// running.
        /// </summary>
        public Task Run(Action action, CancellationToken cancellationToken)
        {
            return Task.Run(action, cancellationToken);
        }

        /// <summary>
        /// For an async delegate, Task.Run returns a proxy that completes when the inner task
        /// completes, so callers await the real work rather than just its start.
        /// </summary>
        public Task Run(Func<Task> function)
        {
            return Task.Run(function);
        }

        public Task Run(Func<Task> function, CancellationToken cancellationToken)
        {
            return Task.Run(function, cancellationToken);
        }

        public Task<TResult> Run<TResult>(Func<TResult> function)
        {
            return Task.Run(function);
        }

        public Task<TResult> Run<TResult>(Func<TResult> function, CancellationToken cancellationToken)
        {
            return Task.Run(function, cancellationToken);
        }

        /// <summary>
        /// This uses the same unwrapping as above, with the proxy carrying the inner task's
        /// TResult.
        /// </summary>
        public Task<TResult> Run<TResult>(Func<Task<TResult>> function)
        {
            return Task.Run(function);
        }

        public Task<TResult> Run<TResult>(Func<Task<TResult>> function, CancellationToken cancellationToken)
        {
            return Task.Run(function, cancellationToken);
        }
    }
}
