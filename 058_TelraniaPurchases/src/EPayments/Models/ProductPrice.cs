/*
 * Holds one price entry with every field as a string, and reads numbers and symbols from
 * TotalPrice through PriceParser.Default.
 */
using Telrania.Purchases.Utils;

namespace Telrania.Purchases.EPayments.Models
{
    public class ProductPrice
    {
        public string TotalPrice { get; set; }
        public string Price { get; set; }
        public string Tax { get; set; }
        public string TaxRate { get; set; }
        public string CurrencyCode { get; set; }
        public string Currency { get; set; }

        /// <summary>
        /// A null TotalPrice fails and leaves price at zero; "4,99 €" parses to 4.99.
        /// </summary>
        public bool TryGetTotalPriceValue(out decimal price)
        {
            return PriceParser.Default.TryParseDecimalPrice(TotalPrice, out price);
        }

        /// <summary>
        /// Removes digits, dots and commas and then trims, so "€ 4,99" gives "€".
        /// </summary>
        public string GetCurrencySymbol()
        {
            return PriceParser.Default.GetCurrencySymbol(TotalPrice);
        }
    }
}
