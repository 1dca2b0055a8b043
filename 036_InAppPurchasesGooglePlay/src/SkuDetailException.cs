/*
 * A BillingException subtype with message-only and message-plus-inner-exception constructors, both
 * forwarding to the base.
 */
using System;

namespace InAppPurchases.GooglePlay;

public class SkuDetailException : BillingException
{
	public SkuDetailException(string message) : base(message)
	{
	}

	public SkuDetailException(string message, Exception inner) : base(message, inner)
	{
	}
}
