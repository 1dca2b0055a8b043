/*
 * Maps ISO currency codes to currency symbols using a table built once, in a static initializer,
 * from the region of every non-neutral culture. Lookups go through a lazily created default
 * instance.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Telrania.Purchases.Utils
{
    public class CurrencyHelper
    {
        private static CurrencyHelper _defaultInstance;

        /// <summary>
        /// Cultures whose names RegionInfo rejects are dropped. When several regions share a code,
        /// the first region's symbol wins, so a shared code such as EUR takes the symbol of
        /// whichever region comes first in culture order.
        /// </summary>
        private static readonly IDictionary<string, string> CachedMapping = CultureInfo.GetCultures(CultureTypes.AllCultures)
            .Where(c => !c.IsNeutralCulture)
            .Select(culture =>
            {
                try
                {
                return new RegionInfo(culture.Name);
                }
                catch
                {
                return null;
                }
            })
            .Where(ri => ri != null)
            .GroupBy(ri => ri.ISOCurrencySymbol)
            .ToDictionary(x => x.Key, x => x.First().CurrencySymbol);

        public static CurrencyHelper Default => _defaultInstance ?? (_defaultInstance = new CurrencyHelper());

        /// <summary>
        /// The lookup is case-sensitive because ToDictionary used the default string comparer, so
        /// "usd" finds nothing.
        /// </summary>
        public bool TryGetCurrencySymbol(string currencyCode, out string symbol)
        {
            return CachedMapping.TryGetValue(currencyCode, out symbol);
        }
    }
}
