/*
 * A single registration call that returns a RegistrationResult for the given authenticator.
 */
using System.Threading.Tasks;
using System.Threading;

namespace UserService.Login.LoginOverRegistration.Registration
{
    public interface IRegistrationStrategy
    {
        Task<RegistrationResult> RegisterAsync(IAuthenticator authenticator, CancellationToken cancellationToken);
    }
}
