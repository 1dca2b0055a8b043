/*
 * Connects through an external token, returning a ConnectResult, or through an external id,
 * returning no result; both are cancellable.
 */
using System.Threading.Tasks;
using System.Threading;
using UserService.Registration.External;

namespace UserService.Connect
{
    public interface IExternalConnectStrategy
    {
        Task<ConnectResult> ConnectWithExternalTokenAsync(IAuthenticator authenticator, CancellationToken cancellationToken);
        Task ConnectWithExternalIdAsync(IAuthenticator authenticator, CancellationToken cancellationToken);
    }
}
