/*
 * Reports a Windows login to the installation-tracking service. A mapping extension builds the
 * request body from the Windows authentication context, client info, the current context's client
 * type and the local time with offset. The body is then sent with the caller's cancellation token.
 * The awaits use ConfigureAwaitSafe(false), unlike the web version.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ClientLibraries.Common.TimeZoneFormatter;
using Melretix.Threading.Tasks;
using UserService.API.InstallationTrackingService;
using UserService.API.InstallationTrackingService.Models;
using UserService.Authentication;
using UserService.Authentication.Windows;
using UserService.Authorization;
using UserService.Mappers;

namespace UserService.InstallationTracking
{
    public class TrackWindowsLogin : ITrackLoginStrategy
    {
        private readonly IInstallationTrackingService _installationTrackingService;
        private readonly IAuthorizationContextProvider _authorizationContextProvider;
        private readonly IAuthenticationContextProvider<IWindowsAuthenticationContext> _authenticationContextProvider;
        private readonly IClientInfo _clientInfo;
        private readonly ITimeZoneFormatter _timeZoneFormatter;

        public TrackWindowsLogin(IInstallationTrackingService installationTrackingService,
            IClientInfo clientInfo, IAuthorizationContextProvider authorizationContextProvider,
            IAuthenticationContextProvider<IWindowsAuthenticationContext> authenticationContextProvider,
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
            // Cancellation is not passed here; only the final tracking call receives the token.
            var authenticationContext = await _authenticationContextProvider.GetAuthenticationContextAsync().ConfigureAwaitSafe(false);
            // The mapping is itself asynchronous. The client type is read at this point, so it is
            // null when no authorization context has been stored.
            var bodyRequest = await authenticationContext.ToTrackWindowsLoginRequestBodyAsync(_clientInfo,
                _authorizationContextProvider.AuthorizationContext.ClientType,
                _timeZoneFormatter.GetLocalTimeWithOffset());

            // An error from the tracking service propagates to the caller.
            await _installationTrackingService.TrackWindowsLoginAsync(bodyRequest, cancellationToken).ConfigureAwaitSafe(false);
        }
    }
}
