using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Core.Http
{
    /// <summary>
    /// A request for HttpService: its data goes either into a form body or into the query string.
    /// </summary>
    public class HttpRequest
    {
        private readonly object _data;
        private readonly Func<object, string> _createQuery;
        private readonly string _mediaType;

        public HttpRequest(HttpMethod method, string uri, object request = null, RequestPlacement requestPlacement = RequestPlacement.WebForms)
            : this(method, uri, request, requestPlacement, null, MediaTypes.XWwwFormUrlencoded, true)
        {
        }

        /// <param name="createQuery">Turns the data into the body or query text; null builds name=value pairs.</param>
        /// <param name="mediaType">The body's content type.</param>
        public HttpRequest(HttpMethod method, string uri, object request, RequestPlacement requestPlacement,
            Func<object, string> createQuery, string mediaType, bool ensureResponseHasSuccessStatusCode)
        {
            Method = method;
            _data = request;
            _createQuery = createQuery;
            _mediaType = mediaType ?? MediaTypes.XWwwFormUrlencoded;
            RequestPlacement = requestPlacement;
            EnsureResponseHasSuccessStatusCode = ensureResponseHasSuccessStatusCode;
            Uri = requestPlacement == RequestPlacement.QueryString && request != null
                ? uri + (uri.Contains("?") ? "&" : "?") + (createQuery?.Invoke(request) ?? UriQueryBuilder.Build(request, forRequestPlacement: true))
                : uri;
        }

        public HttpMethod Method { get; }

        /// <summary>
        /// The address, with the data appended when it is placed in the query string.
        /// </summary>
        public string Uri { get; }

        public RequestPlacement RequestPlacement { get; }

        public bool EnsureResponseHasSuccessStatusCode { get; }

        /// <summary>
        /// The form body for data placed in web forms; null when the data is in the query string.
        /// </summary>
        public HttpContent GetContent()
        {
            if (RequestPlacement == RequestPlacement.QueryString)
            {
                return null;
            }

            var bytes = _createQuery != null ? HttpUtil.GetRequestBytes(_createQuery(_data)) : HttpUtil.GetRequestBytes(_data);
            var content = new ByteArrayContent(bytes);
            content.Headers.ContentType = new MediaTypeHeaderValue(_mediaType);
            return content;
        }
    }
}
