/*
 * Adapts the connect contract to the ElleZo registration service. Both methods forward the
 * authenticator's token and the cancellation token to the service's connect and evaluate calls.
 */
using System.Threading;
using System.Threading.Tasks;
using UserService.API.Registration.ElleZo;
using UserService.Connect;
using Melretix.Threading.Tasks;

namespace UserService.Registration.ElleZo
{
    public class ElleZoConnectStrategy : IConnectStrategy
    {
        private readonly IOneUserRegistrationService _registrationService;

        public ElleZoConnectStrategy(IOneUserRegistrationService registrationService)
        {
            _registrationService = registrationService;
        }

        public Task ConnectAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            // Returns the service task without awaiting it, so any failure surfaces only when the
            // caller awaits the returned task.
            return _registrationService.ConnectAsync(authenticator.Token, cancellationToken);
        }

        /// <summary>
        /// Awaits the service evaluation and copies its connectAvailable and connectType fields
        /// into a ConnectEvaluationResult. Service exceptions propagate unchanged.
        /// </summary>
        public async Task<ConnectEvaluationResult> EvaluateConnectAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            var response = await _registrationService.EvaluateConnectAsync(authenticator.Token, cancellationToken).ConfigureAwaitSafe(false);
            return new ConnectEvaluationResult(response.connectAvailable, response.connectType);
        }
    }
}
