/*
 * Declares delivery task states and a manager contract that creates a task per message, confirms
 * tasks by id, cancels all of them, exposes the last one and lists the undelivered ones.
 */
using System.Collections.Generic;
using System.Threading;

namespace Nucleus.Delivery
{
    enum DeliveryTaskStatus
    {
        New,
        Canceled,
        Completed
    }
    
    public interface IDeliveryManager<TPayload>
    {
        IDeliveryStrategy<TPayload> DeliveryStrategy { get; }
        DeliveryTask<TPayload> CreateTask(Message<TPayload> message, CancellationToken cancellationToken);
        void ConfirmDelivery(string taskId);
        void CancelAll();
        DeliveryTask<TPayload> LastTask { get; }
        List<DeliveryTask<TPayload>> GetUndelivered();        
    }
}
