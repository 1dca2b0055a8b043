/*
 * Caller input for WindowsPaymentsApiService.UpdateTransactionAsync. Each property maps to the
 * same-named camelCase field of UpdateTransactionRequestDto, and a null TransactionTicket stays
 * null.
 */
namespace Melretix.Payments.Windows
{
    public class WindowsUpdateTransactionParameters
    {
        public string StoreIdKey { get; set; }
        public string PurchaseApiStoreIdKey { get; set; }
        public long? TransactionTicket { get; set; }
        public string ProductStoreId { get; set; }
        public string InAppOfferToken { get; set; }
        public string MarketTransactionId { get; set; }
    }
}
