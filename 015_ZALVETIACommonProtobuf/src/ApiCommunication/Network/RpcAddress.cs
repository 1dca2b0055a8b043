using System.Collections.Generic;
using ApiCommunication.API.Infra.Communicators;
using Core.Http;

namespace ApiCommunication.Network
{
    /// <summary>
    /// One remote method: the server it lives on, its path, how its data is sent and the headers
    /// it needs.
    /// </summary>
    public class RpcAddress
    {
        public RpcAddress(IServerCommunicator serverCommunicator, string rpcMethod, RequestPlacement requestPlacement,
            HttpMethod httpMethod, Dictionary<string, string> headers)
        {
            ServerCommunicator = serverCommunicator;
            RpcMethod = rpcMethod;
            RequestPlacement = requestPlacement;
            HttpMethod = httpMethod;
            Headers = headers;
        }

        public IServerCommunicator ServerCommunicator { get; }
        public string RpcMethod { get; }
        public RequestPlacement RequestPlacement { get; }
        public HttpMethod HttpMethod { get; }
        public Dictionary<string, string> Headers { get; }

        /// <summary>
        /// When set, a non-success status is read as a reply rather than failing the request.
        /// </summary>
        public bool ExpectNonSuccessStatusCode { get; set; }
    }
}
