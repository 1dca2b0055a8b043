/*
 * Single entry point for user operations. Login and relogin go straight to the login flow. User
 * info, connect, external connect and account deletion first require an existing login and then
 * delegate to the matching flow or strategy. Session token changes reported by the authorization
 * facade and by the login flow are both forwarded through one SessionTokenUpdated event. The guard
 * runs before any delegation, so a missing login faults the returned task with
 * InvalidOperationException and the flow is never called.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UserService.API.Login;
using UserService.API.Login.Models;
using UserService.Authorization;
using UserService.Connect;
using UserService.Login;
using UserService.Logout;
using UserService.Registration.External;

namespace UserService
{
    public class UserServiceFacade : IUserServiceFacade
    {
        /// <summary>
        /// Used only by the login guard, never for the operations themselves.
        /// </summary>
        private readonly IAuthorizationContextProvider _authorizationContextProvider;
        private readonly ILoginFlow _loginFlow;
        private readonly IConnectFlow _connectFlow;
        private readonly ILogoutFlow _logoutFlow;
        private readonly IUserInfoService _userInfoService;
        private readonly IExternalConnectStrategy _externalConnectStrategy;

        /// <summary>
        /// Raised with the new token whenever either subscribed source reports one. With no
        /// subscribers the update is dropped, because the handler invokes it with a null check.
        /// </summary>
        public event Action<string> SessionTokenUpdated;

        public UserServiceFacade(IAuthorizationContextProvider authorizationContextProvider,
            IUserInfoService userInfoService,
            ILoginFlow loginFlow,
            IConnectFlow connectFlow,
            ILogoutFlow logoutFlow,
            IExternalConnectStrategy externalConnectStrategy,
            IAuthorizationFacade authorizationFacade)
        {
            _authorizationContextProvider = authorizationContextProvider;
            _loginFlow = loginFlow;
            _connectFlow = connectFlow;
            _logoutFlow = logoutFlow;
            _externalConnectStrategy = externalConnectStrategy;
            _userInfoService = userInfoService;
            // The authorization facade is not kept as a field; its only use is this subscription,
            // which feeds the same handler as the login flow.
            authorizationFacade.SessionTokenUpdated += SessionTokenIsUpdated;
            _loginFlow.SessionTokenUpdated += SessionTokenIsUpdated;
        }

        private void SessionTokenIsUpdated(string sessionToken)
        {
            SessionTokenUpdated?.Invoke(sessionToken);
        }

        /// <summary>
        /// No login check here, since this is how a user becomes logged in. The flow's boolean
        /// result is returned unchanged.
        /// </summary>
        public async Task<bool> LoginAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            return await _loginFlow.LoginAsync(authenticator, cancellationToken);
        }

        /// <summary>
        /// Also unguarded, so the login flow alone decides what happens when no prior session
        /// exists.
        /// </summary>
        public async Task ReloginAsync(CancellationToken cancellationToken)
        {
            await _loginFlow.ReloginAsync(cancellationToken);
        }

        public async Task<UserResponse> GetUserInfoAsync(CancellationToken cancellationToken)
        {
            // Checked before the service call, so a logged-out caller never reaches the user info
            // service.
            EnsureUserIsLoggedIn();
            return await _userInfoService.GetUserInfoAsync(cancellationToken);
        }

        public async Task<ConnectEvaluationResult> EvaluateConnectAsync(IAuthenticator connectingAccountAuthenticator, CancellationToken cancellationToken)
        {
            EnsureUserIsLoggedIn();
            // The authenticator describes the account being connected, not the one currently
            // logged in.
            return await _connectFlow.EvaluateConnectAsync(connectingAccountAuthenticator, cancellationToken);
        }

        public async Task ConnectAsync(IAuthenticator connectingAccountAuthenticator, CancellationToken cancellationToken)
        {
            EnsureUserIsLoggedIn();
            await _connectFlow.ConnectAsync(connectingAccountAuthenticator, cancellationToken);
        }

        public async Task<ConnectResult> ConnectWithExternalTokenAsync(string externalToken, CancellationToken cancellationToken)
        {
            EnsureUserIsLoggedIn();
            // Wraps the raw token in an ExternalToken whose first constructor argument is null,
            // and returns the strategy's ConnectResult.
            return await _externalConnectStrategy.ConnectWithExternalTokenAsync(new Authenticators.ExternalToken(null, externalToken), cancellationToken);
        }

        public async Task ConnectWithExternalIdAsync(string externalId, CancellationToken cancellationToken)
        {
            EnsureUserIsLoggedIn();
            // The external ID is wrapped in the same ExternalToken type used for external tokens,
            // again with a null first argument.
            await _externalConnectStrategy.ConnectWithExternalIdAsync(new Authenticators.ExternalToken(null, externalId), cancellationToken);
        }

        public async Task DeleteAccountAsync(IAuthenticator deletingAccountAuthenticator, CancellationToken cancellationToken)
        {
            EnsureUserIsLoggedIn();
            // Account deletion is carried out by the logout flow, using the authenticator of the
            // account being deleted.
            await _logoutFlow.LogoutAsync(deletingAccountAuthenticator, cancellationToken);
        }

        private void EnsureUserIsLoggedIn()
        {
            // Passes validateSessionToken: false, so login state is queried without asking the
            // provider to validate the session token.
            if (!_authorizationContextProvider.IsLoggedIn(validateSessionToken: false))
            {
                // Callers are async methods, so this exception faults their returned task instead
                // of throwing at the call site.
                throw new InvalidOperationException("You should be logged in to perform this operation");
            }
        }
    }
}
