/*
 * Percent-encodes and decodes strings, with a form mode in which spaces become plus signs. It also
 * parses query strings into dictionaries and checks for absolute URLs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrania.Http.Utils
{
    internal static class UriUtil
    {
        // https://msdn.microsoft.com/en-us/library/system.uri.escapedatastring(v=vs.110).aspx
        private const int UriMaxLength = 32766;

        public static string Encode(string data, bool isFormData = false)
        {
            if (string.IsNullOrEmpty(data)) return string.Empty;

            // Uri.EscapeDataString() does not support strings greater than this length
            if (data.Length < UriMaxLength)
            {
                var escapedString = Uri.EscapeDataString(data);
                return isFormData
                    ? escapedString.Replace("%20", "+")
                    : escapedString;
            }

            // Longer input is encoded in chunks of at most 32766 characters, so 40000 characters
            // become chunks of 32766 and 7234.
            var sb = new System.Text.StringBuilder();

            // break up the data in to chunks and encode each one separately
            for (var i = 0; i < data.Length; )
            {
                var length = Math.Min(UriMaxLength, data.Length - i);
                // A chunk that would end on a high surrogate with more data following is shortened
                // by one, keeping the surrogate pair in one chunk.
                if (length < data.Length - i && char.IsHighSurrogate(data[i + length - 1])) length--;
                var chunk = data.Substring(i, length);
                i += length;
                sb.Append(isFormData
                    ? Uri.EscapeDataString(chunk).Replace("%20", "+")
                    : Uri.EscapeDataString(chunk));

            }
            return sb.ToString();
        }

        public static string Decode(string data, bool isFormData = false)
        {
            // In form mode, plus signs are turned back into spaces before unescaping; an encoded
            // plus arrives as %2B and is kept.
            if (isFormData) data = data.Replace("+", "%20");
            return Uri.UnescapeDataString(data);
        }

        public static Dictionary<string, string> ParseQueryString(string queryString, bool isFormData = false)
        {
            if (string.IsNullOrWhiteSpace(queryString)) return new Dictionary<string, string>();

            // Remove the leading ?
            if (queryString.Contains("?")) queryString = queryString.Substring(queryString.IndexOf('?') + 1);

            var parsedQs = new Dictionary<string, string>();

            // Each pair splits at the first equals sign only, so a=b=c yields key a and value b=c.
            // Pairs with an empty key or value, or no equals sign, such as a= or flag, are
            // dropped.
            var qsPairs = queryString
                .Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new char[] { '=' }, 2, StringSplitOptions.None))
                .Where(kv => kv.Length == 2 && !string.IsNullOrEmpty(kv[0]) && !string.IsNullOrEmpty(kv[1]))
                .Select(kv => new KeyValuePair<string, string>(Decode(kv[0], isFormData).ToLowerInvariant(), Decode(kv[1], isFormData)));


            foreach (var pair in qsPairs)
            {
                // Keys are lowercased after decoding, so A=1&a=2 keeps only key a, with value 2.
                parsedQs[pair.Key] = pair.Value;
            }

            return parsedQs;
        }

        public static bool IsValidUrl(string url)
        {
            // Only absolute URIs pass; a relative path such as /path returns false.
            return Uri.TryCreate(url, UriKind.Absolute, out var result);
        }
    }
}
