/*
 * Provides one extension that sets the withCredentials header to the text "true" and returns
 * whatever SetHeader returns, so calls can be chained.
 */
using Telrania.Http.Request;

namespace UserService.API.Extensions
{
    public static class HttpRequestExtensions
    {
        public const string WithCredentialsHeader = "withCredentials";

        public static HttpRequest SetWithCredentialsHeader(this HttpRequest httpRequest)
        {
            return httpRequest.SetHeader(WithCredentialsHeader, "true");
        }
    }
}
