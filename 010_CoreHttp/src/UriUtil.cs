/*
 * Percent-encodes and decodes URI data, turns query strings into dictionaries and checks for
 * absolute URLs. With isFormData set, Encode and Decode also map spaces to '+' and back, and
 * ParseQueryString passes that choice on to Decode for each key and value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Http
{
    public static class UriUtil
    {
        /// <summary>
        /// Input of this length or more is escaped in chunks of at most this many chars rather than
        /// in one call.
        /// </summary>
        private const int UriMaxLength = 32766;
        public static string Encode(string data, bool isFormData = false)
        {
            if (string.IsNullOrEmpty(data))
            {
                return string.Empty;
            }

            if (data.Length < UriMaxLength)
            {
                string encoded = Uri.EscapeDataString(data);
                if (isFormData)
                    encoded = encoded.Replace("%20", "+"); // according to http://www.ietf.org/rfc/rfc2396.txt "+" escaping to replace with spaces
                return encoded;
            }

            var sb = XLog.Formatters.FixedStringBuilderPool.Get(out int poolInd);
            try
            {
                int length;
                for (int i = 0; i < data.Length; i += length)
                {
                    length = Math.Min(UriMaxLength, data.Length - i);
                    // A chunk that would end on a high surrogate, with more input after it, is cut
                    // one char short so the pair stays together; e.g. 40000 chars with a high
                    // surrogate at index 32765 split into 32765 and 7235.
                    if (length < data.Length - i && char.IsHighSurrogate(data[i + length - 1]))
                        length--;
                    string encoded = Uri.EscapeDataString(data.Substring(i, length));
                    if (isFormData)
                        encoded = encoded.Replace("%20", "+"); // according to http://www.ietf.org/rfc/rfc2396.txt "+" escaping to replace with spaces
                    sb.Append(encoded);
                }

                return sb.ToString();
            }
            finally
            {
                XLog.Formatters.FixedStringBuilderPool.Return(poolInd, sb);
            }
        }

        public static string Decode(string data, bool isFormData = false)
        {
            // '+' becomes %20 before unescaping so form data decodes it to a space; a literal plus
            // is sent as %2B and survives.
            if (isFormData)
                data = data.Replace("+", "%20");
            return Uri.UnescapeDataString(data);
        }

        public static Dictionary<string, string> ParseQueryString(string queryString, bool isFormData = false)
        {
            if (string.IsNullOrWhiteSpace(queryString))
            {
                return new Dictionary<string, string>();
            }

            // Text up to and including the first '?' is cut off, so a whole URL can be passed in.
            if (queryString.Contains("?"))
            {
                queryString = queryString.Substring(queryString.IndexOf('?') + 1);
            }

            // Pairs without '=', with an empty key or value, or with a second '=' inside the value
            // are dropped; '=' padding at the value's end is kept. For example, "a=1&b&c=2=3&d=4=="
            // keeps "a" and "d" (as "4=="). Keys are lower-cased.
            var qsParams = queryString
                .Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .Where(kv => kv.Length == 2 && !string.IsNullOrEmpty(kv[0]) && kv[1].TrimEnd('=').Length > 0 && !kv[1].TrimEnd('=').Contains("="))
                .Select(kv => new KeyValuePair<string, string>(Decode(kv[0], isFormData).ToLowerInvariant(),
                    Decode(kv[1], isFormData)));
            var result = new Dictionary<string, string>();
            // A later duplicate key, compared after lower-casing, overwrites an earlier one, so
            // "A=1&a=2" gives a=2.
            foreach (var pair in qsParams)
                result[pair.Key] = pair.Value;

            return result;
        }

        public static bool IsValidUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var _);
        }
    }
}
