/*
 * Handles user consents during login, using the login and refresh tokens plus client information.
 * One call processes the required consents; the other adds extra data to a declined consent taken
 * from a ConsentDeclinedException.
 */
using System.Threading;
using System.Threading.Tasks;
using UserService.API.Exceptions;
using UserService.API.Login.Models;

namespace UserService.Login.Consents
{
    public interface IUserConsentManager
    {
        Task ProcessRequiredUserConsentsAsync(string loginToken, string refreshToken, ClientInformationRequestParameters clientInformation, bool isFirstRegistration, CancellationToken cancellationToken);
        Task PopulateDeclinedConsentWithExtraDataAsync(string loginToken, string refreshToken, ClientInformationRequestParameters clientInformation, ConsentDeclinedException ex, CancellationToken cancellationToken);
    }
}
