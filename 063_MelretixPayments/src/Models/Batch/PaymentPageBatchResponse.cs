#nullable enable

namespace Melretix.Payments.Models.Batch
{
    /// <summary>
    /// Response DTO for Payment Page batch request.
    /// </summary>
    public class PaymentPageBatchResponse
    {
        ///<summary>
        ///Pages list
        ///</summary>
        public BatchPaymentPage[] pages = null!;
    }
}
