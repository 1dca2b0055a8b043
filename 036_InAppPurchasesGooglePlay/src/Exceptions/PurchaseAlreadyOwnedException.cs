/*
 * A PurchaseResponseException subtype that passes its message and BillingClientResult unchanged to
 * the base constructor.
 */
using InAppPurchases.GooglePlay.Adapters;

namespace InAppPurchases.GooglePlay.Exceptions;

public class PurchaseAlreadyOwnedException : PurchaseResponseException
{
	public PurchaseAlreadyOwnedException(string message, BillingClientResult result) : base(message, result)
	{
	}
}
