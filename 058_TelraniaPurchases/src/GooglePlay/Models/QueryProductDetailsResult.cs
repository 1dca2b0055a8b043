/*
 * Adds the list of queried product details to the billing result.
 */
using System.Collections.Generic;

namespace Telrania.Purchases.GooglePlay.Models
{
    public class QueryProductDetailsResult : BillingResult
    {
        public List<ProductDetails> ProductsDetailsList { get; set; }
    }
}
