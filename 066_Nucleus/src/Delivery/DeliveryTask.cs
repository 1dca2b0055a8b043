/*
 * Wraps a message in an awaitable completion handle keyed by a fresh GUID, which is also stamped
 * on the message's AcknowledgeId. The task ends exactly once: whichever of Complete, Cancel or the
 * cancellation token comes first wins, and later attempts return false.
 */
namespace Nucleus.Delivery
{
  using System;
  using System.Threading;
  using System.Threading.Tasks;

  public class DeliveryTask<TPayload>
  {
    public readonly Message<TPayload> Message;
    public readonly string Id;

    internal CancellationToken CancellationToken { get; }

    /// <summary>
    /// Continuations run asynchronously, so awaiters do not resume inline inside Complete or
    /// Cancel, which the manager calls under its lock.
    /// </summary>
    private readonly TaskCompletionSource<bool> _tcs =
      new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
    
    private CancellationTokenRegistration _registration;

    public DeliveryTask(Message<TPayload> message, CancellationToken cancellationToken)
    {
      Message = message;
      Id = Guid.NewGuid().ToString();
      Message.AcknowledgeId = Id;
      CancellationToken = cancellationToken;
      _registration = cancellationToken.Register(() =>
      {
        Cancel();
      });
    }

    public Task Task => _tcs.Task;

    public bool Complete()
    {
      _registration.Dispose();
      return _tcs.TrySetResult(true);
    }

    public bool Cancel()
    {
      _registration.Dispose();
      return _tcs.TrySetCanceled();
    }

    public override string ToString() => $"Delivery task(id={Id}, status={GetStatus()}, message={Message})";
    
    internal DeliveryTaskStatus GetStatus()
    {
      // Checked first because a canceled task also reports IsCompleted.
      if (_tcs.Task.IsCanceled)
        return DeliveryTaskStatus.Canceled;
      
      if (_tcs.Task.IsCompleted) 
        return DeliveryTaskStatus.Completed;
      
      return DeliveryTaskStatus.New;
    }
  }
}
