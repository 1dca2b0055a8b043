/*
 * A store product arrives with its price as a single display string. The extensions below read a
 * numeric amount and a currency code out of that string through the shared PriceParser.Default
 * instance.
 */
using Telrania.Purchases.Utils;
namespace Telrania.Purchases.Amazon.Models
{
    public static class Extensions
    {
        /// <summary>
        /// Returns -1 when parsing fails, so callers should treat a negative price as unknown; for
        /// example, "$4.99" strips to "4.99" and gives 4.99.
        /// </summary>
        public static decimal GetPrice(this Product product)
        {
            return PriceParser.Default.TryParseDecimalPrice(product.Price, out var price)
                ? price
                : decimal.MinusOne;
        }

        /// <summary>
        /// Ignores the parser's success flag, so an empty or unrecognised price still returns
        /// "USD", the parser's fallback code.
        /// </summary>
        public static string GetCurrencyCode(this Product product)
        {
            PriceParser.Default.TryGetCurrencyCode(product.Price, out var currencyCode);
            return currencyCode;
        }
    }

    public class Product
    {
        public string Sku { get; set; }
        public string ProductType { get; set; }
        public string Price { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string SubscriptionPeriod { get; set; }
        public string FreeTrialPeriod { get; set; }

        public override string ToString()
        {
            return $"Sku: {Sku}, ProductType: {ProductType}, Price: {Price}, Title: {Title}, Description: {Description}, " +
                   $"SubscriptionPeriod: {SubscriptionPeriod}, FreeTrialPeriod: {FreeTrialPeriod}";
        }
     }
}
