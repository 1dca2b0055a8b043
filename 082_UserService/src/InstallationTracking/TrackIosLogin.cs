/*
 * Reports an iOS login to the installation tracking service by the same path as the Android flow.
 * The iOS authentication context is fetched and mapped, with the client info, the current
 * authorization context's client type and the local time with its offset, into an iOS request body
 * that is then sent to the tracking API. The authorization context must exist before
 * TrackLoginAsync is called, since its client type is read without a check.
 */
using System.Threading;
using System.Threading.Tasks;
using ClientLibraries.Common.TimeZoneFormatter;
using Melretix.Threading.Tasks;
using UserService.API.InstallationTrackingService;
using UserService.Authentication;
using UserService.Authentication.Ios;
using UserService.Authorization;
using UserService.Mappers;

namespace UserService.InstallationTracking
{
    public class TrackIosLogin : ITrackLoginStrategy
    {
        private readonly IInstallationTrackingService _installationTrackingService;
        private readonly IAuthorizationContextProvider _authorizationContextProvider;
        private readonly IAuthenticationContextProvider<IIosAuthenticationContext> _iosAuthenticationContextProvider;
        private readonly IClientInfo _clientInfo;
        private readonly ITimeZoneFormatter _timeZoneFormatter;

        public TrackIosLogin(IInstallationTrackingService installationTrackingService, IClientInfo clientInfo,
            IAuthorizationContextProvider authorizationContextProvider, IAuthenticationContextProvider<IIosAuthenticationContext> iosAuthenticationContextProvider,
            ITimeZoneFormatter timeZoneFormatter)
        {
            _installationTrackingService = installationTrackingService;
            _clientInfo = clientInfo;
            _authorizationContextProvider = authorizationContextProvider;
            _iosAuthenticationContextProvider = iosAuthenticationContextProvider;
            _timeZoneFormatter = timeZoneFormatter;
        }

        public async Task TrackLoginAsync(CancellationToken cancellationToken)
        {
            // Two awaits are chained here: the first yields the iOS authentication context, and
            // the second yields the request body produced from it.
            var loginTrackBody = await (await _iosAuthenticationContextProvider.GetAuthenticationContextAsync().ConfigureAwaitSafe(false))
                .ToTrackIosLoginRequestBodyAsync(_clientInfo, _authorizationContextProvider.AuthorizationContext.ClientType, _timeZoneFormatter.GetLocalTimeWithOffset());
            // Only this tracking call receives the cancellation token; fetching the context and
            // building the body cannot be cancelled through it.
            await _installationTrackingService.TrackIosLoginAsync(loginTrackBody, cancellationToken).ConfigureAwaitSafe(false);
        }
    }
}
