using ApiCommunication.Network;

namespace ApiCommunication.API.Infra
{
    public interface IApiUriResolver
    {
        /// <summary>
        /// The absolute address of the remote method.
        /// </summary>
        string Resolve(RpcAddress address);
    }
}
