using ApiCommunication.Network;

namespace ApiCommunication.API.Infra
{
    /// <summary>
    /// Joins the server's base address and the method path with one slash.
    /// </summary>
    public class ApiUriResolver : IApiUriResolver
    {
        public string Resolve(RpcAddress address)
        {
            return address.ServerCommunicator.ServerUrl.TrimEnd('/') + "/" + address.RpcMethod.TrimStart('/');
        }
    }
}
