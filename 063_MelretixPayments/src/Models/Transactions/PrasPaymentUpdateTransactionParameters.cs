/*
 * Adds signed data and its signature to the form body that UpdateTransactionApiService posts.
 */
using Telrania.Http.Utils;

namespace Melretix.Payments.Models.Transactions
{
    public class PrasPaymentUpdateTransactionParameters : UpdateTransactionParameters
    {
        public string SignedData;
        public string Signature;

        /// <summary>
        /// Uses the same argument names as GooglePaymentUpdateTransactionParameters.
        /// </summary>
        internal override void ApplyPlatformSpecificParameters(UriQueryBuilder queryBuilder)
        {
            queryBuilder.AppendArgument("signedData", SignedData)
                .AppendArgument("signature", Signature);
        }
    }
}
