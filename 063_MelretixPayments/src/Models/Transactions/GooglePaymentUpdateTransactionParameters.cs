/*
 * Adds signed data and its signature to the form body that UpdateTransactionApiService builds for
 * an update.
 */
using Telrania.Http.Utils;

namespace Melretix.Payments.Models.Transactions
{
    public class GooglePaymentUpdateTransactionParameters : UpdateTransactionParameters
    {
        public string SignedData;
        public string Signature;

        /// <summary>
        /// Uses the same argument names as PrasPaymentUpdateTransactionParameters.
        /// </summary>
        internal override void ApplyPlatformSpecificParameters(UriQueryBuilder queryBuilder)
        {
            queryBuilder.AppendArgument("signedData", SignedData)
                .AppendArgument("signature", Signature);
        }
    }
}
