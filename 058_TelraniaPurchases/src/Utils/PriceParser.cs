/*
 * Extracts amounts, currency codes and symbols from display price strings such as "$4.99" or
 * "1.234,56 €". Parsing an amount strips everything except digits, dots and commas, then decides
 * which separator is the decimal point. Finding a currency first checks this instance's preferred
 * code-to-symbol map, then scans cached culture regions, and falls back to USD when nothing
 * matches. The default instance and the region cache are static and created on first use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Telrania.Purchases.Utils
{
    public class PriceParser
    {
        /// <summary>
        /// Checked before any region scan, so "$" resolves to USD rather than to another dollar
        /// currency.
        /// </summary>
        private static readonly Dictionary<string, string> DefaultPreferredCurrencySymbols = new Dictionary<string, string>
        {
            { "USD", "$" },
            { "EUR", "€" },
            { "GBP", "£" },
            { "JPY", "¥" }
        };

        private static PriceParser _defaultInstance;
        private static RegionInfo[] _regionsInfoCache;
        public static PriceParser Default => _defaultInstance ?? (_defaultInstance = new PriceParser(DefaultPreferredCurrencySymbols));

        /// <summary>
        /// Builds the regions of all specific cultures on the first call and reuses them
        /// afterwards; cultures that RegionInfo rejects with ArgumentException are skipped.
        /// </summary>
        private static RegionInfo[] GetRegions()
        {
            var regions = _regionsInfoCache;
            if (regions == null)
            {
                regions = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                                    .Select(c => { try { return new RegionInfo(c.Name); } catch (ArgumentException) { return null; } })
                                    .Where(r => r != null)
                                    .ToArray();
                _regionsInfoCache = regions;
            }
            return regions;
        }

        private Dictionary<string, string> PreferredCurrencySymbolsDict { get; }

        public PriceParser(Dictionary<string, string> preferredCurrencySymbolsDict)
        {
            // Copies the given map, so later changes to the caller's dictionary don't reach this
            // parser.
            PreferredCurrencySymbolsDict = new Dictionary<string, string>(preferredCurrencySymbolsDict);
        }

        /// <summary>
        /// Replaces the entries in place. Because Default is shared, changing its map affects every
        /// caller, including the product price extensions.
        /// </summary>
        public void SetPreferredCurrencySymbols(Dictionary<string, string> preferredCurrencySymbolsDict)
        {
            PreferredCurrencySymbolsDict.Clear();
            foreach (var pair in preferredCurrencySymbolsDict)
            {
                PreferredCurrencySymbolsDict.Add(pair.Key, pair.Value);
            }
        }

        public bool TryParseDecimalPrice(string priceString, out decimal price)
        {
            // Null fails with a price of zero, and so does any string with no digits once
            // stripped.
            if (priceString == null)
            {
                price = default(decimal);
                return false;
            }

            // Drops letters, symbols and spaces, so "US$ 1,234.56" becomes "1,234.56".
            var number = Regex.Replace(priceString, "[^0-9.,]", "");
            // When both separators appear, the last one is the decimal point: "1.234,56" and
            // "1,234.56" both become "1234.56". A lone comma is also read as decimal, so "1,234"
            // parses as 1.234.
            if (number.Contains(",") && number.Contains("."))
            {
                if (number.LastIndexOf(",", StringComparison.Ordinal) > number.LastIndexOf(".", StringComparison.Ordinal))
                    number = number.Replace(".", "").Replace(",", ".");
                else
                    number = number.Replace(",", "");
            }
            else if (number.Contains(","))
                number = number.Replace(",", ".");

            return decimal.TryParse(number, NumberStyles.Any, CultureInfo.InvariantCulture, out price);
        }

        public bool TryGetCurrencyCode(string priceString, out string currencyCode)
        {
            // Null or empty input fails but still sets USD, the same default used when no currency
            // matches.
            if (string.IsNullOrEmpty(priceString))
            {
                currencyCode = "USD";
                return false;
            }

            //Trying to find symbols from predefined list first -> 
            if (CheckInPredefinedCurrencySymbols(priceString, out currencyCode))
            {
                return true;
            }

            //Then trying to find in the cultures symbols
            var regions = GetRegions();
            // A region matches through its ISO code anywhere in the string, or through its symbol
            // only if that symbol has no Latin letters. The first match in cache order supplies
            // the code.
            foreach (var ri in regions)
            {
                if ((priceString.Contains(ri.CurrencySymbol) && !Regex.Match(ri.CurrencySymbol, "[a-zA-Z]").Success) 
                        || priceString.Contains(ri.ISOCurrencySymbol))
                {
                    currencyCode = ri.ISOCurrencySymbol;
                    return true;
                }
            }

            currencyCode = "USD";
            return false;
        }

        /// <summary>
        /// Removes digits, dots and commas and trims, so "US$ 5" gives "US$".
        /// </summary>
        public string GetCurrencySymbol(string priceString)
        {
            return Regex.Replace(priceString, "[0-9.,]", "").Trim();
        }

        /// <summary>
        /// Matches if either the code or the symbol appears anywhere in the string, so "4.99 USD"
        /// and "$4.99" both give USD.
        /// </summary>
        private bool CheckInPredefinedCurrencySymbols(string priceString, out string currencyCode)
        {
            foreach (var kv in PreferredCurrencySymbolsDict)
            {
                if (priceString.Contains(kv.Key) || priceString.Contains(kv.Value))
                {
                    currencyCode = kv.Key;
                    return true;
                }
            }

            currencyCode = "USD";
            return false;
        }
    }
}
