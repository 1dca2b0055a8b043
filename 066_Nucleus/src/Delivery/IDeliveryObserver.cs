/*
 * Callback contract for delivery failures and termination, where every message and exception
 * argument is optional.
 */
using System;

namespace Nucleus.Delivery
{
    public interface IDeliveryObserver
    {
        void DeliveryError(DeliveryErrorReason reason, string message = null, Exception e = null);
        void Terminated(string message = null, Exception e = null);
    }

    public enum DeliveryErrorReason
    {
        WrongOrder,
        RejectFailed
    }
}
