/*
 * Keeps pending delivery tasks in a FIFO queue and hands confirmations to a pluggable strategy.
 * CreateTask appends a task, the strategy removes and completes tasks on ConfirmDelivery, and
 * CancelAll cancels whatever is left and drops it. Every queue access, including the strategy
 * call, runs under one lock, so strategies need no locking of their own.
 */
namespace Nucleus.Delivery
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using Nucleus.Logging;

  public class DefaultDeliveryManager<TPayload> : IDeliveryManager<TPayload>
  {
    private static readonly Logger Log = LogManager.GetLogger("DefaultDeliveryManager");
    private readonly LogContext _logContext;
    private readonly Queue<DeliveryTask<TPayload>> _deliveryQueue = new Queue<DeliveryTask<TPayload>>(2048);
    private readonly object _syncRoot = new object();
    
    public DefaultDeliveryManager(IDeliveryStrategy<TPayload> deliveryStrategy, LogContext logContext)
    {
      DeliveryStrategy = deliveryStrategy ?? throw new ArgumentException("Delivery strategy can't be null");
      _logContext = logContext;
    }
    
    public IDeliveryStrategy<TPayload> DeliveryStrategy { get; }

    public DeliveryTask<TPayload> LastTask
    {
      get
      {
        lock (_syncRoot)
        {
          return _deliveryQueue.Count == 0 ? null : _deliveryQueue.Last();
        }
      }
    }

    public DeliveryTask<TPayload> CreateTask(Message<TPayload> message, CancellationToken cancellationToken)
    {
      var deliveryTask = new DeliveryTask<TPayload>(message, cancellationToken);
      lock (_syncRoot)
      {
        _deliveryQueue.Enqueue(deliveryTask);
      }

      return deliveryTask;
    }

    public void ConfirmDelivery(string taskId)
    {
      if (taskId == null)
      {
        Log.Debug(_logContext, "Cannot confirm taskId, value is null");
        return;
      }

      lock (_syncRoot)
      {
        // Returning here means a strategy never receives an empty queue; the individual strategy
        // peeks at the head, which would throw on an empty queue.
        if (_deliveryQueue.Count == 0)
        {
          Log.Debug(_logContext, "Cannot confirm taskId " + taskId + 
                                 ", delivery queue is empty for strategy " + DeliveryStrategy.GetPresentationName());
          return;
        }

        DeliveryStrategy.Confirm(taskId, _deliveryQueue);
      }

      Log.Debug(_logContext, "Delivery task (id=" + taskId + ") confirmed by " +
                             DeliveryStrategy.GetPresentationName() + " strategy");
    }

    public void CancelAll()
    {
      lock (_syncRoot)
      {
        foreach (var deliveryTask in _deliveryQueue)
        {
          // Tasks that already completed ignore the cancel, while pending ones end canceled for
          // whoever awaits them.
          deliveryTask.Cancel();
        }

        _deliveryQueue.Clear();
      }
    }

    public List<DeliveryTask<TPayload>> GetUndelivered()
    {
      lock (_syncRoot)
      {
        // Returns a copy taken under the lock, so callers can iterate it while the queue keeps
        // changing.
        return _deliveryQueue.ToList();
      }
    }
  }
}
