/*
 * Connects a Google account, or checks whether it can be connected, by sending the configured
 * application name together with the authenticator's token to the Google registration service.
 */
using System.Threading;
using System.Threading.Tasks;
using UserService.API.Registration.Google;
using UserService.Connect;
using Melretix.Threading.Tasks;

namespace UserService.Registration.Google
{
    public class GoogleSignInConnectStrategy : IConnectStrategy
    {
        private readonly IGoogleUserRegistrationService _registrationService;
        /// <summary>
        /// The config object is read on every call rather than copied, so changing ApplicationName
        /// on the same instance after construction affects later requests.
        /// </summary>
        private readonly GoogleRegistrationModuleConfig _config;

        public GoogleSignInConnectStrategy(IGoogleUserRegistrationService registrationService, GoogleRegistrationModuleConfig config)
        {
            _registrationService = registrationService;
            _config = config;
        }

        public Task ConnectAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            return _registrationService.ConnectWithIdTokenAsync(_config.ApplicationName, authenticator.Token, cancellationToken);
        }

        /// <summary>
        /// Awaits the evaluation and maps the response's connectAvailable and connectType fields
        /// into a ConnectEvaluationResult. Exceptions from the service propagate to the caller.
        /// </summary>
        public async Task<ConnectEvaluationResult> EvaluateConnectAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            var response = await _registrationService.EvaluateConnectWithIdTokenAsync(_config.ApplicationName,  authenticator.Token, cancellationToken).ConfigureAwaitSafe(false);
            return new ConnectEvaluationResult(response.connectAvailable, response.connectType);
        }
    }
}
