/*
 * Registers or logs in with an Apple ID token, and turns the service response into a
 * RegistrationResult holding the login token and the first-registration flag.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UserService.API.Registration.Apple;
using UserService.Login.LoginOverRegistration.Registration;

namespace UserService.Registration.Apple
{
    public class AppleSignInRegistrationStrategy : IRegistrationStrategy
    {
        private readonly IAppleUserRegistrationService _registrationService;
        private readonly AppleRegistrationModuleConfig _config;

        public AppleSignInRegistrationStrategy(IAppleUserRegistrationService registrationService, AppleRegistrationModuleConfig config)
        {
            _registrationService = registrationService;
            _config = config;
        }

        public async Task<RegistrationResult> RegisterAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            // The configured application name and the authenticator token go to the service
            // unchanged. Any exception from the service propagates, since nothing here catches or
            // retries.
            var response = await _registrationService.RegisterWithIdTokenAsync(_config.ApplicationName, authenticator.Token, cancellationToken).ConfigureAwait(false);

            return new RegistrationResult(response.loginToken, response.firstRegistration);
        }
    }
}
