/*
 * Registers a Windows device on every call. It sends the client type, the Guid and advertiser ID
 * from the Windows authentication context, and the currently stored installation token. It then
 * saves the returned installation token and returns the login token and first-registration flag.
 */
using System.Threading;
using System.Threading.Tasks;
using UserService.API.Registration.Standalone;
using UserService.Authentication;
using UserService.Authentication.Windows;
using UserService.Login.LoginOverRegistration.Registration;

namespace UserService.Registration.Standalone.Windows
{
    public class WindowsUserRegistrationStrategy : IRegistrationStrategy
    {
        private readonly IMobileUserRegistrationService _registrationService;
        private readonly IAuthenticationContextProvider<IWindowsAuthenticationContext> _windowsAuthenticationContextProvider;
        private readonly IInstallationTokenProvider _installationTokenProvider;

        public WindowsUserRegistrationStrategy(IMobileUserRegistrationService registrationService,
            IAuthenticationContextProvider<IWindowsAuthenticationContext> windowsAuthenticationContextProvider, 
            IInstallationTokenProvider installationTokenProvider)
        {
            _registrationService = registrationService;
            _windowsAuthenticationContextProvider = windowsAuthenticationContextProvider;
            _installationTokenProvider = installationTokenProvider;
        }

        public async Task<RegistrationResult> RegisterAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            var authenticationContext = await _windowsAuthenticationContextProvider.GetAuthenticationContextAsync().ConfigureAwait(false);
            // Whatever is stored, including nothing, is forwarded as is. This strategy never
            // switches to a refresh call, unlike the token-or-device-id variant.
            var installationToken = await _installationTokenProvider.GetInstallationToken().ConfigureAwait(false);
            var response = await _registrationService.RegistrationWindowsAsync(authenticator.ClientType,
                authenticationContext.Guid,
                authenticationContext.IdForAdvertiser,
                installationToken,
                cancellationToken).ConfigureAwait(false);
            // Saved before returning, so the next registration forwards this newer token. A
            // storage failure propagates and the login token is not returned.
            await _installationTokenProvider.StoreInstallationToken(response.installationToken).ConfigureAwait(false);
            return new RegistrationResult(response.loginToken, response.firstRegistration);
        }
    }
}
