/*
 * Fills consent data as a name-to-value dictionary for one consent, given whether this is the
 * first registration.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UserService.Login.Consents.Models;

namespace UserService
{
    public interface IUserInfoProvider
    {
        Task<IDictionary<string, object>> GetFilledConsentDataAsync(bool isFirstRegistration, Consent consent, CancellationToken cancellationToken);
    }
}
