/*
 * Adds the native transaction id and receipt data to the form body that
 * UpdateTransactionApiService builds.
 */
using Telrania.Http.Utils;

namespace Melretix.Payments.Models.Transactions
{
    public class ApplePaymentUpdateTransactionParameters : UpdateTransactionParameters
    {
        public string NativeTransactionId;
        public string ReceiptData;
        
        /// <summary>
        /// Called between the shared arguments and the optional paymentTypeId and transactionTicket
        /// arguments.
        /// </summary>
        internal override void ApplyPlatformSpecificParameters(UriQueryBuilder queryBuilder)
        {
            queryBuilder.AppendArgument("nativeTransactionId", NativeTransactionId)
                .AppendArgument("receiptData", ReceiptData);
        }
    }
}
