/*
 * Awaits an HTTP request task and turns the transport's NoResponseException into
 * NoApiResponseException, with the URL in the message; responses and all other exceptions pass
 * through unchanged.
 */
using System.Threading.Tasks;
using Telrania.Http.Exceptions;
using Telrania.Http.Response;
using Melretix.Api.Exceptions;
using Melretix.Threading.Tasks;

namespace Melretix.Api.Extensions
{
    public static class HttpResponseExtension
    {
        /// <summary>
        /// The url serves only the error message.
        /// </summary>
        public static async Task<TResponse> WrapWithApiExceptionsAsync<TResponse>(this Task<TResponse> httpRequestTask, string url) where TResponse : HttpResponse
        {
            try
            {
                return await httpRequestTask.ConfigureAwaitSafe();
            }
            catch (NoResponseException ex)
            {
                throw new NoApiResponseException("Failed to get response. Url: " + url, ex);
            }
        }
    }
}
