/*
 * Observer whose error and termination callbacks do nothing, for cases where delivery events need
 * no handling.
 */
namespace Nucleus.Delivery
{
  using System;

  public class NullDeliveryObserver : IDeliveryObserver
  {
    public void DeliveryError(DeliveryErrorReason reason, string message = null, Exception e = null)
    {
    }

    public void Terminated(string message = null, Exception e = null)
    {
    }
  }
}
