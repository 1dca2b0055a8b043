/*
 * Registers a user through the ElleZo registration service using the authenticator's token, and
 * turns the response into a RegistrationResult.
 */
using System.Threading;
using System.Threading.Tasks;
using UserService.API.Registration.ElleZo;
using UserService.Login.LoginOverRegistration.Registration;
using Melretix.Threading.Tasks;

namespace UserService.Registration.ElleZo
{
    public class ElleZoRegistrationStrategy : IRegistrationStrategy
    {
        private readonly IOneUserRegistrationService _httpClient;

        public ElleZoRegistrationStrategy(IOneUserRegistrationService httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// The response's loginToken and firstRegistration flag become the result. Nothing is
        /// stored locally, unlike the installation-token strategies.
        /// </summary>
        public async Task<RegistrationResult> RegisterAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            var response = await _httpClient.RegisterAsync(authenticator.Token, cancellationToken).ConfigureAwaitSafe(false);
            return new RegistrationResult(response.loginToken, response.firstRegistration);
        }
    }
}
