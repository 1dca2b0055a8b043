using System.Net.Http;
using ApiCommunication.Network;

namespace ApiCommunication.API.Infra
{
    public interface IHttpClientConfigurator
    {
        /// <summary>
        /// Prepares the client for a call to the address.
        /// </summary>
        void Configure(HttpClient httpClient, RpcAddress address);
    }
}
