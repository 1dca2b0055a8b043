/*
 * Gives Google Play the payment extra's transaction id as the purchase's developer payload.
 */
using InAppPurchases.GooglePlay;
using Slots.Common.PaymentsV2.NPS;

namespace BrivaRix.Android
{
  public class GooglePlayExtraProvider : IGooglePlayExtraProvider<PaymentExtra>
  {
    public string GetDeveloperPayload(PaymentExtra extra)
    {
      return extra.TransactionId;
    }
  }
}
