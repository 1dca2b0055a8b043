/*
 * Registers an Android device on every call. It sends the client type, the Guid, Android ID and
 * advertiser ID from the Android authentication context, and whatever installation token is
 * currently stored. It then stores the installation token from the response and returns the login
 * token and first-registration flag.
 */
using System.Threading;
using System.Threading.Tasks;
using UserService.API.Registration.Standalone;
using UserService.Authentication;
using UserService.Authentication.Android;
using UserService.Login.LoginOverRegistration.Registration;

namespace UserService.Registration.Standalone.Android
{
    public class AndroidUserRegistrationStrategy : IRegistrationStrategy
    {
        private readonly IMobileUserRegistrationService _registrationService;
        private readonly IAuthenticationContextProvider<IAndroidAuthenticationContext> _authenticationContextProvider;
        private readonly IInstallationTokenProvider _installationTokenProvider;

        public AndroidUserRegistrationStrategy(IMobileUserRegistrationService registrationService, 
            IAuthenticationContextProvider<IAndroidAuthenticationContext> authenticationContextProvider, 
            IInstallationTokenProvider installationTokenProvider)
        {
            _registrationService = registrationService;
            _authenticationContextProvider = authenticationContextProvider;
            _installationTokenProvider = installationTokenProvider;
        }

        public async Task<RegistrationResult> RegisterAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            var deviceAuthenticationContext = await _authenticationContextProvider.GetAuthenticationContextAsync().ConfigureAwait(false);
            // Unlike the token-or-device-id variant, the stored token is only forwarded to the
            // server here. It never selects a refresh call instead of registration.
            var installationToken = await _installationTokenProvider.GetInstallationToken().ConfigureAwait(false);
            var response = await _registrationService.RegistrationAndroidAsync(authenticator.ClientType,
                deviceAuthenticationContext.Guid,
                deviceAuthenticationContext.AndroidId,
                deviceAuthenticationContext.IdForAdvertiser,
                installationToken,
                cancellationToken).ConfigureAwait(false);

            // Saving the returned token means the next call forwards the newest value. If storing
            // throws, the login token is not returned.
            await _installationTokenProvider.StoreInstallationToken(response.installationToken).ConfigureAwait(false);
            return new RegistrationResult(response.loginToken, response.firstRegistration);
        }
    }
}
