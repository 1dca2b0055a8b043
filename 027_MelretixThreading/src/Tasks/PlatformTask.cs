using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Melretix.Threading.Tasks
{
    /// <summary>
    /// Single entry point for task operations; like PlatformTaskFactory, every call routes through
    /// one shared IPlatformTask fixed at type initialization.
    /// </summary>
    public static class PlatformTask
    {
        private static readonly IPlatformTask PlatformTaskImpl = new MobileTask();

        /// <summary>
        /// Without an argument the continuation returns to the captured context, as a plain await does.
        /// </summary>
        public static ConfiguredTaskAwaitable ConfigureAwaitSafe(this Task task, bool continueOnCapturedContext = true)
        {
            return PlatformTaskImpl.ConfigureAwait(task, continueOnCapturedContext);
        }

        public static ConfiguredTaskAwaitable<TResult> ConfigureAwaitSafe<TResult>(this Task<TResult> task, bool continueOnCapturedContext = true)
        {
            return PlatformTaskImpl.ConfigureAwait(task, continueOnCapturedContext);
        }

        public static Task ContinueWithSafe(this Task task, Action<Task> continuationAction)
        {
            return PlatformTaskImpl.ContinueWith(task, continuationAction);
        }

        public static Task<TResult> ContinueWithSafe<TResult>(this Task task, Func<Task, TResult> continuationFunction, TaskContinuationOptions continuationOptions)
        {
            return PlatformTaskImpl.ContinueWith(task, continuationFunction, continuationOptions);
        }

        public static Task Delay(int millisecondsDelay)
        {
            return PlatformTaskImpl.Delay(millisecondsDelay);
        }

        public static Task Delay(int millisecondsDelay, CancellationToken cancellationToken)
        {
            return PlatformTaskImpl.Delay(millisecondsDelay, cancellationToken);
        }
    }
}
