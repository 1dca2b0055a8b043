/*
 * Carries one batch of purchase updates: request id, status, user data, a list of receipts and a
 * HasMore flag. ToString prints a null receipt list as "null" and prints the other receipts
 * through their own ToString.
 */
using System.Collections.Generic;

namespace Telrania.Purchases.Amazon.Models
{
    public class PurchaseUpdatesResponse
    {
        public string RequestId { get; set; }
        public string RequestStatus { get; set; }
        public UserData UserData { get; set; }
        public List<Receipt> Receipts { get; set; }
        public bool HasMore { get; set; }

        public override string ToString()
        {
            return $"RequestId: {RequestId}, RequestStatus: {RequestStatus}," +
                   $" UserData: {UserData}," +
                   $" Receipts: {(Receipts != null ? $"[{string.Join(", ", Receipts)}]" : "null")}," +
                   $" HasMore: {HasMore}";
          }
    }
}
