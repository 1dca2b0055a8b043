/*
 * Supplies the session token for authorized requests and makes sure only one refresh is in flight
 * at a time. Both public methods first require a logged-in context. A token read returns the
 * pending refresh when there is one, otherwise the stored token if valid, otherwise a new refresh.
 * A refresh runs the refresh-last-session strategy, reads the new token back from the context
 * provider, and raises SessionTokenUpdated.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Melretix.Threading.Tasks;
using UserService.Login;
using UserService.Login.RefreshLastSession;

namespace UserService.Authorization
{
    public class AuthorizationFacade : IAuthorizationFacade
    {
        private readonly IAuthorizationContextProvider _contextProvider;
        private readonly IRefreshLastSessionStrategy _refreshLastSessionStrategy;

        /// <summary>
        /// Shared by every caller while a refresh runs. A continuation resets it to null when the
        /// task ends, whether it succeeded or failed.
        /// </summary>
        private Task<string> _refreshTokenTask;

        private readonly object _syncObj = new object();

        public event Action<string> SessionTokenUpdated;

        public AuthorizationFacade(
            IAuthorizationContextProvider contextProvider,
            IRefreshLastSessionStrategy refreshLastSessionStrategy
        )
        {
            _contextProvider = contextProvider;
            _refreshLastSessionStrategy = refreshLastSessionStrategy;
        }
        
        public Task<string> GetSessionTokenAsync()
        {
            VerifyAuthenticated();
            // While a refresh is pending, callers await its result and don't read the token being
            // replaced.
            return _refreshTokenTask ?? CurrentToken();
        }

        public Task<string> RefreshSessionTokenAsync()
        {
            VerifyAuthenticated();
            var refreshTokenTask = _refreshTokenTask;
            if (refreshTokenTask != null)
                return refreshTokenTask;

            // The re-check under the lock keeps two callers that both saw null from starting two
            // refreshes.
            lock (_syncObj)
            {
                refreshTokenTask = _refreshTokenTask;
                if (refreshTokenTask != null)
                    return refreshTokenTask;

                // The field is set before the continuation is attached. If the refresh has already
                // completed, the synchronous continuation can clear the field before this method
                // returns, and the completed task is still returned.
                refreshTokenTask = _refreshTokenTask = RefreshTokenInternalAsync();
                refreshTokenTask.ContinueWith(t =>
                {
                    _refreshTokenTask = default;
                    return default(Task<string>);
                }, TaskContinuationOptions.ExecuteSynchronously);
            }

            return refreshTokenTask;
        }

        private async Task<string> CurrentToken()
        {
            // A missing or invalid token goes through RefreshSessionTokenAsync, so it joins any
            // refresh already running.
            var token = _contextProvider.AuthorizationContext.SessionToken;
            if (token?.IsValid == true)
                return token.Value;
            
            return await RefreshSessionTokenAsync();
        }

        private void VerifyAuthenticated()
        {
            if (!_contextProvider.IsLoggedIn())
                throw new InvalidOperationException("Authentication is required.");
        }

        private async Task<string> RefreshTokenInternalAsync()
        {
            try
            {
                await _refreshLastSessionStrategy.RefreshAsync(CancellationToken.None).ConfigureAwaitSafe(false);
                // The event receives the token before the awaiting callers do; both read it from
                // the provider after the strategy ran.
                SessionTokenUpdated?.Invoke(_contextProvider.AuthorizationContext.SessionToken?.Value);
                return _contextProvider.AuthorizationContext.SessionToken?.Value;
            }
            catch (LoginFailedException)
            {
                // Only LoginFailedException is mapped; any other exception from the strategy
                // propagates unchanged.
                throw new UnauthorizedException("Refresh session token is unavailable. Please authenticate again.");
            }
        }
    }
}
