/*
 * Logs a user in by first registering through the registration facade, which gives a login token
 * and a first-registration flag, then logging in with that token. A consent-required response
 * leads to processing the required consents and logging in once more. A consent-declined response
 * adds declined-consent data to the exception and rethrows it. A successful login stores the
 * session and refresh tokens in a new authorization context, and the whole register-and-login
 * sequence is retried when the login token has expired.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ClientLibraries.Common.TimeZoneFormatter;
using Melretix.Threading.Tasks;
using UserService.API.Exceptions;
using UserService.API.Exceptions.Token;
using UserService.API.Login;
using UserService.API.Login.Models;
using UserService.Authorization;
using UserService.Login.Consents;
using UserService.Login.LoginOverRegistration.Registration;

namespace UserService.Login.LoginOverRegistration
{
    public class LoginOverRegistrationStrategy : ILoginOverRegistrationStrategy
    {
        private readonly ILoginService _loginService;
        private readonly IRegistrationFacade _registrationFacade;
        private readonly IClientInfo _clientInfo;
        private readonly ITimeZoneFormatter _timeZoneFormatter;
        private readonly IAuthorizationContextProvider _authorizationContextProvider;
        private readonly IUserConsentManager _userConsentManager;

        public LoginOverRegistrationStrategy(
            ILoginService loginService, 
            IRegistrationFacade registrationFacade, 
            IClientInfo clientInfo, 
            ITimeZoneFormatter timeZoneFormatter, 
            IAuthorizationContextProvider authorizationContextProvider,
            IUserConsentManager userConsentManager)
        {
            _loginService = loginService;
            _registrationFacade = registrationFacade;
            _clientInfo = clientInfo;
            _timeZoneFormatter = timeZoneFormatter;
            _authorizationContextProvider = authorizationContextProvider;
            _userConsentManager = userConsentManager;
        }

        public async Task<bool> LoginAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            // This gives three attempts in all. The counter goes 3→2 (retry), 2→1 (retry), then
            // 1→0, and the third LoginTokenExpiredException is rethrown.
            var loginAttempts = 3;
            while (true)
            {
                try
                {
                    // Each retry runs registration again to get a login token before logging in.
                    // Any exception other than LoginTokenExpiredException leaves the loop at once.
                    return await RegisterAndLoginAsync(authenticator, cancellationToken);
                }
                catch (LoginTokenExpiredException)
                {
                    if (--loginAttempts <= 0)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// The returned flag is the one from this attempt's registration result.
        /// </summary>
        async Task<bool> RegisterAndLoginAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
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
            // This is assigned either in the try or in the consent-required branch. The declined
            // branch always rethrows, so the context below is created only after a successful
            // login.
            LoginResponse loginResponse;

            try
            {
                loginResponse = await _loginService.LoginAsync(loginToken, clientInformation, cancellationToken).ConfigureAwaitSafe(false);
            }
            catch (ConsentRequiredException)
            {
                // Only the login token is available at this point, so null is passed as the
                // refresh token.
                await _userConsentManager.ProcessRequiredUserConsentsAsync(loginToken, null, clientInformation, isFirstRegistration, cancellationToken).ConfigureAwaitSafe(false);
                // This second login is not wrapped, so a consent exception raised here goes
                // straight to the caller.
                loginResponse = await _loginService.LoginAsync(loginToken, clientInformation, cancellationToken).ConfigureAwaitSafe(false);
            }
            catch (ConsentDeclinedException ex)
            {
                await _userConsentManager.PopulateDeclinedConsentWithExtraDataAsync(loginToken, null, clientInformation, ex, cancellationToken)
                    .ConfigureAwaitSafe(false);
                // A bare throw keeps the original stack trace and the consent data just attached
                // to ex.
                throw;
            }

            _authorizationContextProvider.CreateContext(authenticator, loginResponse.SessionToken, loginResponse.RefreshToken);
        }
    }
}
