using System;
using System.Threading.Tasks;
using ApiCommunication.Network;

namespace Slots.Common.API.RequestConveyor
{
    /// <summary>
    /// Sends an API's calls in the player's session: the body made when the call goes (serialized as
    /// given, or as the address's form fields when no serializer is given) and the answer read as T.
    /// </summary>
    public interface IRequestConveyorWithSessionCheck
    {
        Task<T> MakeRequestAsync<T>(RpcAddress address, Func<object> requestFactory,
            Func<object, string> serializer = null, string contentType = null);
    }
}
