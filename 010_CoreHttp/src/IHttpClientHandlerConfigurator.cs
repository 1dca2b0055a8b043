/*
 * Contract for changing a given HttpClientHandler in place; nothing is returned.
 */
using System.Net.Http;

namespace Core.Http
{
    public interface IHttpClientHandlerConfigurator
    {
        void Configure(HttpClientHandler httpClientHandler);
    }
}
