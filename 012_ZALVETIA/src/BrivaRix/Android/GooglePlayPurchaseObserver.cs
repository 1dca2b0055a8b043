using InAppPurchases;
using InAppPurchases.GooglePlay;
using Slots.Common.PaymentsV2.NPS;

namespace BrivaRix.Android
{
  /// <summary>
  /// Receives every purchase flow callback; all handlers do nothing, so purchase events have no
  /// effect at this level.
  /// </summary>
  public class GooglePlayPurchaseObserver : IGooglePlayPurchaseObserver
  {
    public void OnInitStarted()
    {
    }

    public void OnInitCompleted()
    {
    }

    public void OnInitFailed()
    {
    }

    public void OnGetPurchasesCompleted(string response, bool recovery)
    {
    }

    public void OnGetPurchasesFailed(string message, bool recovery)
    {
    }

    public void OnLaunchStoreViewCompleted(string response)
    {
    }

    public void OnLaunchStoreViewFailed(string message)
    {
    }

    public void OnPurchaseCompleted(string response)
    {
    }

    public void OnPurchaseCanceled(string response)
    {
    }

    public void OnPurchaseFailed(string response, string message)
    {
    }

    public void OnPurchaseConsumed(bool recovery)
    {
    }

    public void OnPurchaseConsumeFailed(string message, bool recovery)
    {
    }

    public void OnPaymentInProcess(Payment<GooglePlayPurchase, PaymentExtra> payment)
    {
    }

    public void OnPaymentResult(Payment<GooglePlayPurchase, PaymentExtra> payment)
    {
    }
  }
}
