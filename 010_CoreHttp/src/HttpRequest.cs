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

        public HttpRequest(HttpMethod method, string uri, object request = null, RequestPlacement requestPlacement = RequestPlacement.WebForms)
        {
            Method = method;
            _data = request;
            RequestPlacement = requestPlacement;
            Uri = requestPlacement == RequestPlacement.QueryString && request != null
                ? uri + (uri.Contains("?") ? "&" : "?") + UriQueryBuilder.Build(request, forRequestPlacement: true)
                : uri;
        }

        public HttpMethod Method { get; }

        /// <summary>
        /// The address, with the data appended when it is placed in the query string.
        /// </summary>
        public string Uri { get; }

        public RequestPlacement RequestPlacement { get; }

        public bool EnsureResponseHasSuccessStatusCode { get; set; } = true;

        /// <summary>
        /// The form body for data placed in web forms; null when the data is in the query string.
        /// </summary>
        public HttpContent GetContent()
        {
            if (RequestPlacement == RequestPlacement.QueryString)
            {
                return null;
            }

            var content = new ByteArrayContent(HttpUtil.GetRequestBytes(_data));
            content.Headers.ContentType = new MediaTypeHeaderValue(MediaTypes.XWwwFormUrlencoded);
            return content;
        }
    }
}
