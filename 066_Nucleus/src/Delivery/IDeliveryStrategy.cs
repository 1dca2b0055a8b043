/*
 * Strategy types, whose M-prefixed names are aliases for the same three values, and a contract for
 * confirming a task id against a delivery queue.
 */
using System.Collections.Generic;

namespace Nucleus.Delivery
{
    public enum DeliveryStrategyType
    {
        Auto,
        Individual,
        Multiple,
        M00_AtMostOnce = Auto,
        M01_AtLeastOnce = Individual,
        M02_ExactlyOnce = Multiple
    }
    
    public interface IDeliveryStrategy<TPayload>
    {
        void Confirm(string taskId, Queue<DeliveryTask<TPayload>> deliveryQueue);
        bool IsGuaranteed { get; }
        string GetPresentationName();
    }
}
