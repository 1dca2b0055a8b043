/*
 * Account deletion strategy, bound per authenticator type through IRegistrationFacade.
 */
using System.Threading;
using System.Threading.Tasks;

namespace UserService.Logout
{
    public interface IDeleteAccountStrategy
    {
        Task DeleteAsync(IAuthenticator authenticator, CancellationToken cancellationToken);
    }
}
