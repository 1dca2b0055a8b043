/*
 * Registers or logs in with a Google ID token, turning the service response into a
 * RegistrationResult holding the login token and the first-registration flag.
 */
using Melretix.Threading.Tasks;
using System;
using System.Threading;
using System.Threading.Tasks;
using UserService.API.Registration.Google;
using UserService.Login.LoginOverRegistration.Registration;

namespace UserService.Registration.Google
{
    public class GoogleSignInRegistrationStrategy : IRegistrationStrategy
    {
        private readonly IGoogleUserRegistrationService _registrationService;
        private readonly GoogleRegistrationModuleConfig _config;

        public GoogleSignInRegistrationStrategy(IGoogleUserRegistrationService registrationService, GoogleRegistrationModuleConfig config)
        {
            _registrationService = registrationService;
            _config = config;
        }

        public async Task<RegistrationResult> RegisterAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            // The configured application name and the authenticator token go to the service
            // unchanged. Exceptions are left for the caller to handle.
            var response = await _registrationService.RegisterWithIdTokenAsync(_config.ApplicationName, authenticator.Token, cancellationToken).ConfigureAwaitSafe();

            return new RegistrationResult(response.loginToken, response.firstRegistration);
        }
    }
}
