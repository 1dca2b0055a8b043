using System.Threading;
using System.Threading.Tasks;
using UserService.API.Registration.Models;

namespace UserService.API.Registration.ElleZo
{
    /// <summary>
    /// ElleZo counterpart of the other provider services. Unlike Apple, Google and Facebook, it
    /// takes no application name, only the access token. Connect links or merges the token's
    /// account into the current user, while EvaluateConnect previews that merge without changing
    /// stored data, so call it first when the user must confirm.
    /// </summary>
    public interface IOneUserRegistrationService
    {
        /// <summary>
        /// Registers the user in the UserService using his ElleZo Access Token
        /// </summary>
        /// <param name="accessToken">ElleZo access token</param>
        /// <param name="cancellationToken">Token to cancel the operations</param>
        Task<RegistrationResponse> RegisterAsync(string accessToken,
            CancellationToken cancellationToken);

        /// <summary>
        /// Connects the user in the UserService using his ElleZo Access Token
        /// </summary>
        /// <param name="oneAccessToken">ElleZo access token</param>
        /// <param name="cancellationToken">Token to cancel the operations</param>
        Task ConnectAsync(string oneAccessToken, CancellationToken cancellationToken);

        /// <summary>
        /// Evaluates the result of merge with ellezo account without changing anything in database
        /// </summary>
        /// <param name="oneAccessToken">ElleZo access token</param>
        /// <param name="cancellationToken">Token to cancel the operations</param>
        /// <returns>The result of connect operation</returns>
        Task<ConnectEvaluationResponse> EvaluateConnectAsync(string oneAccessToken, CancellationToken cancellationToken);
    }
}
