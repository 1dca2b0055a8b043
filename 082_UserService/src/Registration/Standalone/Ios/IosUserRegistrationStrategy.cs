/*
 * Registers an iOS device on every call through the Apple endpoint. It sends the client type, the
 * Guid, vendor ID and advertiser ID from the iOS authentication context, and the currently stored
 * installation token. It then saves the installation token from the response and returns the login
 * token and first-registration flag.
 */
using System.Threading;
using System.Threading.Tasks;
using UserService.API.Registration.Standalone;
using UserService.Authentication;
using UserService.Authentication.Ios;
using UserService.Login.LoginOverRegistration.Registration;

namespace UserService.Registration.Standalone.Ios
{
    public class IosUserRegistrationStrategy : IRegistrationStrategy
    {
        private readonly IMobileUserRegistrationService _registrationService;
        private readonly IAuthenticationContextProvider<IIosAuthenticationContext> _iosAuthenticationContextProvider;
        private readonly IInstallationTokenProvider _installationTokenProvider;

        public IosUserRegistrationStrategy(IMobileUserRegistrationService registrationService, 
            IAuthenticationContextProvider<IIosAuthenticationContext> iosAuthenticationContextProvider, 
            IInstallationTokenProvider installationTokenProvider)
        {
            _registrationService = registrationService;
            _iosAuthenticationContextProvider = iosAuthenticationContextProvider;
            _installationTokenProvider = installationTokenProvider;
        }

        public async Task<RegistrationResult> RegisterAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            var authenticationContext = await _iosAuthenticationContextProvider.GetAuthenticationContextAsync().ConfigureAwait(false);
            // Whatever is stored, including nothing, is forwarded as is. This strategy never
            // switches to a refresh call, unlike the token-or-device-id variant.
            var installationToken = await _installationTokenProvider.GetInstallationToken().ConfigureAwait(false);
            var response = await _registrationService.RegistrationAppleAsync(authenticator.ClientType,
                authenticationContext.Guid,
                authenticationContext.IdForVendor,
                authenticationContext.IdForAdvertiser,
                installationToken,
                cancellationToken).ConfigureAwait(false);

            // Saved before returning, so the next registration forwards this newer token. A
            // storage failure propagates and no result is returned.
            await _installationTokenProvider.StoreInstallationToken(response.installationToken).ConfigureAwait(false);

            return new RegistrationResult(response.loginToken, response.firstRegistration);
        }
    }
}
