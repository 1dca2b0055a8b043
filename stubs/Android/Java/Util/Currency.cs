// Stand-in for java.util.Currency, read from .NET's region data.
using System.Globalization;
using System.Linq;
using Android.Runtime;

namespace Java.Util
{
    [Register("java/util/Currency", DoNotGenerateAcw = true)]
    public sealed class Currency : Java.Lang.Object
    {
        Currency(string currencyCode, string symbol)
        {
            CurrencyCode = currencyCode;
            Symbol = symbol;
        }

        public string CurrencyCode { get; }
        public string Symbol { get; }

        public static Currency GetInstance(string currencyCode)
        {
            // A null code throws IllegalArgumentException here, not Java's NullPointerException;
            // the symbol is the first matching region's.
            var region = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(c => { try { return new RegionInfo(c.Name); } catch (System.ArgumentException) { return null; } })
                .FirstOrDefault(r => r != null && r.ISOCurrencySymbol == currencyCode);
            if (region == null)
                throw new Java.Lang.IllegalArgumentException("Unsupported ISO 4217 currency code: " + currencyCode);
            return new Currency(currencyCode, region.CurrencySymbol);
        }
    }
}
