/*
 * Supplies the user id and token fields for an update that UpdateTransactionApiService posts with
 * these parameters.
 */
using Telrania.Http.Utils;

namespace Melretix.Payments.Models.Transactions
{
    public class AmazonPaymentUpdateTransactionParameters : UpdateTransactionParameters
    {
        public string AmazonUserId;
        public string Token;
        
        /// <summary>
        /// Runs after the shared recovery and paymentMethodId arguments and before the optional
        /// ones.
        /// </summary>
        internal override void ApplyPlatformSpecificParameters(UriQueryBuilder queryBuilder)
        {
            queryBuilder
                .AppendArgument("amazonUserId", AmazonUserId)
                .AppendArgument("token", Token);
        }
    }
}
