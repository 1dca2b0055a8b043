/*
 * Connects an external account through the external registration API, either reading back the
 * connect result or only awaiting completion. Exceptions from the API are not caught here.
 */
using Melretix.Threading.Tasks;
using System;
using System.Threading;
using System.Threading.Tasks;
using UserService.API.Registration.External;

namespace UserService.Registration.External
{
    public class ExternalConnectStrategy : Connect.IExternalConnectStrategy
    {
        private readonly IExternalUserRegistrationApiService _registrationService;

        public ExternalConnectStrategy(IExternalUserRegistrationApiService registrationService)
        {
            _registrationService = registrationService;
        }

        public async Task<ConnectResult> ConnectWithExternalTokenAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            var response = await _registrationService.ConnectWithExternalTokenAsync(authenticator.Token, cancellationToken).ConfigureAwaitSafe();

            return new ConnectResult(response.connectResult);
        }

        /// <summary>
        /// The authenticator's Token is sent here as well. Unlike the token path, no result is
        /// read, so callers learn only whether the call completed.
        /// </summary>
        public Task ConnectWithExternalIdAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            return _registrationService.ConnectWithExternalIdAsync(authenticator.Token, cancellationToken);
        }
    }
}
