/*
 * Confirms cumulatively: tasks are taken from the head until the given id is found, and then every
 * task taken is completed. For [A,B,C], confirming B completes A and B and leaves C.
 */
namespace Nucleus.Delivery
{
  using System.Collections.Generic;
  using Nucleus.Logging;

  public class MultipleDeliveryStrategy<TPayload> : IDeliveryStrategy<TPayload>
  {
    private static readonly Logger Log = LogManager.GetLogger("MultipleDeliveryStrategy");

    private readonly IDeliveryObserver _observer;
    private readonly LogContext _logContext;

    public MultipleDeliveryStrategy(IDeliveryObserver observer, LogContext logContext)
    {
      _observer = observer;
      _logContext = logContext;
    }

    public void Confirm(string taskId, Queue<DeliveryTask<TPayload>> deliveryQueue)
    {
      var queuedTasks = new List<DeliveryTask<TPayload>>();
      DeliveryTask<TPayload> confirmedTask = null;

      while (confirmedTask == null)
      {
        if (deliveryQueue.Count == 0) break;

        var queueTask = deliveryQueue.Dequeue();
        if (queueTask == null) break;

        queuedTasks.Add(queueTask);

        if (queueTask.Id == taskId)
        {
          confirmedTask = queueTask;
        }
      }

      if (confirmedTask != null)
      {
        foreach (var queuedTask in queuedTasks)
        {
          // A task canceled earlier cannot be completed, so it is only logged.
          if (queuedTask.Complete())
          {
            Log.Info(_logContext, $"Completed delivery task {queuedTask}");
          }
          else
          {
            Log.Warn(_logContext, $"Can't complete delivery task {queuedTask}");
          }
        }
      }
      else
      {
        // Without a match, the loop stopped because the queue emptied or yielded null. The removed
        // tasks go back to the tail, which restores the original order when the queue had emptied.
        queuedTasks.ForEach(deliveryQueue.Enqueue);
        Log.Warn(_logContext, "Delivery task with id " + taskId + " not present in delivery queue");
      }
    }

    public bool IsGuaranteed => true;

    public string GetPresentationName() => "client-multiple";
  }
}
