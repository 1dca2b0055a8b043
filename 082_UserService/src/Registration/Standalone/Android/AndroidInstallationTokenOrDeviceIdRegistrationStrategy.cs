/*
 * Chooses between two registration paths on Android. When no installation token is stored, it
 * registers with the device identifiers from the Android authentication context. Otherwise it
 * refreshes the stored token through the installation-token service. Whichever response arrives,
 * its installation token is stored and its login token and first-registration flag are returned.
 */
using System.Threading.Tasks;
using System.Threading;
using UserService.API.Registration.InstallationToken;
using UserService.API.Registration.Standalone;
using UserService.Authentication;
using UserService.Authentication.Android;
using UserService.Login.LoginOverRegistration.Registration;

namespace UserService.Registration.Standalone.Android
{
    public class AndroidInstallationTokenOrDeviceIdRegistrationStrategy: IRegistrationStrategy
    {
        private readonly IMobileUserRegistrationService _registrationService;
        private readonly IInstallationTokenUserRegistrationServiceApi _installationTokenUserRegistrationService;
        private readonly IAuthenticationContextProvider<IAndroidAuthenticationContext> _authenticationContextProvider;
        private readonly IInstallationTokenProvider _installationTokenProvider;

        public AndroidInstallationTokenOrDeviceIdRegistrationStrategy(IMobileUserRegistrationService registrationService, 
            IInstallationTokenUserRegistrationServiceApi installationTokenUserRegistrationService, 
            IAuthenticationContextProvider<IAndroidAuthenticationContext> authenticationContextProvider,
            IInstallationTokenProvider installationTokenProvider)
        {
            _registrationService = registrationService;
            _installationTokenUserRegistrationService = installationTokenUserRegistrationService;
            _authenticationContextProvider = authenticationContextProvider;
            _installationTokenProvider = installationTokenProvider;
        }

        public async Task<RegistrationResult> RegisterAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            // The device context is read on both paths before the token is checked, so a failure
            // here stops either path.
            var deviceAuthenticationContext = await _authenticationContextProvider.GetAuthenticationContextAsync().ConfigureAwait(false);
            var installationToken = await _installationTokenProvider.GetInstallationToken().ConfigureAwait(false);

            API.Registration.Models.RegistrationResponse response;

            // Example: on a first launch with nothing stored, RegistrationAndroidAsync is called.
            // A later launch finds the token saved by that call and goes to
            // RefreshInstallationTokenAsync instead, so the device identifiers are not sent again.
            if (string.IsNullOrEmpty(installationToken))
            {
                // Sends the client type, the Guid, Android ID and advertiser ID from the context,
                // and the installation token value exactly as it was read.
                response = await _registrationService.RegistrationAndroidAsync(authenticator.ClientType, 
                    deviceAuthenticationContext.Guid, 
                    deviceAuthenticationContext.AndroidId,
                    deviceAuthenticationContext.IdForAdvertiser,
                    installationToken,
                    cancellationToken).ConfigureAwait(false);
            }
            else
            {
                response = await _installationTokenUserRegistrationService.RefreshInstallationTokenAsync(installationToken, cancellationToken).ConfigureAwait(false);
            }

            // Runs after either branch, so the token from the response replaces whatever was
            // stored. A failure here propagates and no result is returned.
            await _installationTokenProvider.StoreInstallationToken(response.installationToken).ConfigureAwait(false);
            return new RegistrationResult(response.loginToken, response.firstRegistration);
        }
    }
}
