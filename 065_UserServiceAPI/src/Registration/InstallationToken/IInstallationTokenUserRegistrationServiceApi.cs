using System.Threading;
using System.Threading.Tasks;
using UserService.API.Registration.Models;

namespace UserService.API.Registration.InstallationToken
{
    /// <summary>
    /// Client's service to authenticate user
    /// </summary>
    public interface IInstallationTokenUserRegistrationServiceApi
    {
        /// <summary>
        /// Registers the user in the UserService using anonymous registration and it generates a new installation token
        /// </summary>
        /// <param name="cancellationToken">Token to cancel the operations</param>
        Task<RegistrationResponse> RegisterAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Anonymously registers the user in the UserService using his installation token.
        /// This method is used to create a new Login and Refresh tokens for a user if those are lost or expired. 
        /// This method generates a new installation token.
        /// </summary>
        /// <param name="installationToken">Installation token</param>
        /// <param name="cancellationToken">Token to cancel the operations</param>
        Task<RegistrationResponse> RefreshInstallationTokenAsync(string installationToken, CancellationToken cancellationToken);
    }
}
