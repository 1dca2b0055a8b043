/*
 * Fluent helpers that add common request headers through AddHeader, which appends rather than
 * replaces, so calling WithNoCache and then WithNoStore leaves two Cache-Control values on the
 * request.
 */
using Telrania.Http.Request;

namespace Telrania.Http.Extensions
{
    public static class HttpRequestHeadersExtension
    {
        public static HttpRequest WithNoCache(this HttpRequest request)
        {
            request.AddHeader("Cache-Control", "no-cache");
            return request;
        }

        public static HttpRequest WithNoStore(this HttpRequest request)
        {
            request.AddHeader("Cache-Control", "no-store");
            return request;
        }

        public static HttpRequest WithUserAgent(this HttpRequest request, string userAgent)
        {
            request.AddHeader("User-Agent", userAgent);
            return request;
        }
    }
}
