/*
 * Performs, or only evaluates, a connect with a Facebook access token through the Facebook
 * registration service. Each call sends the configured application name together with the
 * authenticator's token. Service exceptions pass straight through to the caller.
 */
using Melretix.Threading.Tasks;
using System;
using System.Threading;
using System.Threading.Tasks;
using UserService.API.Registration.Facebook;

namespace UserService.Registration.Facebook.AccessToken
{
    public class FacebookAccessTokenConnectStrategy : Connect.IConnectStrategy
    {
        private readonly IFacebookUserRegistrationService _registrationService;
        private readonly FacebookRegistrationModuleConfig _config;

        public FacebookAccessTokenConnectStrategy(IFacebookUserRegistrationService registrationService, FacebookRegistrationModuleConfig config)
        {
            this._registrationService = registrationService;
            this._config = config;
        }

        public Task ConnectAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            return _registrationService.ConnectWithAccessTokenAsync(_config.ApplicationName, authenticator.Token, cancellationToken);
        }

        /// <summary>
        /// The evaluation changes nothing by itself: it only reports connectAvailable and
        /// connectType, copied from the response into ConnectEvaluationResult.
        /// </summary>
        public async Task<ConnectEvaluationResult> EvaluateConnectAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            var response = await _registrationService.EvaluateConnectWithAccessTokenAsync(_config.ApplicationName, authenticator.Token, cancellationToken).ConfigureAwaitSafe();

            return new ConnectEvaluationResult(response.connectAvailable, response.connectType);
        }
    }
}
