/*
 * Deletes the Apple device credential on the server after clearing the locally stored installation
 * token. The device is identified by the authenticator's client type and the Guid, vendor ID and
 * advertiser ID from the iOS authentication context.
 */
using System.Threading;
using System.Threading.Tasks;
using UserService.API.Registration.Standalone;
using UserService.Authentication;
using UserService.Authentication.Ios;
using UserService.Logout;

namespace UserService.Registration.Standalone.Ios
{
    public class IosDeleteAccountStrategy : IDeleteAccountStrategy
    {
        private readonly IMobileUserRegistrationService _registrationService;
        private readonly IAuthenticationContextProvider<IIosAuthenticationContext> _iosAuthenticationContext;
        private readonly IInstallationTokenProvider _installationTokenProvider;

        public IosDeleteAccountStrategy(IMobileUserRegistrationService registrationService,
            IAuthenticationContextProvider<IIosAuthenticationContext> iosAuthenticationContext,
            IInstallationTokenProvider installationTokenProvider)
        {
            _registrationService = registrationService;
            _iosAuthenticationContext = iosAuthenticationContext;
            _installationTokenProvider = installationTokenProvider;
        }

        public async Task DeleteAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            // Fetched first, so if reading the context fails, the stored token is kept and the
            // server is not called.
            var authenticationContext = await _iosAuthenticationContext.GetAuthenticationContextAsync().ConfigureAwait(false);
            // Removed before the server delete. A failing delete therefore still leaves no stored
            // installation token, and the next token-or-device-id registration takes the full
            // registration path.
            await _installationTokenProvider.RemoveInstallationToken().ConfigureAwait(false);
            await _registrationService.DeleteAppleCredentialAsync(authenticator.ClientType, 
                authenticationContext.Guid, 
                authenticationContext.IdForVendor, 
                authenticationContext.IdForAdvertiser, 
                cancellationToken);
        }
    }
}
