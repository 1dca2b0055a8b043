/*
 * Mutable request model plus fluent extension methods that build it. The method and URL are fixed
 * at construction, while headers, body and timeout are filled in afterwards. Every extension
 * returns the same instance, so calls can be chained. The header helpers keep one list of values
 * per name, with AddHeader appending and SetHeader replacing. The body helpers encode a string
 * into a RequestContent that records its media type and charset.
 */
using System;
using System.Collections.Generic;

namespace Telrania.Http.Request
{
    public class HttpRequest
    {
        public HttpMethod HttpMethod { get; }
        /// <summary>
        /// Keys use the default case-sensitive comparer, so "Accept" and "accept" become separate
        /// entries here, unlike the lookup in HttpResponse.TryGetHeader.
        /// </summary>
        public IDictionary<string, ICollection<string>> Headers { get; }
        public string Url { get; }

        /// <summary>
        /// Content stays null and Timeout stays TimeSpan.Zero until a caller sets them.
        /// </summary>
        public RequestContent Content { get; set; }
        public TimeSpan Timeout { get; set; }

        public HttpRequest(HttpMethod method, string url)
        {
            this.HttpMethod = method;
            Url = url;
            Headers = new Dictionary<string, ICollection<string>>();
        }

        public override string ToString()
        {
            return $"HTTP Request: [url:{Url}, httpMethod:{HttpMethod}, content:{Content}]";
        }
    }

    public static class HttpRequestExtensions
    {
        /// <summary>
        /// Each name's values go through the single-value AddHeader, so they are appended to any
        /// existing values and copied one by one into the request's own lists.
        /// </summary>
        public static HttpRequest AddHeaders(this HttpRequest httpRequest, IDictionary<string, ICollection<string>> headers)
        {
            foreach (var header in headers)
            {
                AddHeader(httpRequest, header.Key, header.Value);
            }
            return httpRequest;
        }

        public static HttpRequest AddHeaders(this HttpRequest httpRequest, IDictionary<string, string> headers)
        {
            foreach (var header in headers)
            {
                AddHeader(httpRequest, header.Key, header.Value);
            }
            return httpRequest;
        }

        public static HttpRequest AddHeader(this HttpRequest httpRequest, string headerName, string headerValue)
        {
            // A new name gets its own List, so no collection from the caller is stored; adding "a"
            // and then "b" under "X" yields ["a", "b"].
            if (!ContainsHeader(httpRequest, headerName))
            {
                httpRequest.Headers[headerName] = new List<string> { headerValue };
            }
            else
            {
                // Appends into the stored collection itself.
                httpRequest.Headers[headerName].Add(headerValue);
            }
            return httpRequest;
        }

        public static HttpRequest AddHeader(this HttpRequest httpRequest, string headerName, ICollection<string> headerValue)
        {
            // An empty collection adds nothing, so a header that did not exist stays absent.
            foreach (var headerValueString in headerValue)
            {
                AddHeader(httpRequest, headerName, headerValueString);
            }
            return httpRequest;
        }

        public static HttpRequest SetHeader(this HttpRequest httpRequest, string headerName, string headerValue)
        {
            SetHeader(httpRequest, headerName, new List<string> { headerValue });
            return httpRequest;
        }

        /// <summary>
        /// For an existing header, a copy of the given collection replaces all values. For a new
        /// header, the values are copied as well.
        /// </summary>
        public static HttpRequest SetHeader(this HttpRequest httpRequest, string headerName, ICollection<string> headerValue)
        {
            // For an existing name the stored list is replaced, so an empty collection leaves the
            // name present with no values, whereas for a new name an empty collection creates no
            // entry at all.
            if (ContainsHeader(httpRequest, headerName))
            {
                httpRequest.Headers[headerName] = new List<string>(headerValue);
            }
            else
            {
                AddHeader(httpRequest, headerName, headerValue);
            }
            return httpRequest;
        }

        public static bool ContainsHeader(this HttpRequest httpRequest, string headerName)
        {
            return httpRequest.Headers.ContainsKey(headerName);
        }

        public static HttpRequest WithContent(this HttpRequest httpRequest, RequestContent content)
        {
            httpRequest.Content = content;
            return httpRequest;
        }

        /// <summary>
        /// UTF-8 is used by the string helpers below; GetBytes does not add a byte-order mark.
        /// </summary>
        private static readonly System.Text.Encoding DefaultEncoding = System.Text.Encoding.UTF8;
        
        public static HttpRequest WithStringContent(this HttpRequest httpRequest, string content, System.Text.Encoding encoding, string mediaType)
        {
            // The string is encoded once here, and the encoding's WebName becomes the charset,
            // e.g. "utf-8" for the default; a null string makes GetBytes throw.
            var bytes = encoding.GetBytes(content);
            httpRequest.Content = new RequestContent(bytes, mediaType, encoding.WebName);
            return httpRequest;
        }
        
        public static HttpRequest WithStringContent(this HttpRequest httpRequest, string content, string mediaType)
        {
            return WithStringContent(httpRequest, content, DefaultEncoding, mediaType);
        }

        public static HttpRequest WithTextContent(this HttpRequest httpRequest, string text)
        {
            return WithStringContent(httpRequest, text, DefaultEncoding, "text/plain");
        }

        public static HttpRequest WithJsonContent(this HttpRequest httpRequest, string jsonContent)
        {
            return WithStringContent(httpRequest, jsonContent, DefaultEncoding, "application/json");
        }

        public static HttpRequest WithFormUrlEncodedContent(this HttpRequest httpRequest, string formUrlEncodedContent)
        {
            return WithStringContent(httpRequest, formUrlEncodedContent, DefaultEncoding, "application/x-www-form-urlencoded");
        }
    }
}
