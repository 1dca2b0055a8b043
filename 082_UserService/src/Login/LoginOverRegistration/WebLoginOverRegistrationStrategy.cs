/*
 * Web variant of login over registration. It registers through the facade, logs in with the
 * resulting login token, and handles consent-required and consent-declined responses in the same
 * way. The login response is discarded, and the authorization context is built from the
 * authenticator's persistent hash and client type with null tokens. There is no retry on an
 * expired login token, and the first-registration flag from registration is returned.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ClientLibraries.Common.TimeZoneFormatter;
using Melretix.Threading.Tasks;
using UserService.API.Exceptions;
using UserService.API.Login;
using UserService.API.Login.Models;
using UserService.Authorization;
using UserService.Login.Consents;
using UserService.Login.LoginOverRegistration.Registration;

namespace UserService.Login.LoginOverRegistration
{
    public class WebLoginOverRegistrationStrategy : ILoginOverRegistrationStrategy
    {
        private readonly ILoginService _loginService;
        private readonly IRegistrationFacade _registrationFacade;
        private readonly IClientInfo _clientInfo;
        private readonly IUserInfoProvider _userInfoProvider;
        private readonly ITimeZoneFormatter _timeZoneFormatter;
        private readonly IAuthorizationContextProvider _authorizationContextProvider;
        private readonly IUserConsentManager _userConsentManager;

        public WebLoginOverRegistrationStrategy (
            ILoginService loginService, 
            IRegistrationFacade registrationFacade, 
            IClientInfo clientInfo, 
            IUserInfoProvider userInfoProvider, 
            ITimeZoneFormatter timeZoneFormatter, 
            IAuthorizationContextProvider authorizationContextProvider,
            IUserConsentManager userConsentManager)
        {
            _loginService = loginService;
            _registrationFacade = registrationFacade;
            _clientInfo = clientInfo;
            _userInfoProvider = userInfoProvider;
            _timeZoneFormatter = timeZoneFormatter;
            _authorizationContextProvider = authorizationContextProvider;
            _userConsentManager = userConsentManager;
        }

        public async Task<bool> LoginAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            var registrationResult = await _registrationFacade.RegisterAsync(authenticator, cancellationToken).ConfigureAwaitSafe(false);
            await LoginInternalAsync(registrationResult.LoginToken, registrationResult.IsFirstRegistration, authenticator, cancellationToken).ConfigureAwaitSafe(false);
            return registrationResult.IsFirstRegistration;
        }

        private async Task LoginInternalAsync(string loginToken, bool isFirstRegistration, IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            var clientInformation = new ClientInformationRequestParameters
            {
                clientType = authenticator.ClientType,
                clientVersion = _clientInfo.ClientVersion,
                timeZone = _timeZoneFormatter.GetTimeZone(),
                clientLanguage = _clientInfo.ClientLanguage,
                containerType = _clientInfo.ContainerType,
                marketType = _clientInfo.MarketType,
                platformType = _clientInfo.PlatformType
            };
            try
            {
                // The login response is discarded, so the context created below carries no session
                // or refresh token.
                var _ = await _loginService.LoginAsync(loginToken, clientInformation, cancellationToken).ConfigureAwaitSafe(false);
            }
            catch (ConsentRequiredException)
            {
                // No refresh token exists in this flow, so null is passed alongside the login
                // token.
                await _userConsentManager.ProcessRequiredUserConsentsAsync(loginToken, null, clientInformation, isFirstRegistration, cancellationToken).ConfigureAwaitSafe(false);
                // The repeated login is not guarded, so a further consent exception propagates to
                // the caller.
                var _ = await _loginService.LoginAsync(loginToken, clientInformation, cancellationToken).ConfigureAwaitSafe(false);
            }
            catch (ConsentDeclinedException ex)
            {
                await _userConsentManager.PopulateDeclinedConsentWithExtraDataAsync(loginToken, null, clientInformation, ex, cancellationToken)
                    .ConfigureAwaitSafe(false);
                // The original exception is rethrown after consent data has been attached to it.
                throw;
            }

            // The persistent hash identifies the authenticator in the context.
            // WebRefreshLastSessionStrategy compares it later to reject a refresh for a different
            // authenticator, and treats a stored 0 as no hash.
            var persistentHash = authenticator.GetPersistentHash();
            _authorizationContextProvider.CreateContext(persistentHash, authenticator.ClientType, null, null);
        }
    }
}
