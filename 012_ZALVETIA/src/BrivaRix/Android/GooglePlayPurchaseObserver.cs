using InAppPurchases;
using InAppPurchases.GooglePlay;
using Slots.Common.PaymentsV2.NPS;

namespace BrivaRix.Android
{
  /// <summary>
  /// Receives every purchase flow callback; a payment's result is told on as a canceled or failed
  /// purchase, and the handlers themselves do nothing, so purchase events have no effect at this level.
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
      // A purchase that did not end paid is told as canceled by the buyer or as failed.
      if (payment.Purchase?.Status == PurchaseStatus.UserCanceled)
        OnPurchaseCanceled(payment.Purchase.PurchaseOriginalJson);
      else if (payment.Error != PaymentError.None)
        OnPurchaseFailed(payment.Purchase?.PurchaseOriginalJson, payment.ErrorDescription);
    }
  }
}
