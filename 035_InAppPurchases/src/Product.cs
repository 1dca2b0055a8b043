/*
 * Holds one store product's identity, availability and pricing, plus an optional string map of
 * extra values that is created on the first SetAdditionalValue.
 */
using System.Collections.Generic;

namespace InAppPurchases
{
    public class Product
    {
        public readonly string Sku;
        public bool IsAvailable;
        public decimal Price;
        public string CurrencySymbol;
        public string CurrencyCode;
        public string FormattedPrice;
        Dictionary<string, string> _additionalValues;

        public Product(string sku)
        {
            Sku = sku;
        }

        /// <summary>
        /// Returns false with a null value until some extra value has been set.
        /// </summary>
        public bool TryGetAdditionalValue(string key, out string value)
        {
            value = null;
            return _additionalValues != null && _additionalValues.TryGetValue(key, out value);
        }

        public void SetAdditionalValue(string key, string value)
        {
            if (_additionalValues == null)
            {
                _additionalValues = new Dictionary<string, string>();
            }
            // Setting an existing key overwrites its value.
            _additionalValues[key] = value;
        }

        /// <summary>
        /// An unavailable product shows only its Sku; an available one falls back to Price when
        /// FormattedPrice is null.
        /// </summary>
        public override string ToString()
        {
            return IsAvailable ? "Sku: " + Sku + ", FormattedPrice: " + (FormattedPrice ?? Price.ToString()) : ("Product[" + Sku + "] not available");
        }
    }
}
