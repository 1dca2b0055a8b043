using System.Threading;
using System.Threading.Tasks;
using XLog;

namespace Slots.Common.Helpers
{
    /// <summary>
    /// A task that is not awaited still reports its error.
    /// </summary>
    public static class TaskExtensions
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(TaskExtensions));

        /// <summary>
        /// Logs the task's exception if it fails; a cancelled or successful task logs nothing.
        /// </summary>
        public static void TrackError(this Task task)
        {
            task.ContinueWith(t => Log.Error("Unobserved task failed", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Logs the named operation's exception if the task fails, and hands the task on.
        /// </summary>
        public static Task TrackError(this Task task, string operationName)
        {
            task.ContinueWith(t => Log.Error($"{operationName} failed", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            return task;
        }

        /// <summary>
        /// Waits for the task, or only until the token is cancelled (then throws
        /// OperationCanceledException while the task runs on).
        /// </summary>
        public static async Task WithCancellation(this Task task, CancellationToken cancellationToken)
        {
            await task.ContinueWith(_ => { }, cancellationToken, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default).ConfigureAwait(false);
            await task.ConfigureAwait(false);
        }

        /// <summary>
        /// The task's result, or OperationCanceledException once the token is cancelled first.
        /// </summary>
        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            await ((Task)task).WithCancellation(cancellationToken).ConfigureAwait(false);
            return task.Result;
        }
    }
}
