/*
 * Holds a server's base address, set once; ApiUriResolver joins method paths to it.
 */
namespace ApiCommunication.API.Infra.Communicators
{
    public class ServerCommunicator : IServerCommunicator
    {
        public ServerCommunicator(string serverUrl)
        {
            ServerUrl = serverUrl;
        }

        public string ServerUrl { get; }
    }
}
