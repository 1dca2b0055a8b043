/*
 * Performs, or only evaluates, a connect with an Apple ID token through the Apple registration
 * service. Both calls send the configured application name and the authenticator's token
 * unchanged. Service exceptions are neither caught nor retried here.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UserService.API.Registration.Apple;
using UserService.Connect;

namespace UserService.Registration.Apple
{
    public class AppleSignInConnectStrategy : IConnectStrategy
    {
        private readonly IAppleUserRegistrationService _registrationService;
        private readonly AppleRegistrationModuleConfig _config;

        public AppleSignInConnectStrategy(IAppleUserRegistrationService registrationService, AppleRegistrationModuleConfig config)
        {
            _registrationService = registrationService;
            _config = config;
        }

        public Task ConnectAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            return _registrationService.ConnectWithIdTokenAsync(_config.ApplicationName, authenticator.Token, cancellationToken);
        }

        /// <summary>
        /// Because of ConfigureAwait(false), the result may be built on whatever thread completes
        /// the call. connectAvailable and connectType are copied from the response as received.
        /// </summary>
        public async Task<ConnectEvaluationResult> EvaluateConnectAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            var response = await _registrationService.EvaluateConnectWithIdTokenAsync(_config.ApplicationName, authenticator.Token, cancellationToken)
                .ConfigureAwait(false);

            return new ConnectEvaluationResult(response.connectAvailable, response.connectType);
        }
    }
}
