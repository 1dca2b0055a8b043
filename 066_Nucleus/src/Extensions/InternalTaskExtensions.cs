namespace Nucleus.Extensions
{
  using System;
  using System.Threading;
  using System.Threading.Tasks;
  using Nucleus.Logging;

  public static class InternalTaskExtensions
  {
    private static readonly Logger Log = LogManager.GetLogger("InternalTaskExtensions");

    /// <summary>
    /// Attaches a continuation that only reads and logs the exception, so a fault is observed and
    /// not reported later as unobserved.
    /// </summary>
    internal static void AvoidUnobserved(this Task task, LogContext logContext)
    {
      task.ContinueWith(
              p => Log.Warn(logContext, "Task is faulted", p.Exception),
              TaskContinuationOptions.OnlyOnFaulted);
    }

    internal static Task WithAvoidUnobserved(this Task task, LogContext logContext)
    {
      AvoidUnobserved(task, logContext);
      return task;
    }

    internal static Task<T> WithAvoidUnobserved<T>(this Task<T> task, LogContext logContext)
    {
      AvoidUnobserved(task, logContext);
      return task;
    }

    /// <summary>
    /// Cancelling the token cancels only the returned continuation; the underlying task keeps
    /// running, which is why it is first marked as observed. Reading Result rethrows any fault
    /// wrapped in an AggregateException.
    /// </summary>
    internal static Task<T> WithCancellation<T>(this Task<T> task, LogContext logContext, CancellationToken cancellationToken)
    {
      AvoidUnobserved(task, logContext);
      return cancellationToken.CanBeCanceled ? 
        task.ContinueWith(t => t.Result, 
          cancellationToken, TaskContinuationOptions.ExecuteSynchronously, 
          TaskScheduler.Default)
        : task;
    }

    /// <summary>
    /// Always throws OperationCanceledException, whether the task succeeded, was cancelled or
    /// faulted; callers use it only where the task finishing at all means the connection was
    /// cancelled.
    /// </summary>
    internal static async Task HandleAlreadyCompletedTask(Task task)
    {
      // For some reason .NET throws TaskCancelledException for the already cancelled task but not flagged with CancellationToken.
      // Therefore manually invoke awaiter and catch it. Evidence:
      // (In UWP) System.Threading.Tasks.TaskCanceledException was unhandled by user code
      //   HResult = -2147483638
      //   Message = "A task was canceled."
      try
      {
        await task.ConfigureAwait(false);
      }
      catch (OperationCanceledException e)
      {
        // Must be never thrown, is it better to make an exception here? Yes, because this situation may 
        // reveal some misuse of the API.
        throw new OperationCanceledException("Connection completion source canceled from outside", e);
      }
      catch (Exception e)
      {
        throw new OperationCanceledException("Connection completion source canceled from outside. Unexpected case!",
          e);
      }

      throw new OperationCanceledException("Connection completion source canceled from outside");
    }
  }
}
