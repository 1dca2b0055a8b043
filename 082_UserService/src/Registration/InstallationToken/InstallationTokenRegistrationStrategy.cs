/*
 * Registers or re-authenticates using only the stored installation token. With no stored token it
 * asks the service for a fresh registration; otherwise it refreshes the existing token. In both
 * cases it stores the installation token the server returns and gives back the login token and
 * first-registration flag. The authenticator argument is not read.
 */
using System.Threading;
using System.Threading.Tasks;
using UserService.API.Registration.InstallationToken;
using UserService.API.Registration.Models;
using UserService.Authentication;
using UserService.Login.LoginOverRegistration.Registration;

namespace UserService.Registration.InstallationToken
{
    public class InstallationTokenRegistrationStrategy : IRegistrationStrategy
    {
        private readonly IInstallationTokenUserRegistrationServiceApi _installationIdUserRegistrationService;
        private readonly IInstallationTokenProvider _installationTokenProvider;

        public InstallationTokenRegistrationStrategy(IInstallationTokenUserRegistrationServiceApi installationIdUserRegistrationService, 
            IInstallationTokenProvider installationTokenProvider)
        {
            _installationIdUserRegistrationService = installationIdUserRegistrationService;
            _installationTokenProvider = installationTokenProvider;
        }

        public async Task<RegistrationResult> RegisterAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            var installationId = await _installationTokenProvider.GetInstallationToken().ConfigureAwait(false);
            RegistrationResponse registrationResponse;
            // Null and empty count alike, so an empty stored value leads to a new registration
            // rather than a refresh.
            if (string.IsNullOrEmpty(installationId))
            {
                registrationResponse = await _installationIdUserRegistrationService.RegisterAsync(cancellationToken).ConfigureAwait(false);
            }
            else
            {
                registrationResponse = await _installationIdUserRegistrationService.RefreshInstallationTokenAsync(installationId, cancellationToken).ConfigureAwait(false);
            }

            // Storing happens before the result is built, so the next call refreshes instead of
            // registering again. If storing throws, no result is returned.
            await _installationTokenProvider.StoreInstallationToken(registrationResponse.installationToken);
            return new RegistrationResult(registrationResponse.loginToken, registrationResponse.firstRegistration);
        }
    }
}
