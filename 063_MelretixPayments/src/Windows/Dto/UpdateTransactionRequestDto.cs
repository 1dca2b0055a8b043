/*
 * JSON body of the Windows update call, filled field by field from
 * WindowsUpdateTransactionParameters in WindowsPaymentsApiService.ToRequestDto.
 */
namespace Melretix.Payments.Windows.Dto
{
    internal class UpdateTransactionRequestDto
    {
        public string storeIdKey;
        public string purchaseApiStoreIdKey;
        public long? transactionTicket;
        public string productStoreId;
        public string inAppOfferToken;
        public string marketTransactionId;
    }
}
