/*
 * Performs, or only evaluates, a connect with a Facebook signed request through the Facebook
 * registration service. The authenticator's token carries the signed request, and it is sent
 * together with the configured application name.
 */
using Melretix.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using UserService.API.Registration.Facebook;

namespace UserService.Registration.Facebook.SignedRequest
{
    public class FacebookSignedRequestConnectStrategy : Connect.IConnectStrategy
    {
        private readonly IFacebookUserRegistrationService _registrationService;
        private readonly FacebookRegistrationModuleConfig _config;

        public FacebookSignedRequestConnectStrategy(IFacebookUserRegistrationService registrationService, FacebookRegistrationModuleConfig config)
        {
            this._registrationService = registrationService;
            this._config = config;
        }

        public Task ConnectAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            return _registrationService.ConnectWithSignedRequestAsync(_config.ApplicationName, authenticator.Token, cancellationToken);
        }

        public async Task<ConnectEvaluationResult> EvaluateConnectAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            // connectAvailable and connectType are copied from the response into
            // ConnectEvaluationResult without further checks.
            var response = await _registrationService.EvaluateConnectWithSignedRequestAsync(_config.ApplicationName, authenticator.Token, cancellationToken).ConfigureAwaitSafe();

            return new ConnectEvaluationResult(response.connectAvailable, response.connectType);
        }
    }
}
