using System.Net.Http;
using ApiCommunication.Network;

namespace ApiCommunication.API.Infra
{
    /// <summary>
    /// Sends the address's headers with every request of the client.
    /// </summary>
    public class HttpClientConfigurator : IHttpClientConfigurator
    {
        public void Configure(HttpClient httpClient, RpcAddress address)
        {
            foreach (var header in address.Headers)
            {
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation(header.Key, header.Value);
            }
        }
    }
}
