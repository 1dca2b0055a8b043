/*
 * Reports a web login to the installation-tracking service. It awaits the web authentication
 * context for guid and OS name and version. It takes the client type from the current
 * authorization context, the local time with offset from the formatter, and link URL and type from
 * client info. All of this is sent as one request body. The client type is whatever the
 * authorization context holds at this point, so it is null if no context has been stored.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ClientLibraries.Common.TimeZoneFormatter;
using UserService.API.InstallationTrackingService;
using UserService.API.InstallationTrackingService.Models;
using UserService.Authentication;
using UserService.Authentication.Web;
using UserService.Authorization;
using IAuthenticationContext = UserService.Authentication.Web.IWebAuthenticationContext;

namespace UserService.InstallationTracking
{
    public class TrackWebLogin : ITrackLoginStrategy
    {
        private readonly IInstallationTrackingService _installationTrackingService;
        private readonly IClientInfo _clientInfo;
        private readonly IAuthorizationContextProvider _authorizationContextProvider;
        private readonly IAuthenticationContextProvider<IAuthenticationContext> _authenticationContextProvider;
        private readonly ITimeZoneFormatter _timeZoneFormatter;

        public TrackWebLogin(IInstallationTrackingService installationTrackingService, IClientInfo clientInfo,
            IAuthorizationContextProvider authorizationContextProvider, IAuthenticationContextProvider<IAuthenticationContext> authenticationContextProvider,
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
            // The cancellation token is not passed here; only the tracking call receives it.
            var authenticationContext = await _authenticationContextProvider.GetAuthenticationContextAsync();
            // Link URL and type are null when client info has no link.
            var bodyRequest = new TrackWebLoginRequestBody
            {
                clientType = _authorizationContextProvider.AuthorizationContext.ClientType,
                clientTime = _timeZoneFormatter.GetLocalTimeWithOffset(),
                guid = authenticationContext.Guid,
                osName = authenticationContext.OsName,
                osVersion = authenticationContext.OsVersion,
                link = _clientInfo.Link?.Url,
                linkType = _clientInfo.Link?.Type
            };
            // An error from the tracking service propagates to the caller.
            await _installationTrackingService.TrackWebLoginAsync(bodyRequest, cancellationToken);
        }
    }
}
