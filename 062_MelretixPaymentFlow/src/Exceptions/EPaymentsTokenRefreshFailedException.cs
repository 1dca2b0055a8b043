/*
 * Wraps an auth token refresh failure, keeping it as the inner exception and its message in the
 * text.
 */
namespace Melretix.PaymentFlow.Exceptions
{
    using System;

    public class EPaymentsTokenRefreshFailedException : PurchasingUnavailableException
    {
        public EPaymentsTokenRefreshFailedException(Exception exception) : base($"Unable to refresh AuthToken with exception: {exception.Message}", exception)
        {
        }
    }
}
