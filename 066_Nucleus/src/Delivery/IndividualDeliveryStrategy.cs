/*
 * Expects confirmations in queue order. A match on the head completes and removes it, while any
 * other id is logged and reported as a wrong-order error, then handed to a cumulative fallback
 * that completes everything up to that id.
 */
namespace Nucleus.Delivery
{
  using System.Collections.Generic;
  using Nucleus.Logging;

  public class IndividualDeliveryStrategy<TPayload> : IDeliveryStrategy<TPayload>
  {
    private readonly IDeliveryObserver _observer;
    private readonly MultipleDeliveryStrategy<TPayload> _incorrectOrderFallbackStrategy;
    private readonly LogContext _logContext;
    private static readonly Logger Log = LogManager.GetLogger("IndividualDeliveryStrategy");

    public IndividualDeliveryStrategy(IDeliveryObserver observer, LogContext logContext)
    {
      _observer = observer;
      _incorrectOrderFallbackStrategy = new MultipleDeliveryStrategy<TPayload>(_observer, logContext);
      _logContext = logContext;
    }

    public void Confirm(string taskId, Queue<DeliveryTask<TPayload>> deliveryQueue)
    {
      // Peek throws on an empty queue; the manager returns before calling here when the queue is
      // empty.
      var peek = deliveryQueue.Peek();
      if (taskId == peek.Id)
      {
        // If the head was already canceled or completed, Complete returns false and the task stays
        // at the head.
        if (peek.Complete())
        {
          deliveryQueue.Dequeue();
          Log.Debug(_logContext, $"Completed delivery task {peek}");
        }
        else
        {
          Log.Warn(_logContext, $"Cannot compete delivery task {peek}");
        }
      }
      else
      {
        var message = "Task with " + taskId + " delivered earlier than " + peek.Id;
        Log.Error(_logContext, message);
        _observer?.DeliveryError(DeliveryErrorReason.WrongOrder, message);

        _incorrectOrderFallbackStrategy.Confirm(taskId, deliveryQueue);
      }
    }

    public bool IsGuaranteed => true;

    public string GetPresentationName() => "client-individual";
  }
}
