/*
 * Registers or logs in with a Facebook limited login token, turning the response into a
 * RegistrationResult of login token and first-registration flag.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Melretix.Threading.Tasks;
using UserService.API.Registration.Facebook;
using UserService.Login.LoginOverRegistration.Registration;

namespace UserService.Registration.Facebook.LimitedLogin
{
    public class FacebookLimitedLoginTokenRegistrationStrategy : IRegistrationStrategy
    {
        private readonly IFacebookUserRegistrationService _registrationService;
        private readonly FacebookRegistrationModuleConfig _config;

        public FacebookLimitedLoginTokenRegistrationStrategy(IFacebookUserRegistrationService registrationService, FacebookRegistrationModuleConfig config)
        {
            _registrationService = registrationService;
            _config = config;
        }

        public async Task<RegistrationResult> RegisterAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            // The token is sent as given, with the configured application name. Service exceptions
            // propagate, because this strategy neither catches nor retries.
            var response = await _registrationService.RegisterWithLimitedLoginTokenAsync(_config.ApplicationName, authenticator.Token, cancellationToken).ConfigureAwaitSafe();

            return new RegistrationResult(response.loginToken, response.firstRegistration);
        }
    }
}
