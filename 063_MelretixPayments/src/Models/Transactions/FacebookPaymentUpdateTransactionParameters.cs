/*
 * Adds the signed request and subscription id to the form body that UpdateTransactionApiService
 * builds for an update.
 */
using Telrania.Http.Utils;

namespace Melretix.Payments.Models.Transactions
{
    public class FacebookPaymentUpdateTransactionParameters : UpdateTransactionParameters
    {
        public string SignedRequest;
        public string SubscriptionId;
        
        /// <summary>
        /// Called after the shared arguments are appended and before the optional ones.
        /// </summary>
        internal override void ApplyPlatformSpecificParameters(UriQueryBuilder queryBuilder)
        {
            queryBuilder
                .AppendArgument("signedRequest", SignedRequest)
                .AppendArgument("subscriptionId", SubscriptionId);
        }
    }
}
