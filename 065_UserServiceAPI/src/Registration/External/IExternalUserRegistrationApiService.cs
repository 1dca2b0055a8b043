using System.Threading;
using System.Threading.Tasks;
using UserService.API.Registration.Models;

namespace UserService.API.Registration.External
{
    /// <summary>
    /// Client's service for external user authentication
    /// </summary>
    public interface IExternalUserRegistrationApiService
    {
        /// <summary>
        /// Registers the user in the UserService using external authentication token provided by the external authentication service where user logged in
        /// </summary>
        /// <param name="externalToken">Token returned by external authentication service after successfull login</param>
        /// <param name="cancellationToken">Token to cancel the operations</param>
        Task<RegistrationResponse> RegisterWithExternalTokenAsync(string externalToken,
            CancellationToken cancellationToken);

        /// <summary>
        /// Connects the user in the UserService using external authentication token provided by the external authentication service where user logged in
        /// </summary>
        /// <param name="externalToken">Token returned by external authentication service after successfull login</param>
        /// <param name="cancellationToken">Token to cancel the operations</param>
        Task<ConnectResponse> ConnectWithExternalTokenAsync(string externalToken,
            CancellationToken cancellationToken);

        /// <summary>
        /// Connects the user in the UserService using external identifier provided by the external authentication service where user logged in
        /// </summary>
        /// <param name="externalId">Token returned by external authentication service after successfull login</param>
        /// <param name="cancellationToken">Token to cancel the operations</param>
        Task ConnectWithExternalIdAsync(string externalId,
            CancellationToken cancellationToken);
    }
}
