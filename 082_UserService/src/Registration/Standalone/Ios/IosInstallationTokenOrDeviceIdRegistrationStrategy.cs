/*
 * Chooses between two registration paths on iOS. With no stored installation token, it registers
 * through the Apple endpoint using the Guid, vendor ID and advertiser ID from the iOS
 * authentication context. With a stored token, it refreshes that token through the
 * installation-token service instead. Either way, the returned installation token is stored and
 * the login token and first-registration flag become the result.
 */
using System.Threading;
using System.Threading.Tasks;
using UserService.API.Registration.InstallationToken;
using UserService.API.Registration.Standalone;
using UserService.Authentication;
using UserService.Authentication.Ios;
using UserService.Login.LoginOverRegistration.Registration;

namespace UserService.Registration.Standalone.Ios
{
    public class IosInstallationTokenOrDeviceIdRegistrationStrategy: IRegistrationStrategy
    {
        private readonly IMobileUserRegistrationService _registrationService;
        private readonly IInstallationTokenUserRegistrationServiceApi _installationTokenUserRegistrationService;
        private readonly IAuthenticationContextProvider<IIosAuthenticationContext> _iosAuthenticationContextProvider;
        private readonly IInstallationTokenProvider _installationTokenProvider;

        public IosInstallationTokenOrDeviceIdRegistrationStrategy(IMobileUserRegistrationService registrationService, 
            IInstallationTokenUserRegistrationServiceApi installationTokenUserRegistrationService, 
            IAuthenticationContextProvider<IIosAuthenticationContext> iosAuthenticationContextProvider,
            IInstallationTokenProvider installationTokenProvider)
        {
            _registrationService = registrationService;
            _installationTokenUserRegistrationService = installationTokenUserRegistrationService;
            _iosAuthenticationContextProvider = iosAuthenticationContextProvider;
            _installationTokenProvider = installationTokenProvider;
        }

        public async Task<RegistrationResult> RegisterAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            // Read before the token check on both paths, so a context failure stops registration
            // and refresh alike.
            var authenticationContext = await _iosAuthenticationContextProvider.GetAuthenticationContextAsync().ConfigureAwait(false);
            var installationToken = await _installationTokenProvider.GetInstallationToken().ConfigureAwait(false);

            API.Registration.Models.RegistrationResponse response;

            // Null and empty both count as no token. Example: a fresh install registers with the
            // device identifiers, while a later run that finds the saved token only refreshes it
            // and sends no device identifiers.
            if (string.IsNullOrEmpty(installationToken))
            {
                // Sends the client type, the three identifiers from the context, and the
                // installation token value exactly as it was read.
                response = await _registrationService.RegistrationAppleAsync(authenticator.ClientType,
                    authenticationContext.Guid,
                    authenticationContext.IdForVendor,
                    authenticationContext.IdForAdvertiser,
                    installationToken,
                    cancellationToken).ConfigureAwait(false);
            }
            else
            {
                response = await _installationTokenUserRegistrationService.RefreshInstallationTokenAsync(installationToken, cancellationToken).ConfigureAwait(false);
            }

            // Runs after either branch, so the server's latest token replaces the stored one
            // before the result is built. If storing throws, the caller gets the exception instead
            // of a result.
            await _installationTokenProvider.StoreInstallationToken(response.installationToken).ConfigureAwait(false);
            return new RegistrationResult(response.loginToken, response.firstRegistration);
        }
    }
}
