/*
 * Public entry point for login, relogin, user info, connecting accounts by authenticator or by
 * external token or id, and account deletion, each cancellable. SessionTokenUpdated carries the
 * token string. The external connect calls take raw strings instead of an authenticator.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UserService.API.Login.Models;
using UserService.Registration.External;

namespace UserService
{
    public interface IUserServiceFacade
    {
        event Action<string> SessionTokenUpdated;
        Task<bool> LoginAsync(IAuthenticator authenticator, CancellationToken cancellationToken);
        Task ReloginAsync(CancellationToken cancellationToken);
        Task<UserResponse> GetUserInfoAsync(CancellationToken cancellationToken);
        Task<ConnectEvaluationResult> EvaluateConnectAsync(IAuthenticator connectingAccountAuthenticator, CancellationToken cancellationToken);
        Task ConnectAsync(IAuthenticator connectingAccountAuthenticator, CancellationToken cancellationToken);
        Task<ConnectResult> ConnectWithExternalTokenAsync(string externalToken, CancellationToken cancellationToken);
        Task ConnectWithExternalIdAsync(string externalId, CancellationToken cancellationToken);
        Task DeleteAccountAsync(IAuthenticator deletingAccountAuthenticator, CancellationToken cancellationToken);
    }
}
