using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UserService.API.Login.ConsentService.Models;
using UserService.API.Login.Models;

namespace UserService.API.Login.ConsentService
{
    /// <summary>
    /// Consent calls take the login and refresh tokens explicitly rather than relying on an
    /// established session, so they can run while login is still waiting on a consent answer. Both
    /// tokens come from the login result, and the client information is passed through so the
    /// server can process consent for the right client.
    /// </summary>
    public interface IConsentServiceApi
    {
        /// <summary>
        /// Get consent information for a given user
        /// </summary>
        /// <param name="loginToken">Login token of the user retrieved from the login result</param>
        /// <param name="refreshToken">Refresh token of the user retrieved from the login result</param>
        /// <param name="clientInformation">Client information required by server for proper consent processing</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>User consent info</returns>
        Task<ConsentResponse> GetConsentInfoAsync(string loginToken, string refreshToken,
            ClientInformationRequestParameters clientInformation, CancellationToken cancellationToken);

        /// <summary>
        /// Save user consent answer while login
        /// </summary>
        /// <param name="loginToken">Login token of the user retrieved from the login result</param>
        /// <param name="refreshToken">Refresh token of the user retrieved from the login result</param>
        /// <param name="consentType">Consent type that we want to save an answer for</param>
        /// <param name="version">Consent version that we want to save an answer for</param>
        /// <param name="clientInformation">Client information required by server for proper consent processing</param>
        /// <param name="filledConsentData">Filled consent data</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task that represents save operation</returns>
        Task SaveUserConsentAnswerAsync(string loginToken, string refreshToken, string consentType, int version,
            ClientInformationRequestParameters clientInformation,
            IDictionary<string, object> filledConsentData, CancellationToken cancellationToken);
    }
}
