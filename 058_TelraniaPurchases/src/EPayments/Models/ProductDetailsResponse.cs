/*
 * Extends the common response with the list of product details it returned.
 */
using System.Collections.Generic;

namespace Telrania.Purchases.EPayments.Models
{
    public class ProductDetailsResponse: CommonResponse
    {
        public List<ProductDetails> DetailsList { get; set; }
    }
}
