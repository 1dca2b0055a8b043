/*
 * Logs a user in for a given authenticator, or silently restores the last session, and then
 * reports the login to tracking. LoginAsync first tries to refresh the stored session through the
 * refresh strategy. When that throws LoginFailedException, it falls back to login over
 * registration. ReloginAsync only refreshes. Once either path has made a session, it goes through
 * TrackLoginAsync, which raises SessionTokenUpdated and sends the tracking outcome to the
 * installation tracking observer.
 */
using ClientLibraries.Common.Logger;
using Melretix.Threading.Tasks;
using System;
using System.Threading;
using System.Threading.Tasks;
using UserService.Authorization;
using UserService.InstallationTracking;
using UserService.Login.LoginOverRegistration;
using UserService.Login.RefreshLastSession;
using UserService.Observers;

namespace UserService.Login
{
    public class DefaultLoginFlow : ILoginFlow
    {
        private readonly IAuthorizationContextProvider _authorizationContextProvider;
        private readonly IRefreshLastSessionStrategy _refreshLastSessionStrategy;
        private readonly ILoginOverRegistrationStrategy _loginOverRegistrationStrategy;
        private readonly ITrackLoginStrategy _trackLoginStrategy;
        private readonly IInstallationTrackingObserver _installationTrackingObserver;
        private readonly ILogger _logger;

        /// <summary>
        /// Raised each time a login or relogin makes a session, with the session token value, or
        /// null when the context has no session token. It is raised synchronously, before tracking
        /// starts.
        /// </summary>
        public event Action<string> SessionTokenUpdated;

        public DefaultLoginFlow(IRefreshLastSessionStrategy refreshLastSessionStrategy,
            ILoginOverRegistrationStrategy loginOverRegistrationStrategy,
            ITrackLoginStrategy trackLoginStrategy,
            IAuthorizationContextProvider authorizationContextProvider,
            IInstallationTrackingObserver installationTrackingObserver,
            ILogger logger)
        {
            _refreshLastSessionStrategy = refreshLastSessionStrategy;
            _loginOverRegistrationStrategy = loginOverRegistrationStrategy;
            _trackLoginStrategy = trackLoginStrategy;
            _authorizationContextProvider = authorizationContextProvider;
            _installationTrackingObserver = installationTrackingObserver;
            _logger = logger;
        }

        /// <summary>
        /// Returns true only when the registration fallback reported a first registration; an
        /// authenticator that is already logged in, or a successful refresh, yields false.
        /// Exceptions other than LoginFailedException thrown by the refresh propagate to the
        /// caller, and so does any exception from the fallback.
        /// </summary>
        public async Task<bool> LoginAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            var loginResult = await LoginInternalAsync(authenticator, cancellationToken).ConfigureAwaitSafe();

            if (loginResult.SessionCreated)
            {
                // The tracking task is not awaited, so the login result comes back without waiting
                // for tracking, and tracking results reach the app only through the observer.
                TrackLoginAsync();
            }

            return loginResult.FirstRegistration;
        }

        public async Task ReloginAsync(CancellationToken cancellationToken)
        {
            // When IsLoggedIn(true) holds, the method returns at once: no refresh, no event and no
            // tracking.
            if (_authorizationContextProvider.IsLoggedIn(true))
            {
                return;
            }

            // There is no registration fallback here, so a LoginFailedException from the refresh
            // leaves this method and tracking is skipped.
            await _refreshLastSessionStrategy.RefreshAsync(cancellationToken).ConfigureAwaitSafe();

            TrackLoginAsync();
        }

        private async Task<LoginResult> LoginInternalAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            // An existing login for the same authenticator makes no network call and reports
            // sessionCreated as false, so LoginAsync skips tracking.
            if (_authorizationContextProvider.IsLoggedIn(authenticator, true))
            {
                return new LoginResult(firstRegistration: false, sessionCreated: false);
            }

            LoginResult loginResult;

            try
            {
                await _refreshLastSessionStrategy.RefreshAsync(authenticator, cancellationToken);
                loginResult = new LoginResult(firstRegistration: false, sessionCreated: true);
            }
            catch (LoginFailedException ex)
            {
                // The authenticator overload throws this when the stored context belongs to
                // another authenticator, when the refresh token is missing or expired, or when the
                // backend rejects the token. Each of these leads to a full login over
                // registration, whose bool becomes FirstRegistration.
                _logger.Log(LogLevel.Warning, $"Login: failed to refresh session via refreshToken: {ex.Message}. Trying full registration flow.");
                loginResult = new LoginResult(firstRegistration: await _loginOverRegistrationStrategy.LoginAsync(authenticator, cancellationToken), sessionCreated: true);
            }

            return loginResult;
        }

        private Task TrackLoginAsync()
        {
            SessionTokenUpdated?.Invoke(_authorizationContextProvider.AuthorizationContext.SessionToken?.Value);
            // CancellationToken.None is used, so the caller's token cannot cancel tracking. A
            // faulted task reports the first inner exception of its AggregateException, and a
            // cancelled task calls neither observer method.
            return _trackLoginStrategy.TrackLoginAsync(CancellationToken.None)
                .ContinueWithSafe(t =>
                {
                    if (t.IsFaulted)
                    {
                        _installationTrackingObserver.OnException(t.Exception.InnerException);
                    }
                    else if (t.Status == TaskStatus.RanToCompletion)
                    {
                        _installationTrackingObserver.OnSuccess();
                    }
                });
        }
    }
}
