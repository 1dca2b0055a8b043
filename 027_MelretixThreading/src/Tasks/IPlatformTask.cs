using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Melretix.Threading.Tasks
{
    /// <summary>
    /// Task operations routed to the host's own way of awaiting and waiting, so shared code never
    /// touches Task directly.
    /// </summary>
    public interface IPlatformTask
    {
        ConfiguredTaskAwaitable ConfigureAwait(Task task, bool continueOnCapturedContext);

        ConfiguredTaskAwaitable<TResult> ConfigureAwait<TResult>(Task<TResult> task, bool continueOnCapturedContext);

        Task ContinueWith(Task task, Action<Task> continuationAction);
        Task<TResult> ContinueWith<TResult>(Task task, Func<Task, TResult> continuationFunction, TaskContinuationOptions continuationOptions);
        Task Delay(int millisecondsDelay);

        Task Delay(int millisecondsDelay, CancellationToken cancellationToken);
    }
}
