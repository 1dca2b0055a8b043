/*
 * RpcAddress variant that always adds an Accept header asking for application/x-protobuf. The
 * shorter constructors chain to the full one, defaulting to POST and then to an empty header set.
 */
using System.Collections.Generic;
using Core.Http;
using ApiCommunication.API.Infra.Communicators;
using ApiCommunication.Network;

namespace ZALVETIA.Common.Protobuf
{
    public class ProtobufRpcAddress : RpcAddress
    {
        public ProtobufRpcAddress(IServerCommunicator serverCommunicator, string rpcMethod, RequestPlacement requestPlacement) : this(serverCommunicator, rpcMethod, requestPlacement, HttpMethod.Post)
        {
        }

        public ProtobufRpcAddress(IServerCommunicator serverCommunicator, string rpcMethod, RequestPlacement requestPlacement, HttpMethod httpMethod) : this(serverCommunicator, rpcMethod, requestPlacement, httpMethod, new Dictionary<string, string>())
        {
        }

        public ProtobufRpcAddress(IServerCommunicator serverCommunicator, string rpcMethod, RequestPlacement requestPlacement, HttpMethod httpMethod, Dictionary<string, string> headers) : base(serverCommunicator, rpcMethod, requestPlacement, httpMethod, GetProtobufHeaders(headers))
        {
        }

        /// <summary>
        /// Copies the caller's headers into a new dictionary, so the argument is not modified, and
        /// then adds Accept. Because the initializer calls Add, a caller key exactly equal to
        /// "Accept" throws ArgumentException, and null headers throw ArgumentNullException.
        /// </summary>
        private static Dictionary<string, string> GetProtobufHeaders(IDictionary<string, string> headers)
        {
            return new Dictionary<string, string>(headers) {{"Accept", "application/x-protobuf"}};
        }
    }
}
