/*
 * Deletes the Windows device credential on the server after clearing the locally stored
 * installation token. The device is identified by the client type and the Udid, Guid and
 * advertiser ID from the Windows authentication context.
 */
using System.Threading;
using System.Threading.Tasks;
using UserService.API.Registration.Standalone;
using UserService.Authentication;
using UserService.Authentication.Windows;
using UserService.Logout;

namespace UserService.Registration.Standalone.Windows
{
    public class WindowsDeleteAccountStrategy : IDeleteAccountStrategy
    {
        private readonly IMobileUserRegistrationService _registrationService;
        private readonly IAuthenticationContextProvider<IWindowsAuthenticationContext> _authenticationContextProvider;
        private readonly IInstallationTokenProvider _installationTokenProvider;

        public WindowsDeleteAccountStrategy(IMobileUserRegistrationService registrationService, 
            IAuthenticationContextProvider<IWindowsAuthenticationContext> authenticationContextProvider, 
            IInstallationTokenProvider installationTokenProvider)
        {
            _registrationService = registrationService;
            _authenticationContextProvider = authenticationContextProvider;
            _installationTokenProvider = installationTokenProvider;
        }

        public async Task DeleteAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            // Fetched first, so if reading the context fails, the stored token is kept and the
            // server is not called.
            var authenticationContext = await _authenticationContextProvider.GetAuthenticationContextAsync().ConfigureAwait(false);
            // Removed before the server delete, so a failing delete still leaves the device with
            // no stored installation token.
            await _installationTokenProvider.RemoveInstallationToken().ConfigureAwait(false);
            // The Udid goes before the Guid here, while the Windows registration calls send only
            // the Guid and advertiser ID.
            await _registrationService.DeleteWindowsCredentialAsync(authenticator.ClientType,
                authenticationContext.Udid,
                authenticationContext.Guid,
                authenticationContext.IdForAdvertiser, cancellationToken);
        }
    }
}
