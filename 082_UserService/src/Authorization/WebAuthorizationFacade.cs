/*
 * Web version of the authorization facade. The client never holds the session token, so reading it
 * always throws. A refresh only asks the strategy to renew the server-side session, then raises
 * SessionTokenUpdated with null. Callers that arrive while a refresh is pending get the same task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Melretix.Threading.Tasks;
using UserService.Login;
using UserService.Login.RefreshLastSession;

namespace UserService.Authorization
{
    public class WebAuthorizationFacade : IAuthorizationFacade
    {
        private readonly IAuthorizationContextProvider _contextProvider;
        private readonly IRefreshLastSessionStrategy _refreshLastSessionStrategy;

        /// <summary>
        /// Cleared by a continuation when the refresh ends, so a later 401 starts a new refresh.
        /// </summary>
        private Task<string> _refreshTokenTask;

        public event Action<string> SessionTokenUpdated;

        public WebAuthorizationFacade(
            IAuthorizationContextProvider contextProvider,
            IRefreshLastSessionStrategy refreshLastSessionStrategy
        )
        {
            _contextProvider = contextProvider;
            _refreshLastSessionStrategy = refreshLastSessionStrategy;
        }

        /// <summary>
        /// WebAuthorizedHttpServiceDecorator never calls this; it relies on cookies.
        /// </summary>
        public Task<string> GetSessionTokenAsync()
        {
            // SessionToken always sends from server-side with httponly cookies
            throw new NotSupportedException("In web implementation SessionToken is stored in server-side httponly cookies which makes impossible to get SessionToken from client code.");
        }

        public Task<string> RefreshSessionTokenAsync()
        {
            VerifyAuthenticated();
            var refreshTokenTask = _refreshTokenTask;
            if (refreshTokenTask != default)
                return refreshTokenTask;
            
            // The field is set before the cleanup continuation is attached, so callers arriving in
            // between reuse the same task.
            refreshTokenTask = _refreshTokenTask = RefreshTokenInternalAsync();
            refreshTokenTask.ContinueWithSafe(t =>
            {
                _refreshTokenTask = default;
                return default(Task<string>);
            }, TaskContinuationOptions.ExecuteSynchronously);
            
            return refreshTokenTask;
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
                await _refreshLastSessionStrategy.RefreshAsync(CancellationToken.None);
                // No token value exists on the client, so the event gets null and callers get an
                // empty string.
                SessionTokenUpdated?.Invoke(default);
                return string.Empty;
            }
            catch (LoginFailedException)
            {
                // Login failure during refresh is mapped to UnauthorizedException; other
                // exceptions propagate unchanged.
                throw new UnauthorizedException("Refresh session token is unavailable. Please authenticate again.");
            }
        }
    }
}
