/*
 * Describes one product by its id, title, description, type, billing cycle and trial period, all
 * as strings, plus its list of prices.
 */
using System.Collections.Generic;

namespace Telrania.Purchases.EPayments.Models
{
    public class ProductDetails
    {
        public string ProductId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public string BillingCycle { get; set; }
        public string TrialPeriod { get; set; }

        public List<ProductPrice> Prices { get; set; }
    }
}
