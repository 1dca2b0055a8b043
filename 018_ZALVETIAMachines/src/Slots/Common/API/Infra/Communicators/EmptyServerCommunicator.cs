using ApiCommunication.API.Infra.Communicators;
using Slots.Common.Network;

namespace Slots.Common.API.Infra.Communicators
{
    /// <summary>
    /// A server known only by its type: it adds no address of its own, so its calls go to the server
    /// address the request conveyor holds.
    /// </summary>
    public class EmptyServerCommunicator : IServerCommunicator
    {
        public EmptyServerCommunicator(ServerType serverType)
        {
            ServerType = serverType;
        }

        public ServerType ServerType { get; }

        public string ServerUrl => string.Empty;
    }
}
