/*
 * Wraps a purchase outcome as a result DTO and an error DTO. The result's public fields carry
 * payment id, amount, currency, quantity, request id, status and signed request.
 */
using System;

namespace Telrania.Purchases.Facebook.Models
{
    public class FBPurchaseResult
    {
        public FBPurchaseResultDTO Result { get; set; }

        public FBPurchaseErrorDTO Error { get; set; }
    }

    [Serializable]
    public class FBPurchaseResultDTO
    {
        public string payment_id;
        public double amount;
        public string currency;
        public double quantity;
        public string request_id;
        public string status;
        public string signed_request;
    }
}
