/*
 * A separate PurchaseResponseException subtype whose constructor forwards the message and billing
 * result to the base.
 */
using InAppPurchases.GooglePlay.Adapters;

namespace InAppPurchases.GooglePlay.Exceptions;

public class PurchaseCanceledException : PurchaseResponseException
{
	public PurchaseCanceledException(string message, BillingClientResult result) : base(message, result)
	{
	}
}
