using System;
using System.Threading.Tasks;

namespace Core.Utils
{
    public static class TaskExtensions
    {
        static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger("TaskExtensions");

        public static void WaitSafe(this Task task) {
            // WhenAny never faults or cancels, so this blocks until the task ends without
            // rethrowing its exception; a failure is never raised here.
            Task.WhenAny(task).Wait();
        }

        /// <summary>
        /// Wraps the task with cancellation support. Can be used DANGEROUSLY! If cancellation is requested,
        /// the task will continue and won't be disposed (the best match is Task.Wait with timeout), thus
        /// background task can use a lot of resources after the cancellation is requested (but the value will
        /// be thrown away, so you should use it only if its cheap). In short - please use cancellable task if possible.
        /// </summary>
        public static async Task<T> WithCancellation<T>(this Task<T> task, System.Threading.CancellationToken cancellationToken)
        {
            // The empty continuation is cancelled by the token, so this await throws
            // OperationCanceledException as soon as the token fires, while the original task keeps
            // running.
            await task.ContinueWith(_ =>
            {},
                cancellationToken, System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously, System.Threading.Tasks.TaskScheduler.Default).ConfigureAwait(false);
            // Reached only when the task has ended; rethrows the task's own exception or
            // cancellation.
            return await task.ConfigureAwait(false);
        }

        public static async Task<OperationResult<T>> AsOperationResult<T>(this Task<T> task)
        {
            return new OperationResult<T>(await task.ConfigureAwait(false));
        }

        public static async Task<T> WithTimeout<T>(this Task<T> task, TimeSpan timeout, System.Threading.CancellationToken token)
        {
            if (timeout <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException("timeout", "Can't be zero or less");

            var delayCts = new System.Threading.CancellationTokenSource();
            var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(delayCts.Token, token);
            var linked = linkedCts.Token;

            // WhenAny itself never throws; which task finished decides between returning the
            // result and timing out.
            var finishedTask = await Task.WhenAny(task, Task.Delay(timeout, linked)).ConfigureAwait(false);
            if (finishedTask == task)
            {
                // Stops the pending delay so its timer is released once the task has won.
                delayCts.Cancel();
                linkedCts.Dispose();

                // A cancelled token takes priority over a finished task: the result is discarded
                // and default(T) is returned, even if the task succeeded.
                if (token.IsCancellationRequested)
                {
                    // avoid unobserved exception
                    task.AvoidUnobserved();
                    return default(T);
                }
                return await task.ConfigureAwait(false);
            }
            else
            {
                linkedCts.Dispose();

                // The task keeps running after a timeout; any later fault is logged rather than
                // left unobserved.
                task.AvoidUnobserved();

                // If the delay ended because the token fired, this is reported as default(T), not
                // as a timeout.
                if (token.IsCancellationRequested)
                    return default(T);

                throw new TimeoutException();
            }
        }


        [Obsolete("Use WithFastCancellationSafe(Task, CancellationToken) instead")]
        public static Task WithSafeCancellation(this Task task, System.Threading.CancellationToken token)
        {
            return task.WithFastCancellationSafe(token);
        }
        /// <summary>
        /// Waits for a Task but returns immediately if cancellation was requested. Task will finish itself later but its value will be ignored in this case.
        /// </summary>
        public static async Task WithFastCancellationSafe(this Task task, System.Threading.CancellationToken token)
        {
           
            var tcs = new TaskCompletionSource<bool>();
            // If the token is already cancelled, Register runs the callback at once, so the wait
            // below ends immediately.
            var registration = token.Register(() => { tcs.SetResult(true); });
            try
            {
                var finishedTask = await Task.WhenAny(task, tcs.Task).ConfigureAwait(false);
                // Checks the task rather than which task WhenAny returned, so a task that finished
                // at the same moment as cancellation still has its outcome propagated.
                if (task.IsCompleted)
                    await task.ConfigureAwait(false);
                else
                {
                    task.AvoidUnobserved();
                    // The registration only ever calls SetResult, so this await completes without
                    // throwing; cancellation ends the wait quietly.
                    await tcs.Task.ConfigureAwait(false);
                }
            }
            finally
            {
                // Dispose removes the callback so the token does not keep the completion source
                // alive after the wait.
                registration.Dispose();
            }
        }

        [Obsolete("Use WithFastCancellationSafe(Task<T>, CancellationToken, T) instead")]
        public static Task<T> WithSafeCancellation<T>(this Task<T> task, System.Threading.CancellationToken token, T cancelValue=default(T))
        {
            return task.WithFastCancellationSafe<T>(token, cancelValue);
        }
        /// <summary>
        /// Waits for a Task but returns immediately if cancellation was requested. Task will finish itself later but its value will be ignored in this case.
        /// </summary>
        public static async Task<T> WithFastCancellationSafe<T>(this Task<T> task, System.Threading.CancellationToken token, T cancelValue=default(T))
        {
            var tcs = new TaskCompletionSource<bool>();
            var registration = token.Register(() => { tcs.SetResult(true); });
            try
            {
                var finishedTask = await Task.WhenAny(task, tcs.Task).ConfigureAwait(false);
                if (task.IsCompleted)
                    return await task.ConfigureAwait(false);
                else
                {
                    task.AvoidUnobserved();
                    // On cancellation the caller gets cancelValue, not an exception.
                    return cancelValue;
                }
            }
            finally
            {
                registration.Dispose();
            }
        }


        public static async Task WithFastCancellation(this Task task, System.Threading.CancellationToken token)
        {

            var tcs = new TaskCompletionSource<object>();
            // Unlike the Safe variants, this completes the source as cancelled, so cancellation
            // surfaces as an exception.
            var registration = token.Register(() => { tcs.SetCanceled(); });
            try
            {
                var finishedTask = await Task.WhenAny(task, tcs.Task).ConfigureAwait(false);
                if(task.IsCompleted)
                    await task.ConfigureAwait(false);
                else
                {
                    task.AvoidUnobserved();
                    // Throws TaskCanceledException because the source was cancelled.
                    await tcs.Task.ConfigureAwait(false);
                }
            }
            finally
            {
                registration.Dispose();
            }
        }

        /// <summary>
        /// Waits for a Task but returns immediately if cancellation was requested. Task will finish itself later but its value will be ignored in this case.
        /// WARNING: This method can throw even OperationCanceledException WITHOUT your token being canceled, since it simply rethrows original task's exception
        /// </summary>
        public static async Task<T> WithFastCancellation<T>(this Task<T> task, System.Threading.CancellationToken token)
        {
            var tcs = new TaskCompletionSource<T>();
            var registration = token.Register(() => { tcs.SetCanceled(); });
            try
            {
                var finishedTask = await Task.WhenAny<T>(task, tcs.Task).ConfigureAwait(false);
                if (task.IsCompleted)
                    return await task.ConfigureAwait(false);
                else
                {
                    task.AvoidUnobserved();
                    return await tcs.Task.ConfigureAwait(false);
                }
            }
            finally
            {
                registration.Dispose();
            }
        }
        /// <summary>
        /// Waits for a Task but ignores its value if cancellation was requested. Task will finish itself later but its value will be ignored in this case.
        /// </summary>
        public static Task DontReturnIfCancelled(this Task task, System.Threading.CancellationToken token)
        {
            var tcs = new TaskCompletionSource<object>();
            // No cancellation token is passed, so the continuation always runs when the task ends.
            task.ContinueWith(t =>
            {
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    // A result that arrives after cancellation is dropped: tcs is never completed,
                    // so the returned task stays pending forever.
                    if (token.IsCancellationRequested)
                        return;
                    tcs.SetResult(null);
                }
                else if (t.IsFaulted)
                    tcs.SetException(t.Exception.Flatten().InnerExceptions[0]);
                else if (t.IsCanceled)
                    tcs.SetCanceled();
            }, TaskContinuationOptions.ExecuteSynchronously);
            return tcs.Task;
        }

        /// <summary>
        /// Waits for a Task but ignores its value if cancellation was requested. Task will finish itself later but its value will be ignored in this case.
        /// </summary>
        public static Task<T> DontReturnIfCancelled<T>(this Task<T> task, System.Threading.CancellationToken token)
        {
            var tcs = new TaskCompletionSource<T>();
            task.ContinueWith(t =>
            {
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    if (token.IsCancellationRequested)
                        return;
                    tcs.SetResult(t.Result);
                }
                else if (t.IsFaulted)
                    tcs.SetException(t.Exception.Flatten().InnerExceptions[0]);
                else if (t.IsCanceled)
                    tcs.SetCanceled();
            }, TaskContinuationOptions.ExecuteSynchronously);
            return tcs.Task;
        }
        /// <summary>
        /// Waits for a Task but ignores its value if predicate is returning true. Task will finish itself later but its value will be ignored in this case.
        /// </summary>
        public static Task DontReturnIf(this Task task, Func<bool> predicate)
        {
            var tcs = new TaskCompletionSource<object>();
            task.ContinueWith(t =>
            {
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    // The predicate runs after completion on whichever thread finished the task;
                    // returning true leaves the returned task pending forever.
                    if (predicate())
                        return;
                    tcs.SetResult(null);
                }
                else if (t.IsFaulted)
                    tcs.SetException(t.Exception.Flatten().InnerExceptions[0]);
                else if (t.IsCanceled)
                    tcs.SetCanceled();
            }, TaskContinuationOptions.ExecuteSynchronously);
            return tcs.Task;

        }
        /// <summary>
        /// Waits for a Task but ignores its value if predicate is returning true. Task will finish itself later but its value will be ignored in this case.
        /// </summary>
        public static Task<T> DontReturnIf<T>(this Task<T> task, Func<T, bool> predicate)
        {
            var tcs = new TaskCompletionSource<T>();
            task.ContinueWith(t =>
            {
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    // The predicate sees the result; returning true leaves the returned task
                    // pending forever.
                    if (predicate(t.Result))
                        return;
                    tcs.SetResult(t.Result);
                }
                else if (t.IsFaulted)
                    tcs.SetException(t.Exception.Flatten().InnerExceptions[0]);
                else if (t.IsCanceled)
                    tcs.SetCanceled();
            }, TaskContinuationOptions.ExecuteSynchronously);
            return tcs.Task;

        }

        /// <summary>
        /// Attaches unobserved exception handler to a task, when it finishes. Important when task is not awaited/result isn't required. Important when you use tasks as fire and forget.
        /// </summary>
        public static void AvoidUnobserved(this Task task)
        {
            // Reading p.Exception marks the exception as observed, so it is logged instead of
            // reaching the unobserved-exception handler.
            task.ContinueWith(p =>
            {
                Log.Warn("Task is faulted", p.Exception);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
