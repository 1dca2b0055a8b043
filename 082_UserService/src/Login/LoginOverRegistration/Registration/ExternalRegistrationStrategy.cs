/*
 * Registers a user with an external authenticator token. The registration API returns an
 * installation token and a login token; the installation token is stored before the login token is
 * returned. The result always marks the registration as not a first registration.
 */
using System.Threading;
using System.Threading.Tasks;
using Melretix.Threading.Tasks;
using UserService.API.Registration.External;
using UserService.Authentication;

namespace UserService.Login.LoginOverRegistration.Registration
{
    public class ExternalRegistrationStrategy : IRegistrationStrategy
    {
        private readonly IExternalUserRegistrationApiService _registrationService;
        private readonly IInstallationTokenProvider _installationTokenProvider;

        public ExternalRegistrationStrategy(IExternalUserRegistrationApiService registrationService, IInstallationTokenProvider installationTokenProvider)
        {
            _registrationService = registrationService;
            _installationTokenProvider = installationTokenProvider;
        }

        public async Task<RegistrationResult> RegisterAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            var registrationResponse = await _registrationService.RegisterWithExternalTokenAsync(authenticator.Token, cancellationToken).ConfigureAwaitSafe(false);
            // The store call is awaited, so a failure here ends registration and no result is
            // returned.
            await _installationTokenProvider.StoreInstallationToken(registrationResponse.installationToken).ConfigureAwaitSafe(false);
            return new RegistrationResult(registrationResponse.loginToken, false);
        }
    }
}
