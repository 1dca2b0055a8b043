using System.Threading;
using System.Threading.Tasks;
using UserService.API.Registration.Models;

namespace UserService.API.Registration.Apple
{
    /// <summary>
    /// Client's service to authenticate user
    /// </summary>
    public interface IAppleUserRegistrationService
    {
        /// <summary>
        /// Registers the user in the UserService using the Apple ID Token provided by the Apple GameCenter SDK
        /// </summary>
        /// <param name="idToken">Signed JWT signature for apple user account</param>
        /// <param name="cancellationToken">Token to cancel the operations</param>
        Task<RegistrationResponse> RegisterWithIdTokenAsync(string applicationName, string idToken,
            CancellationToken cancellationToken);

        /// <summary>
        /// Connects the user in the UserService using the Apple ID Token provided by the Apple GameCenter SDK
        /// </summary>
        /// <param name="idToken">Signed JWT signature for apple user account</param>
        /// <param name="cancellationToken">Token to cancel the operations</param>
        Task ConnectWithIdTokenAsync(string applicationName, string idToken,
            CancellationToken cancellationToken);

        /// <summary>
        /// Evaluates the result of merge with Apple account without changing anything in database
        /// </summary>
        /// <param name="applicationName">Application name</param>
        /// <param name="idToken">Signed JWT signature for apple user account</param>
        /// <param name="cancellationToken">Token to cancel the operations</param>
        /// <returns>The result of connect operation</returns>
        Task<ConnectEvaluationResponse> EvaluateConnectWithIdTokenAsync(string applicationName, string idToken,
            CancellationToken cancellationToken);
    }
}
