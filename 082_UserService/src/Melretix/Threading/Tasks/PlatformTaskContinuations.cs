using System;
using System.Threading.Tasks;

namespace Melretix.Threading.Tasks
{
    /// <summary>
    /// Continuations beside PlatformTask's awaits. They run on the default scheduler, so a
    /// continuation never waits for the UI thread that started the task.
    /// </summary>
    public static class PlatformTaskContinuations
    {
        public static Task ContinueWithSafe(this Task task, Action<Task> continuationAction)
        {
            return task.ContinueWith(continuationAction, TaskScheduler.Default);
        }

        public static Task<TNewResult> ContinueWithSafe<TResult, TNewResult>(this Task<TResult> task, Func<Task<TResult>, TNewResult> continuationFunction,
            TaskContinuationOptions continuationOptions)
        {
            return task.ContinueWith(continuationFunction, System.Threading.CancellationToken.None, continuationOptions, TaskScheduler.Default);
        }
    }
}
