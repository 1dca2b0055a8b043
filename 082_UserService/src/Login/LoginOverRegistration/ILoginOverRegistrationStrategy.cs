/*
 * Login that goes through registration for the given authenticator, returning a bool.
 */
using System.Threading.Tasks;
using System.Threading;

namespace UserService.Login.LoginOverRegistration
{
    public interface ILoginOverRegistrationStrategy
    {
        Task<bool> LoginAsync(IAuthenticator authenticator, CancellationToken cancellationToken);
    }
}
