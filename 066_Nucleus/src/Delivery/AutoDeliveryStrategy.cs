/*
 * Confirms cumulatively and without a delivery guarantee. Each confirmation completes and removes
 * tasks from the queue head, up to and including the task with the matching id.
 */
namespace Nucleus.Delivery
{
  using System.Collections.Generic;

  public class AutoDeliveryStrategy<TPayload> : IDeliveryStrategy<TPayload>
  {
    private readonly IDeliveryObserver _observer;

    public AutoDeliveryStrategy(IDeliveryObserver observer)
    {
      _observer = observer;
    }

    /// <summary>
    /// For queue [A,B,C], confirming B completes A and B and leaves C. An unknown id drains and
    /// completes the whole queue.
    /// </summary>
    public void Confirm(string taskId, Queue<DeliveryTask<TPayload>> deliveryQueue)
    {
      DeliveryTask<TPayload> task;
      do
      {
        if (deliveryQueue.Count == 0) break;
        task = deliveryQueue.Dequeue();
        task.Complete();
      }
      while (task.Id != taskId);
    }

    public bool IsGuaranteed => false;

    public string GetPresentationName() => "client-auto";
  }
}
