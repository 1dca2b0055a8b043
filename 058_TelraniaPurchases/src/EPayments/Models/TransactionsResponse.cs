/*
 * Adds three lists to the common response: product ids, purchase data records, and their signature
 * strings.
 */
using System.Collections.Generic;

namespace Telrania.Purchases.EPayments.Models
{
    public class TransactionsResponse: CommonResponse
    {
        public List<string> ProductIds { get; set; }
        public List<PurchaseData> PurchasesData { get; set; }
        public List<string> PurchasesDataSignatures { get; set; }
    }
}
