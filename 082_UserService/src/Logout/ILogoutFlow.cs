/*
 * Cancellable logout for the given authenticator.
 */
using System.Threading;
using System.Threading.Tasks;

namespace UserService.Logout
{
    public interface ILogoutFlow
    {
        Task LogoutAsync(IAuthenticator authenticator, CancellationToken cancellationToken);
    }
}
