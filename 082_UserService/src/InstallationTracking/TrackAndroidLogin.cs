/*
 * Reports an Android login to the installation tracking service. The Android authentication
 * context is fetched first. It is then mapped into a request body together with the client info,
 * the client type from the current authorization context and the local time with its offset, and
 * that body is sent to the tracking API. The authorization context must already exist when
 * TrackLoginAsync runs, because its client type is read directly.
 */
using System.Threading;
using System.Threading.Tasks;
using ClientLibraries.Common.TimeZoneFormatter;
using Melretix.Threading.Tasks;
using UserService.API.InstallationTrackingService;
using UserService.Authentication;
using UserService.Authentication.Android;
using UserService.Authorization;
using UserService.Mappers;

namespace UserService.InstallationTracking
{
    public class TrackAndroidLogin : ITrackLoginStrategy
    {
        private readonly IInstallationTrackingService _installationTrackingService;
        private readonly IAuthorizationContextProvider _authorizationContextProvider;
        private readonly IAuthenticationContextProvider<IAndroidAuthenticationContext> _authenticationContextProvider;
        private readonly IClientInfo _clientInfo;
        private readonly ITimeZoneFormatter _timeZoneFormatter;

        public TrackAndroidLogin(IInstallationTrackingService installationTrackingService, IClientInfo clientInfo,
            IAuthorizationContextProvider authorizationContextProvider, IAuthenticationContextProvider<IAndroidAuthenticationContext> authenticationContextProvider,
            ITimeZoneFormatter timeZoneFormatter)
        {
            _installationTrackingService = installationTrackingService;
            _clientInfo = clientInfo;
            _authorizationContextProvider = authorizationContextProvider;
            _authenticationContextProvider = authenticationContextProvider;
            _timeZoneFormatter = timeZoneFormatter;
        }

        public async Task TrackLoginAsync(CancellationToken cancellationToken)
        {
            // The inner await resolves the authentication context, and the outer await resolves
            // the asynchronous mapping of that context to the request body.
            var loginTrackBody = await (await _authenticationContextProvider.GetAuthenticationContextAsync().ConfigureAwaitSafe(false))
                .ToTrackAndroidLoginRequestBodyAsync(_clientInfo,
                    _authorizationContextProvider.AuthorizationContext.ClientType, _timeZoneFormatter.GetLocalTimeWithOffset());
            // The cancellation token reaches only the tracking call; the context lookup and the
            // mapping take none.
            await _installationTrackingService.TrackAndroidLoginAsync(loginTrackBody, cancellationToken).ConfigureAwaitSafe(false);
        }
    }
}
