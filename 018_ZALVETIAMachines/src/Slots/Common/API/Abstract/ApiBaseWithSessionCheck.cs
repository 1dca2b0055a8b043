using System.Collections.Generic;
using ApiCommunication.API.Infra.Communicators;
using ApiCommunication.Network;
using Core.Http;
using Slots.Common.API.RequestConveyor;

namespace Slots.Common.API.Abstract
{
    /// <summary>
    /// Base of a server API whose calls go through the session's request conveyor: the API makes
    /// the addresses of its routes on its server once and sends each call through the conveyor.
    /// </summary>
    public abstract class ApiBaseWithSessionCheck
    {
        protected ApiBaseWithSessionCheck(IRequestConveyorWithSessionCheck requestConveyor, IServerCommunicator serverCommunicator)
        {
            RequestConveyor = requestConveyor;
            ServerCommunicator = serverCommunicator;
        }

        protected IRequestConveyorWithSessionCheck RequestConveyor { get; }

        protected IServerCommunicator ServerCommunicator { get; }

        /// <summary>A route of this API's server called with POST, its data sent in the body.</summary>
        protected RpcAddress CreateAddressPost(string rpcMethod)
        {
            return new RpcAddress(ServerCommunicator, rpcMethod, RequestPlacement.WebForms, HttpMethod.Post, new Dictionary<string, string>());
        }
    }
}
