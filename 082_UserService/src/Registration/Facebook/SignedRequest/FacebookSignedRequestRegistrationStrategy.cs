/*
 * Registers or logs in with a Facebook signed request, turning the service response into a
 * RegistrationResult of login token and first-registration flag.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Melretix.Threading.Tasks;
using UserService.API.Registration.Facebook;
using UserService.Login.LoginOverRegistration.Registration;

namespace UserService.Registration.Facebook.SignedRequest
{
    public class FacebookSignedRequestRegistrationStrategy : IRegistrationStrategy
    {
        private readonly IFacebookUserRegistrationService _registrationService;
        private readonly FacebookRegistrationModuleConfig _config;

        public FacebookSignedRequestRegistrationStrategy(IFacebookUserRegistrationService registrationService, FacebookRegistrationModuleConfig config)
        {
            _registrationService = registrationService;
            _config = config;
        }

        public async Task<RegistrationResult> RegisterAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            // The authenticator's token is sent as the signed request. Any service failure
            // propagates unchanged, since nothing here catches or retries.
            var response = await _registrationService.RegisterWithSignedRequestAsync(_config.ApplicationName, authenticator.Token, cancellationToken).ConfigureAwaitSafe();

            return new RegistrationResult(response.loginToken, response.firstRegistration);
        }
    }
}
