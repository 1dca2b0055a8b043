using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Telrania.Http.Utils
{
    /// <summary>
    /// Builds a query string, alone (for a form-encoded body) or after a url. Arguments keep their
    /// order and a name may repeat.
    /// </summary>
    public class UriQueryBuilder
    {
        private readonly string _url;
        private readonly List<KeyValuePair<string, string>> _arguments = new List<KeyValuePair<string, string>>();

        public UriQueryBuilder() : this(null)
        {
        }

        public UriQueryBuilder(string url)
        {
            _url = url;
        }

        /// <summary>
        /// Booleans are written as "true" and "false", numbers in the invariant culture, and null
        /// as an empty value.
        /// </summary>
        public UriQueryBuilder AppendArgument(string name, object value)
        {
            _arguments.Add(new KeyValuePair<string, string>(name, ToText(value)));
            return this;
        }

        public string Build()
        {
            return Build(_url, _arguments, false);
        }

        /// <summary>
        /// isFormData writes spaces as '+', as a form body does; otherwise as %20.
        /// </summary>
        public static string Build(string url, IEnumerable<KeyValuePair<string, string>> arguments, bool isFormData)
        {
            var query = new StringBuilder();
            foreach (var argument in arguments)
            {
                if (query.Length > 0)
                    query.Append('&');
                query.Append(Encode(argument.Key, isFormData)).Append('=').Append(Encode(argument.Value, isFormData));
            }

            if (string.IsNullOrEmpty(url))
                return query.ToString();
            if (query.Length == 0)
                return url;
            return url + (url.Contains("?") ? "&" : "?") + query;
        }

        private static string Encode(string text, bool isFormData)
        {
            var escaped = Uri.EscapeDataString(text ?? string.Empty);
            return isFormData ? escaped.Replace("%20", "+") : escaped;
        }

        private static string ToText(object value)
        {
            if (value is bool flag)
                return flag ? "true" : "false";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
