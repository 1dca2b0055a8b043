/*
 * Lets a caller stop waiting for a task when a token is cancelled, without stopping the task
 * itself. WithCancellationIf applies this only when its condition holds and otherwise returns the
 * original task. WithCancellation races the task against a TaskCompletionSource that the token's
 * registration completes. If the token wins, it logs, hands the still-running task to
 * AwaitComplete so its later outcome is observed and logged, and throws
 * OperationCanceledException.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using XLog;

// ReSharper disable once CheckNamespace
namespace RemoteResources
{
    public static class TaskCancellationExtensions
    {
        #region Task

        /// <summary>
        /// The delegate runs once, synchronously, at call time, not when the token fires.
        /// </summary>
        public static Task WithCancellationIf(this Task task, CancellationToken token, Func<bool> condition)
        {
            return condition() ? WithCancellation(task, token) : task;
        }

        public static Task WithCancellationIf(this Task task, CancellationToken token, bool condition)
        {
            return condition ? WithCancellation(task, token) : task;
        }

        internal static async Task WithCancellation(this Task task, CancellationToken token)
        {
            // A finished task is awaited directly, so its result or exception passes through even
            // if the token is already cancelled.
            if (task.IsCompleted)
            {
                await task;
            }
            else
            {
                var tcs = new TaskCompletionSource<bool>();
                // An already-cancelled token runs the callback at once, ending the race
                // immediately; disposing the registration stops later cancellation from completing
                // tcs.
                using (token.Register(() => tcs.SetResult(true)))
                {
                    // WhenAny does not rethrow a faulted task, so the checks below decide the
                    // outcome.
                    await Task.WhenAny(task, tcs.Task);
                    if (task.IsCompleted)
                    {
                        // Awaiting again rethrows the task's own exception or cancellation.
                        await task;
                    }
                    else if (tcs.Task.IsCompleted)
                    {
                        Log.Warn($"Task was forcibly canceled.");
                        AwaitComplete(task);
                        // Created without the token, so its CancellationToken is None.
                        throw new OperationCanceledException();
                    }
                    else
                    {
                        // Reached only if neither task reports completion after WhenAny returns.
                        Log.Warn($"Task was forcibly canceled. Invalid state.");
                        AwaitComplete(task);
                        throw new OperationCanceledException("Invalid state.");
                    }
                }
            }
        }
        
        public static Task<T> WithCancellationIf<T>(this Task<T> task, CancellationToken token, Func<bool> condition)
        {
            return condition() ? WithCancellation<T>(task, token) : task;
        }

        public static Task<T> WithCancellationIf<T>(this Task<T> task, CancellationToken token, bool condition)
        {
            return condition ? WithCancellation<T>(task, token) : task;
        }

        /// <summary>
        /// Same race as the non-generic version, but passes the task's result through when the task
        /// wins.
        /// </summary>
        internal static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken token)
        {
            if (task.IsCompleted)
            {
                return await task;
            }
            
            var tcs = new TaskCompletionSource<bool>();
            using (token.Register(() => tcs.SetResult(true)))
            {
                await Task.WhenAny(task, tcs.Task);
                if (task.IsCompleted)
                {
                    return await task;
                }
                else if (tcs.Task.IsCompleted)
                {
                    Log.Warn($"Task was forcibly canceled.");
                    AwaitComplete(task);
                    throw new OperationCanceledException();
                }
                else
                {
                    Log.Warn($"Task was forcibly canceled. Invalid state.");
                    AwaitComplete(task);
                    throw new OperationCanceledException("Invalid state.");
                }
            }
        }

        private static async void AwaitComplete(Task task)
        {
            // catch unawaited exceptions to avoid crashes
            // because we are in an async void function
            try
            {
                Log.Info($"Awaiting task completion.");
                // ConfigureAwait(false) lets the logging continuation run without the caller's
                // context.
                await task.ConfigureAwait(false);
                Log.Info($"Awaiting task completed.");
            }
            catch (Exception e)
            {
                Log.Warn($"Awaiting task completed.", e);
            }
        }

        /// <summary>
        /// One logger shared by all methods, created when the class is first used.
        /// </summary>
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(TaskCancellationExtensions));

        #endregion
    }
}
