/*
 * Collects escaped pairs and appends them to the base URL when Build is called. Build does not
 * clear the list, so calling it again gives the same result.
 */
namespace ElleZo.Urls
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Joins key=value pairs onto a base URL in insertion order, escaping each key and value; it does
    /// not remove duplicates.
    /// </summary>
    internal class UrlBuilder
    {
        private readonly string _baseUrl;
        private readonly List<string> _params;

        public UrlBuilder(string baseUrl)
        {
            _baseUrl = baseUrl;
            _params = new List<string>();
        }

        public UrlBuilder WithParam(string key, string value)
        {
            // A null key or value becomes empty, so WithParam("lang", null) adds "lang="; escaping
            // turns "a b" into "a%20b".
            _params.Add($"{Uri.EscapeDataString(key ?? string.Empty)}={Uri.EscapeDataString(value ?? string.Empty)}");
            return this;
        }

        public string Build()
        {
            var paramCount = _params.Count;
            // With no parameters the base URL is returned unchanged.
            if (paramCount == 0)
            {
                return _baseUrl;
            }

            var sb = new StringBuilder(_baseUrl, 2 * paramCount + 1);
            for (var i = 0; i < paramCount; i++)
            {
                // The first pair opens with '?' whatever the base URL holds, and later pairs open
                // with '&'. Example: base "auth" with client_id=abc and lang=en gives
                // "auth?client_id=abc&lang=en".
                sb.Append(i == 0 ? '?' : '&');
                sb.Append(_params[i]);
            }

            return sb.ToString();
        }
    }
}
