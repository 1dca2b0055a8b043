/*
 * Adds the list of purchases to the billing result's code and message.
 */
using System.Collections.Generic;

namespace Telrania.Purchases.GooglePlay.Models
{
    public class PurchasesBillingResult : BillingResult
    {
        public List<Purchase> Purchases { get; set; }
    }
}
