/*
 * Login and relogin entry points; LoginAsync returns a bool, and SessionTokenUpdated carries the
 * token string.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace UserService.Login
{
    public interface ILoginFlow
    {
        event Action<string> SessionTokenUpdated;
        Task<bool> LoginAsync(IAuthenticator authenticator, CancellationToken cancellationToken);
        Task ReloginAsync(CancellationToken cancellationToken);
    }
}
